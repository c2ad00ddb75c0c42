/*
 * Runs the favourites flow in one pass. It creates the client graph for version "1.0", makes a
 * Microsoft account the primary one and signs the graph in. It then saves a home place, a business
 * and a route between them, syncs once, and prints every place and route read back. The account is
 * passed through the shared AccountManager.Instance singleton rather than as an argument. The
 * GraphChange handler is attached before the sync so that any changes the sync reports get
 * printed.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DataTypes.Directions;
using DataTypes.Favorites;
using DataTypes.MapSearch;
using Map.Authentication;
using Map.Authentication.MicrosoftAccount;
using MapClientGraph;
using Microsoft.Bing.Client.Graph;

namespace Example
{
    /// <summary>
    /// Does the caller's part: starts the graph, signs in, saves favourites, syncs and reads them back.
    /// </summary>
    public static class Program
    {
        public static async Task Main()
        {
            // Installs a base SynchronizationContext, whose Post queues callbacks to the thread
            // pool, so SynchronizationContext.Current is not null for the calls that follow.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            await FavoritesRdfGraph.CreateGraphTask("1.0");

            Account account = new Account
            {
                Puid = "0001",
                IsInUse = true,
                Provider = new AccountProvider { Id = BingRequestAuthentication.AuthenticationProviders.MicrosoftAccount },
                Session = new MicrosoftAccountSession { OnlineUserIdentity = new OnlineUserIdentity { SafeCustomerId = "customer-1" } },
                CachedProfile = new AccountProfile { ClearSecurityToken = "token-1" }
            };
            account.Cookies.Add(new Cookie("session", "abc", "/", "bing.com"));
            // AccountManager.GetCookies reads PrimaryAccount.Cookies, so it throws
            // NullReferenceException until this assignment has run.
            AccountManager.Instance.PrimaryAccount = account;
            FavoritesSyncManager.GraphChange += termsChanged => Console.WriteLine("Synced: " + string.Join(", ", termsChanged));
            await FavoritesRdfGraph.ClientGraphLogin();

            // HomeLocation is an alias of Home, so both names give the same value; the two nulls
            // stand where the cafe call below passes its web page and phone number.
            FavoritesRdfGraph.SaveFavoritePlace(new FavoriteEntityDetails { EntityId = "home-1", Category = FavoriteSpecialCategory.HomeLocation, Address = "1 Main St" },
                "Home", 47.61, -122.33, null, null);
            // The last five strings follow the order that BusinessData's constructor takes:
            // country, city, postal code, state, street.
            FavoritesRdfGraph.SaveFavoritePlace(new FavoriteEntityDetails { EntityId = "cafe-1", IsBusiness = true, Url = "http://cafe.example" },
                "Corner Cafe", 47.62, -122.35, "http://cafe.example", "+1 206 555 0100", "US", "Seattle", "98101", "WA", "5 Pike St");
            // The avoid flags combine to Tolls 64 | Highways 8 = 72.
            FavoriteRouteEntityDetails routeEntity = new FavoriteRouteEntityDetails
            {
                EntityId = "route-1",
                RouteName = "Home to cafe",
                OriginName = "Home",
                DestinationName = "Corner Cafe",
                Mode = DirectionRouteMode.Transit,
                DirectionsOptions = DirectionAvoidOptions.Tolls | DirectionAvoidOptions.Highways
            };
            // The two coordinate pairs are those of the home and the cafe saved above; 900 is
            // printed below with an "s" unit, which is 15 minutes.
            FavoritesRdfGraph.SaveFavoriteRoute(new SummaryData { FavoriteEntity = routeEntity, TotalTravelTime = 900 }, 47.61, -122.33, 47.62, -122.35);
            // A failed sync comes back as a returned Exception instead of being thrown; null means
            // it succeeded.
            Exception syncError = await FavoritesRdfGraph.SyncGraph();
            if (syncError != null)
            {
                Console.WriteLine("Sync failed: " + syncError.Message);
            }

            foreach (FavoriteablePlace place in FavoritesSyncManager.RetrieveFavoritePlacesFromClientGraph())
            {
                Console.WriteLine("Place {0} ({1}, {2}), category {3}", place.Name, place.LatLong.Latitude, place.LatLong.Longitude, place.FavoriteEntity.Category);
                // BusinessData derives from LocationData, so this cast gives non-null only for
                // places read back as businesses; other places print just the line above.
                BusinessData business = place as BusinessData;
                if (business != null)
                {
                    Console.WriteLine("  {0}, {1} {2}, {3}; phone {4}", business.Street, business.Postal, business.City, business.Country, business.Phonenumber);
                }
            }
            foreach (SummaryData route in FavoritesSyncManager.RetrieveFavoriteRoutesFromClientGraph())
            {
                // A Flags enum prints as its set names joined by commas, so the value 72 prints as
                // "Highways, Tolls".
                Console.WriteLine("Route {0}: {1}, avoids {2}, {3} s", route.AutomationName, route.Mode, route.DirectionsOptions, route.TotalTravelTime);
                // WayPoints is not checked for null, so a route read back without a waypoint list
                // throws here.
                foreach (RouteLocation wayPoint in route.WayPoints)
                {
                    Console.WriteLine("  via {0} ({1}, {2})", wayPoint.Name, wayPoint.Latitude, wayPoint.Longitude);
                }
            }
        }
    }
}
