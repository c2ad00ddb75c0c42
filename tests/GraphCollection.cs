/*
 * Creates the single graph that every test in the "Graph" collection shares, and provides helpers
 * that sign in and build favourites with known values. xUnit builds GraphFixture once for the
 * collection. Its constructor waits for the graph to start, so tests begin with the graph ready.
 */
using System.Threading;
using System.Threading.Tasks;
using DataTypes.Directions;
using DataTypes.Favorites;
using Map.Authentication;
using Map.Authentication.MicrosoftAccount;
using MapClientGraph;
using Microsoft.Bing.Client.Graph;
using Xunit;

namespace MapClientGraph.Tests
{
    /// <summary>
    /// The graph is one per process: every test runs in this collection, which starts it once.
    /// </summary>
    [CollectionDefinition("Graph")]
    public class GraphCollection : ICollectionFixture<GraphFixture>
    {
    }

    /// <summary>
    /// Created once by xUnit and handed to each test class in the collection.
    /// </summary>
    public class GraphFixture
    {
        public GraphFixture()
        {
            // As the app does, the graph is started from a thread with a synchronization context.
            SynchronizationContext previous = SynchronizationContext.Current;
            // The context is set only around CreateGraphTask and then put back, so later code on
            // this thread runs with the context it had before.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            Started = FavoritesRdfGraph.CreateGraphTask("1.0");
            SynchronizationContext.SetSynchronizationContext(previous);
            // Blocks the constructor until the start has finished, so no test runs against a graph
            // that is not ready.
            Started.Wait();
        }

        public Task Started { get; private set; }

        /// <summary>
        /// Signs a Microsoft account in on the sign-in stand-in, then logs the graph in.
        /// </summary>
        public static Task SignIn()
        {
            // Each field set here appears again in the Bing authentication info that
            // FavoritesTests checks after sign-in.
            Account account = new Account
            {
                Puid = "puid-1",
                IsInUse = true,
                Provider = new AccountProvider { Id = BingRequestAuthentication.AuthenticationProviders.MicrosoftAccount },
                Session = new MicrosoftAccountSession { OnlineUserIdentity = new OnlineUserIdentity { SafeCustomerId = "customer-1" } },
                CachedProfile = new AccountProfile { ClearSecurityToken = "token-1" }
            };
            account.Cookies.Add(new System.Net.Cookie("session", "abc", "/", "bing.com"));
            AccountManager.Instance.PrimaryAccount = account;
            // Returns the login task, so callers must await it before checking IsLoggedIn.
            return FavoritesRdfGraph.ClientGraphLogin();
        }

        public static void SavePlace(string id)
        {
            // Uses the id as the place name as well, with fixed coordinates 1 and 2.
            FavoritesRdfGraph.SaveFavoritePlace(new FavoriteEntityDetails { EntityId = id }, id, 1, 2, null, null);
        }

        public static SummaryData Route(string id, DirectionRouteMode mode)
        {
            FavoriteRouteEntityDetails entity = new FavoriteRouteEntityDetails
            {
                EntityId = id,
                RouteName = id,
                OriginName = "Origin",
                DestinationName = "Destination",
                Mode = mode,
                DirectionsOptions = DirectionAvoidOptions.Tolls | DirectionAvoidOptions.Highways,
                ChosenRouteHash = 42
            };
            // The travel time 90 and the ChosenRouteHash 42 are the last two parts of the route
            // description that FavoritesTests expects.
            return new SummaryData { FavoriteEntity = entity, TotalTravelTime = 90 };
        }
    }
}
