/*
 * Tests that drive favourites through FavoritesRdfGraph and FavoritesSyncManager, and check the
 * results by reading them back. Every test shares one started graph and one signed-in state
 * through the "Graph" collection, so a test that needs a known login state first logs in or out
 * itself. Places and routes are saved with ids that are unique to each test, so tests can't see
 * each other's data. Work queued on the graph is awaited through ChainTask before a test checks
 * its effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DataTypes.Directions;
using DataTypes.Favorites;
using DataTypes.MapSearch;
using DataTypes.TrafficAlerts;
using Map.Authentication;
using MapClientGraph;
using Microsoft.Bing.Client.Graph;
using Xunit;

namespace MapClientGraph.Tests
{
    /// <summary>
    /// One test a job, through the library as its caller uses it.
    /// </summary>
    [Collection("Graph")]
    public class FavoritesTests
    {
        /// <summary>
        /// Supplied by xUnit from the "Graph" collection, so every test class sees the same started
        /// graph.
        /// </summary>
        private readonly GraphFixture fixture;

        public FavoritesTests(GraphFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public async Task StartInitializesTheGraphAndRunsChainedLinksInOrder()
        {
            // The fixture constructor has already waited on Started, so this only confirms that
            // the start ended without a fault.
            Assert.True(fixture.Started.IsCompletedSuccessfully);
            Assert.True(FavoritesRdfGraph.GraphInitialized);

            List<int> order = new List<int>();
            // Only the last link is awaited. Getting 1, 2, 3 shows that each link waits for the
            // one before it, even the async one that first delays 50 ms.
            FavoritesRdfGraph.ChainTask(() => order.Add(1));
            FavoritesRdfGraph.ChainTask(async () => { await Task.Delay(50); order.Add(2); });
            await FavoritesRdfGraph.ChainTask(() => order.Add(3));
            Assert.Equal(new[] { 1, 2, 3 }, order);
        }

        [Fact]
        public async Task SignInNeedsAMicrosoftAccountAndSignOutReinitializes()
        {
            // Another test may have left the graph signed in, so this logs out first to begin from
            // a known state.
            await FavoritesRdfGraph.ClientGraphLogout();
            AccountManager.Instance.PrimaryAccount = null;
            // With no primary account, a login attempt is expected to leave the graph logged out.
            await FavoritesRdfGraph.ClientGraphLogin();
            Assert.False(RdfGraph.Instance.IsLoggedIn);

            await GraphFixture.SignIn();
            Assert.True(RdfGraph.Instance.IsLoggedIn);
            IRdfBingAuthenticationInfo info = await FavoritesRdfGraph.AcquireBingFdAuthentication();
            // Each field traces back to the account set up in GraphFixture.SignIn: Puid from Puid,
            // Sid from SafeCustomerId, Cookies from the single session cookie as name=value, and
            // Token from ClearSecurityToken.
            Assert.Equal(("puid-1", "customer-1", "session=abc", "token-1"), (info.Puid, info.Sid, info.Cookies, info.Token));

            bool reinited = false;
            FavoritesSyncManager.GraphReinitedEventHandler handler = () => reinited = true;
            FavoritesSyncManager.GraphReinited += handler;
            await FavoritesRdfGraph.ClientGraphLogout();
            FavoritesSyncManager.GraphReinited -= handler;
            Assert.False(RdfGraph.Instance.IsLoggedIn);
            // The logout must raise GraphReinited while the handler is still attached.
            Assert.True(reinited);
        }

        [Fact]
        public async Task SyncReportsTheFavouritesSavedSinceThePreviousSync()
        {
            await GraphFixture.SignIn();
            // The first sync after sign-in gives the baseline, so only changes made after it are
            // reported below.
            Assert.Null(await FavoritesRdfGraph.SyncGraph());
            List<string> changed = new List<string>();
            FavoritesSyncManager.GraphChangeEventHandler handler = terms => changed.AddRange(terms);
            FavoritesSyncManager.GraphChange += handler;
            GraphFixture.SavePlace("sync-place");
            Assert.Null(await FavoritesRdfGraph.SyncGraph());
            FavoritesSyncManager.GraphChange -= handler;
            // GraphChange passes the entity ids of the changed favourites, and here only the place
            // saved between the two syncs is reported.
            Assert.Equal(new[] { "sync-place" }, changed);

            RdfGraph.Instance.LegacyRoaming = true;
            // -1 can't be a member count, so the assertion below proves that SyncRoaming wrote the
            // value.
            FavoritesRdfGraph.RoamingWRPCount = -1;
            await FavoritesRdfGraph.SyncRoaming();
            Assert.Equal(RdfGraph.Instance.Me.Favorites.Collections.Default.Members.Count, FavoritesRdfGraph.RoamingWRPCount);

            Assert.True(FavoritesSyncManager.StartHighFrequencySync());
            Assert.True(FavoritesSyncManager.StopHighFrequencySync());
            await FavoritesRdfGraph.ClientGraphLogout();
            // Once logged out, starting or stopping high-frequency sync reports false.
            Assert.False(FavoritesSyncManager.StartHighFrequencySync());
            Assert.False(FavoritesSyncManager.StopHighFrequencySync());
            Assert.True(FavoritesRdfGraph.SuspendGraph());
        }

        [Fact]
        public void SavedPlacesReadBackAsHomeAndBusiness()
        {
            // Saved with category HomeLocation but expected back as Home, so the category is
            // mapped on the way in or out.
            FavoritesRdfGraph.SaveFavoritePlace(new FavoriteEntityDetails { EntityId = "places-home", Category = FavoriteSpecialCategory.HomeLocation },
                "Home", 47.6, -122.3, null, null);
            // The arguments after the coordinates are website, phone, country, city, postal code,
            // state and street, as the assertion below pairs them. The entity's own Url, not the
            // website argument, is what reads back.
            FavoritesRdfGraph.SaveFavoritePlace(new FavoriteEntityDetails { EntityId = "places-shop", IsBusiness = true, Url = "http://shop.example" },
                "Shop", 47.7, -122.4, "http://shop.example/same", "555 0100", "US", "Seattle", "98101", "WA", "5 Pike St");

            List<FavoriteablePlace> places = FavoritesSyncManager.RetrieveFavoritePlacesFromClientGraph();
            LocationData home = Assert.IsType<LocationData>(places.Single(place => place.FavoriteEntity.EntityId == "places-home"));
            Assert.Equal(("Home", 47.6, FavoriteSpecialCategory.Home), (home.Name, home.LatLong.Latitude, home.FavoriteEntity.Category));
            Assert.Equal("places-home", FavoritesRdfGraph.GetHomeCategoryEntityId());
            BusinessData shop = Assert.IsType<BusinessData>(places.Single(place => place.FavoriteEntity.EntityId == "places-shop"));
            Assert.Equal(("5 Pike St", "Seattle", "98101", "555 0100", "http://shop.example"), (shop.Street, shop.City, shop.Postal, shop.Phonenumber, shop.FavoriteEntity.Url));

            // Re-saves the read-back entity, whose category is now Home rather than HomeLocation,
            // and checks that it still counts as the home location.
            FavoritesRdfGraph.SaveFavoritePlace(home.FavoriteEntity, home.Name, 47.6, -122.3, null, null);
            Assert.Equal(FavoriteSpecialCategory.Home, FavoritesSyncManager.CreateFavorite("places-home").FavoriteEntity.Category);
            Assert.Equal("places-home", FavoritesRdfGraph.GetHomeCategoryEntityId());
            Assert.Equal("Shop", FavoritesSyncManager.CreateFavorite("places-shop").Name);
            // An id that was never saved gives null rather than throwing.
            Assert.Null(FavoritesSyncManager.CreateFavorite("places-never-saved"));
        }

        [Fact]
        public void SavedRouteReadsBackWithWayPointsModeOptionsAndTraffic()
        {
            SummaryData saved = GraphFixture.Route("routes-1", DirectionRouteMode.Transit);
            FavoritesRdfGraph.SaveFavoriteRoute(saved, 1.5, 2.5, 3.5, 4.5);

            // Traced from GraphFixture.Route with coordinates 1.5, 2.5, 3.5 and 4.5: two
            // waypoints, mode Transit, the two avoid flags, hash 42 from ChosenRouteHash and
            // travel time 90.
            string expected = "Origin 1.5 2.5, Destination 3.5 4.5; Transit; Highways, Tolls; 42; 90";
            Assert.Equal(expected, Describe(FavoritesSyncManager.RetrieveFavoriteRoutesFromClientGraph().Single(route => route.FavoriteEntity.EntityId == "routes-1")));
            // CreateFavorite must build the same route as the bulk retrieval.
            Assert.Equal(expected, Describe(FavoritesSyncManager.CreateFavorite("routes-1")));

            ((FavoriteRouteEntityDetails)saved.FavoriteEntity).Mode = DirectionRouteMode.Driving;
            // Saving again under the same id replaces the stored mode, which is then read back as
            // Driving.
            FavoritesRdfGraph.SaveFavoriteRoute(saved, 1.5, 2.5, 3.5, 4.5);
            Assert.Equal(DirectionRouteMode.Driving, ((SummaryData)FavoritesSyncManager.CreateFavorite("routes-1")).Mode);
        }

        [Fact]
        public void TrafficAlertSettingsAreStoredOnTheRoute()
        {
            FavoritesRdfGraph.SaveFavoriteRoute(GraphFixture.Route("alerts-route", DirectionRouteMode.Driving), 1, 2, 3, 4);
            // The arguments are route hash 7, geo route id, total travel time 300 and whether
            // traffic data is available, as the assertion pairs them.
            FavoritesRdfGraph.SaveTrafficPropertiesToClientGraph("alerts-route", 7, "geo-7", 300, true);
            SummaryData route = (SummaryData)FavoritesSyncManager.CreateFavorite("alerts-route");
            Assert.Equal((7L, "geo-7", 300u, true), (route.RouteHash, route.GeoRouteId, route.TotalTravelTime, route.TrafficDataAvailable));

            TrafficAlertsData alert = new TrafficAlertsData
            {
                FavRouteID = "alerts-route",
                AgentStatus = TrafficAlertStatusType.On,
                RouteTimeZoneId = "W. Europe Standard Time",
                OnceRecurrenceDate = new DateTime(2026, 3, 5),
                StartMonitorTime = new TimeSpan(7, 30, 0),
                MonitoringDuration = TimeSpan.FromHours(1),
                RecurrenceType = TrafficAlertsRecurrenceType.Weekly,
                SelectedDaysOfWeek = new List<DayOfWeek> { DayOfWeek.Sunday, DayOfWeek.Wednesday }
            };
            Assert.True(FavoritesRdfGraph.SetRouteTrafficAlertPreferencesToClientGraph(alert));
            RdfTrafficAlerts stored = ((RdfRoute)RdfGeoAnnotationCollection.LookupByBingEntityId("alerts-route")).TrafficAlerts;
            // StartMonitorTime is 7:30 in the route's time zone, which is one hour ahead of UTC on
            // that day, so the start is stored as 6:30.
            Assert.Equal(new DateTime(2026, 3, 5, 6, 30, 0), stored.Schedule.Start);
            // BYDAY holds DayOfWeek values, so Sunday and Wednesday become 0 and 3.
            Assert.Equal(new[] { 0, 3 }, stored.Schedule.Schedule[SCHEDULE.BYDAY]);
            Assert.Equal(RdfTrafficAgentStatus.On, stored.AgentStatus);

            alert.RecurrenceType = TrafficAlertsRecurrenceType.Once;
            Assert.True(FavoritesRdfGraph.SetRouteTrafficAlertPreferencesToClientGraph(alert));
            stored = ((RdfRoute)RdfGeoAnnotationCollection.LookupByBingEntityId("alerts-route")).TrafficAlerts;
            // A one-time alert stores no recurrence rule. Its end is the 6:30 start plus the
            // one-hour MonitoringDuration, which gives 7:30.
            Assert.Null(stored.Schedule.Schedule);
            Assert.Equal(new DateTime(2026, 3, 5, 7, 30, 0), stored.Schedule.End);

            Assert.True(FavoritesRdfGraph.SetRouteTrafficAlertStatusAndAgentIdToClientGraph("alerts-route", TrafficAlertStatusType.Off, "device-1", "agent-1"));
            // The status is Off. The last two arguments are the device id and then the agent id,
            // and they are stored the other way round on the route.
            Assert.Equal((RdfTrafficAgentStatus.Off, "agent-1", "device-1"), (stored.AgentStatus, stored.AgentId.Value, stored.DeviceId.Value));

            GraphFixture.SavePlace("alerts-place");
            // A place id is not a route, so both traffic setters return false.
            Assert.False(FavoritesRdfGraph.SetRouteTrafficAlertPreferencesToClientGraph(new TrafficAlertsData { FavRouteID = "alerts-place" }));
            Assert.False(FavoritesRdfGraph.SetRouteTrafficAlertStatusAndAgentIdToClientGraph("alerts-place", TrafficAlertStatusType.On));
        }

        [Fact]
        public async Task OrderAndAccessTimeAreUpdatedAndEverySixthAccessSyncs()
        {
            DateTimeOffset time = new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);
            GraphFixture.SavePlace("order-place");
            FavoritesRdfGraph.SaveFavoriteRoute(GraphFixture.Route("order-route", DirectionRouteMode.Walking), 1, 2, 3, 4);
            FavoritesRdfGraph.UpdateDisplayOrderForPlace("order-place", 4, time);
            FavoritesRdfGraph.UpdateDisplayOrderForRoute("order-route", 5, time);
            // Each update is checked on its own kind: Order reads back as 4 for the place and 5
            // for the route.
            Assert.Equal(4, FavoritesSyncManager.CreateFavorite("order-place").FavoriteEntity.Order);
            Assert.Equal(5, FavoritesSyncManager.CreateFavorite("order-route").FavoriteEntity.Order);

            // A removal is not synced by itself, so the next sync reports it.
            await GraphFixture.SignIn();
            GraphFixture.SavePlace("order-removed");
            await FavoritesRdfGraph.SyncGraph();
            // The removal is made after the sync, so only the next sync can report it.
            FavoritesRdfGraph.RemoveFavoritePlace("order-removed", FavoriteSpecialCategory.None);
            List<string> changed = new List<string>();
            FavoritesSyncManager.GraphChangeEventHandler handler = terms => changed.AddRange(terms);
            FavoritesSyncManager.GraphChange += handler;
            for (int day = 1; day <= 5; day++)
            {
                FavoritesRdfGraph.UpdateLastAccessedDateForPlace("order-place", time.AddDays(day));
            }
            // An empty link is awaited so that all graph work queued by the updates has finished
            // before the check.
            await FavoritesRdfGraph.ChainTask(() => { });
            // Five access updates in a row do not start a sync.
            Assert.Empty(changed);
            FavoritesRdfGraph.UpdateLastAccessedDateForPlace("order-place", time.AddDays(6));
            await FavoritesRdfGraph.ChainTask(() => { });
            FavoritesSyncManager.GraphChange -= handler;
            // The sixth access update starts a sync, which reports the removal made earlier.
            Assert.Equal(new[] { "order-removed" }, changed);
            Assert.Equal(time.AddDays(6), FavoritesSyncManager.CreateFavorite("order-place").FavoriteEntity.AccessedTime);
            // Signs out so that tests which expect a logged-out graph are not affected.
            await FavoritesRdfGraph.ClientGraphLogout();
        }

        [Fact]
        public void RemovedFavouritesAreNotReadBack()
        {
            GraphFixture.SavePlace("removal-place");
            FavoritesRdfGraph.SaveFavoriteRoute(GraphFixture.Route("removal-route", DirectionRouteMode.Transit), 1, 2, 3, 4);
            FavoritesRdfGraph.RemoveFavoritePlace("removal-place", FavoriteSpecialCategory.None);
            FavoritesRdfGraph.RemoveFavoriteRoute("removal-route");

            Assert.Null(FavoritesSyncManager.CreateFavorite("removal-place"));
            Assert.Null(FavoritesSyncManager.CreateFavorite("removal-route"));
            Assert.DoesNotContain(FavoritesSyncManager.RetrieveFavoritePlacesFromClientGraph(), place => place.FavoriteEntity.EntityId == "removal-place");
            Assert.DoesNotContain(FavoritesSyncManager.RetrieveFavoriteRoutesFromClientGraph(), route => route.FavoriteEntity.EntityId == "removal-route");
        }

        /// <summary>
        /// Builds one line from a route: waypoints as "name lat long" joined by commas, then mode,
        /// avoid options, hash and travel time, separated by semicolons. The cast throws if the
        /// favourite is not a route.
        /// </summary>
        private static string Describe(FavoriteablePlace favorite)
        {
            SummaryData route = (SummaryData)favorite;
            return string.Format("{0}; {1}; {2}; {3}; {4}",
                string.Join(", ", route.WayPoints.Select(point => string.Format("{0} {1} {2}", point.Name, point.Latitude, point.Longitude))),
                route.Mode, route.DirectionsOptions, route.RouteHash, route.TotalTravelTime);
        }
    }

    /// <summary>
    /// The rules the jobs rest on.
    /// </summary>
    [Collection("Graph")]
    public class GraphRuleTests
    {
        [Fact]
        public void TrafficStatusWithoutCounterpartConvertsToUnknownOrNoData()
        {
            Assert.Equal(TrafficAlertStatusType.Unknown, GraphUtils.ConvertToTrafficAlertStatusType(RdfTrafficAgentStatus.NoData));
            // An undefined value such as 99 falls back to Unknown, the same as NoData.
            Assert.Equal(TrafficAlertStatusType.Unknown, GraphUtils.ConvertToTrafficAlertStatusType((RdfTrafficAgentStatus)99));
            Assert.Equal(RdfTrafficAgentStatus.NoData, GraphUtils.ConvertToRdfTrafficAgentStatus(TrafficAlertStatusType.Unknown));
            // Both Unknown and Default have no agent status to match, so each maps to NoData.
            Assert.Equal(RdfTrafficAgentStatus.NoData, GraphUtils.ConvertToRdfTrafficAgentStatus(TrafficAlertStatusType.Default));
        }

        [Fact]
        public void StoredRouteHashThatDoesNotParseReadsBackAsZero()
        {
            FavoritesRdfGraph.SaveFavoriteRoute(GraphFixture.Route("hash-route", DirectionRouteMode.Transit), 1, 2, 3, 4);
            ((RdfRoute)RdfGeoAnnotationCollection.LookupByBingEntityId("hash-route")).TrafficAlerts.RouteSelectedHash = RdfString.Create(" 42");
            Assert.Equal(0, ((SummaryData)FavoritesSyncManager.CreateFavorite("hash-route")).RouteHash);
        }
    }
}
