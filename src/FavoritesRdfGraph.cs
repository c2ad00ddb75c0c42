/*
 * Wraps one shared RdfGraph instance in static members: CreateGraphTask captures the caller's
 * synchronization context and starts a one-time background initialization, and ChainTask appends
 * each later operation as a continuation so it runs on that context after initialization and after
 * every earlier chained operation. Login, logout, graph sync and roaming sync run through that
 * chain, while the favorites methods look up places and routes by entity id and write their
 * fields, waypoints, home and work slots and traffic-alert data straight onto graph terms. Several
 * of these writes end by calling SyncGraph without awaiting it, which queues a sync at the end of
 * the chain. All state, including the chain head and the DateAccessed update counter, is static
 * and shared app-wide, so CreateGraphTask must run before any chained call or graph write.
 */
using DataTypes.Favorites;
using Microsoft.Bing.Client.Graph;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Utilities;
using Windows.Foundation;
using DataTypes.TrafficAlerts;
using DataTypes.Directions;

namespace MapClientGraph
{
    public class FavoritesRdfGraph
    {
        /// <summary>
        /// Shared singleton graph, null until InitGraph runs; read through the Graph property and
        /// used directly by the favorites methods.
        /// </summary>
        private static RdfGraph graph = null;
        /// <summary>
        /// Head of the app-wide task chain: CreateGraphTask sets it to the init task, and each
        /// ChainTask call replaces it with the newest continuation, so awaiting it waits for
        /// everything queued so far.
        /// </summary>
        private static Task asyncInit = null;
        /// <summary>
        /// The one background initialization task; once created it is never recreated, so InitGraph
        /// returns this same task on every later call, even if it faulted.
        /// </summary>
        private static Task asyncGraphInit = null;
        /// <summary>
        /// Becomes true only after graph.Initialize has completed inside the init task;
        /// UpdateLastAccessedDateForPlace checks it before touching the graph.
        /// </summary>
        private static bool graphInit = false;
        /// <summary>
        /// Format template whose {0} is replaced by the version in CreateGraphTask; afterwards it
        /// holds the finished string, so a second call leaves it unchanged because no placeholder
        /// remains.
        /// </summary>
        private static string appVersion = "MapApp {0}";
        /// <summary>
        /// Scheduler captured from the synchronization context of the thread that calls
        /// CreateGraphTask; every chained continuation runs on it.
        /// </summary>
        private static TaskScheduler taskScheduler = null;

        /// <summary>
        /// Number of DateAccessed updates tolerated before a sync; because the check is a strict
        /// greater-than, the sync fires on the sixth update.
        /// </summary>
        private const int DATE_ACCESSED_SYNC_LIMIT = 5;

        // Note: This value is the counter to keep track of how often application tries to save dateAccessed metadata to RdfPlace
        private static int dateAccessedUpdatedCounter = 0;

        /// <summary>
        /// Create and initialize the graph object asynchronously.
        /// This starts the entire app-wide sequencing / chain of tasks involving the graph.
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public static Task CreateGraphTask(string version)
        {
            // FromCurrentSynchronizationContext throws InvalidOperationException when the calling
            // thread has no synchronization context, so this must be called from a thread that has
            // one, such as the UI thread.
            taskScheduler = TaskScheduler.FromCurrentSynchronizationContext();

            appVersion = string.Format(appVersion, version);
            // The init task also becomes the first link of the chain that ChainTask extends.
            asyncInit = InitGraph(appVersion);

            return asyncInit;
        }

        /// <summary>
        /// Chain a task to run after the current graph task (and a given, optional, continuation option)
        /// This allows the client to mostly ignore the asynchronous nature of getting the task that
        /// represents the graph--this makes the consumption of graph a lot simpler on client side.
        /// </summary>
        /// <param name="fn"></param>
        /// <returns></returns>
        public static Task ChainTask(Action fn, TaskContinuationOptions taskOption = TaskContinuationOptions.OnlyOnRanToCompletion)
        {
            // Replacing asyncInit with the continuation makes calls run strictly in call order.
            // With the default OnlyOnRanToCompletion option, a faulted or canceled previous link
            // cancels this one, and that canceled link cancels later default links in turn, so
            // later work depends on every earlier link succeeding unless the chained code swallows
            // its own exceptions. asyncInit must already be set by CreateGraphTask.
            asyncInit = asyncInit.ContinueWith(ct =>
                {
                    try
                    {
                        fn();
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                        // Rethrowing marks this link faulted, which cancels the following
                        // OnlyOnRanToCompletion links.
                        throw;
                    }
                },
                CancellationToken.None,
                taskOption,
                taskScheduler);
            return asyncInit;
        }

        /// <summary>
        /// Chain a task to run after the current graph task (and a given, optional, continuation options)
        /// </summary>
        /// <returns></returns>
        public static Task ChainTask(Func<Task> fn, TaskContinuationOptions taskOption = TaskContinuationOptions.OnlyOnRanToCompletion)
        {
            // ContinueWith on an async lambda yields a task of a task; Unwrap makes the stored
            // link complete only when fn's awaited work finishes, so the next link does not start
            // while fn is still suspended at an await.
            asyncInit = asyncInit.ContinueWith(async ct =>
            {
                try
                {
                    await fn();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                    // Rethrowing faults the unwrapped link, with the same effect on later links as
                    // in the synchronous overload.
                    throw;
                }
            },
                CancellationToken.None,
                taskOption,
                taskScheduler).Unwrap();

            return asyncInit;
        }

        /// <summary>
        /// This is a Task that should never fail (application lifetime)
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        private static Task InitGraph(string version)
        {
            // After a completed init this skips straight to returning the existing task; the inner
            // null check keeps a still-running init from being started a second time.
            if (graph == null || graphInit == false)
            {
                if (asyncGraphInit == null)
                {
                    graph = RdfGraph.Instance;

                    // Created cold and started below, so the field is assigned before the work
                    // begins. Wait blocks the worker thread until the asynchronous Initialize
                    // completes; if it throws, graphInit stays false, the task faults and no
                    // handlers are attached.
                    asyncGraphInit = new Task(() =>
                        {
                            graph.Initialize(version).AsTask().Wait();
                            // Set before the handlers are attached, so GraphInitialized can read
                            // true briefly before the event subscriptions exist.
                            graphInit = true;

                            graph.TermsChangedEvent += FavoritesSyncManager.graph_TermsChangedEvent;

                            // Register event handler to allow RDF to request graph re-initialization.
                            graph.ReinitializeRequiredEvent += FavoritesSyncManager.graph_GraphReinitializedEvent;

                            // Subscribe to BNP event and register only one handler for the whole application
                            graph.BingAuthenticationRequiredEvent += FavoritesRdfGraph.HandleBingAuthenticationRequired;
                        });
                    // Start queues the task on TaskScheduler.Current, which is the thread pool
                    // when not called from inside another task.
                    asyncGraphInit.Start();
                }
            }
            return asyncGraphInit;
        }

        public static bool GraphInitialized { get { return graphInit; } }

        /// <summary>
        /// Null until CreateGraphTask has run InitGraph; chained code can rely on it because every
        /// link starts after the init task.
        /// </summary>
        internal static RdfGraph Graph { get { return graph; } }

        public static Task ClientGraphLogin()
        {
            return ChainTask(async () => 
            {
                try
                {
                    // Exceptions are caught inside the lambda, so a failed login leaves this link
                    // completed and later default-chained work still runs.
                    if (!Graph.IsLoggedIn)
                    {
                        // Now login - wait for user's account credentials.
                        await Graph.Login();
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            });
        }

        public static Task ClientGraphLogout()
        {
            return ChainTask(async () =>
            {
                try
                {
                    // As with login, errors are logged and swallowed so the chain keeps running.
                    if (Graph.IsLoggedIn)
                    {
                        // Now logout.
                        await Graph.Logout();
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            });
        }

        /// <summary>
        /// Get the Task that represents the creation/initialization of the singleton graph object
        /// </summary>
        /// <returns></returns>
        public static Task GraphTask
        {
            get { return asyncInit; }
            // Setting this replaces the chain head; later ChainTask calls continue from the
            // assigned task instead of the earlier links.
            set { asyncInit = value; }
        }

        /// <summary>
        /// Suspend a graph for an app transition
        /// </summary>
        /// <returns>True if graph suspended correctly</returns>
        public static bool SuspendGraph()
        {
            // Wait(500) blocks the calling thread for up to 500 ms and returns false if Suspend
            // has not finished by then; the suspend itself is not canceled, only no longer waited
            // on.
            return graph.Suspend().AsTask().Wait(500);
        }

        /// <summary>
        /// Resume a graph after an app suspension
        /// </summary>
        public static void ResumeGraph()
        {
            graph.Resume();
        }

        /// <summary>
        /// Public API to sync graph. Intended to be called on app suspends
        /// as graph sync needs to be executed whenever search history, favorites or profile data changes.
        /// </summary>
        /// <returns>Exception, null if there were no error.</returns>
        public static async Task<Exception> SyncGraph()
        {
            // Captured by the chained lambda and set when the sync throws, so the caller receives
            // the error as a return value instead of an exception.
            Exception syncException = null;

            // Do not leave anything pending in the graph
            await ChainTask(async () =>
            {
                try
                {
                    // A logged-out user gets no sync and a null result. Because errors are caught
                    // here this link completes normally, but the await above can still throw if an
                    // earlier link failed and so canceled this one.
                    if (graph.IsLoggedIn)
                    {
                        await graph.Me.Bing.Sync();
                    }
                }
                catch (Exception ex) { syncException = ex; }  // Doesn't matter which precise kind of error, just capture the whole exception object
            });

            return syncException;
        }

        public static Task SyncRoaming()
        {
            return ChainTask(async () =>
            {
                try
                {
                    // Runs only when logged in and the graph reports LegacyRoaming; otherwise
                    // roamingWRPCount keeps its previous value.
                    if (graph.IsLoggedIn && graph.LegacyRoaming)
                    {
                        // set roamingWRPCount
                        roamingWRPCount = await graph.SyncRoaming(true);
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }); 
        }

        /// <summary>
        /// RoamingTileCount is second value gets from Roaming, our WRP tile or not.
        /// </summary>
        public static int RoamingWRPCount { get { return roamingWRPCount; } set { roamingWRPCount = value; } }

        private static int roamingWRPCount = 0;

        /// <summary>
        /// Does user enable MapPersonalization, true if user is login ans set up preferences
        /// </summary>
        public static bool MapPersonalized { get { return mapPersonalized; } set { mapPersonalized = value; } }

        private static bool mapPersonalized = false;

        #region Favorites

        internal static RdfGeoAnnotationCollection GetAnnotationDefaultCollection()
        {
            // A missing Collections means the favorites root is absent; throwing here stops every
            // caller that would create or add members. Default itself may still be null, which
            // some callers check.
            RdfGeoAnnotationCollections collections = graph.Me.Favorites.Collections;
            if (collections == null)
            {
                throw new Exception("Root favorites node does not exist. Graph is incomplete!");
            }
            return collections.Default;
        }

        internal static IRdfGeoAnnotation LookupAnnotation(string entityId)
        {
            // Resolves the id through the static collection lookup, not through the default
            // collection.
            return RdfGeoAnnotationCollection.LookupByBingEntityId(entityId);
        }

        /// <summary>
        /// Save a new favorite annotation to the Rdf client graph
        /// </summary>
        public static void SaveFavoritePlace(FavoriteEntityDetails favoriteEntity, string name, double lat, double lon, string entityUrl, string phoneNumber, 
            string country = "", string city = "", string postal = "", string state = "", string streetAddress = "", string originalName = "")
        {
            // An id already in the graph updates that term only if it is a place; an existing term
            // of another kind, such as a route, is left untouched, yet a sync is still started
            // below.
            IRdfGeoAnnotation geoAnnotation = RdfGeoAnnotationCollection.LookupByBingEntityId(favoriteEntity.EntityId);

            if (geoAnnotation != null)
            {
                RdfPlace updatePlace = geoAnnotation as RdfPlace;

                if (updatePlace != null)
                {
                    SaveEntityDetailsToFavoritePlace(updatePlace, favoriteEntity, favoriteEntity.EntityId, name, lat, lon, originalName, entityUrl, phoneNumber, country, city, postal, state, streetAddress);
                }
            }
            else
            {
                // This must be an origin or destination RdfPlace for a route, so create a place under the favorites collection
                RdfPlace place = GetAnnotationDefaultCollection().Members.CreatePlace(favoriteEntity.EntityId);

                SaveEntityDetailsToFavoritePlace(place, favoriteEntity, favoriteEntity.EntityId, name, lat, lon, originalName, entityUrl, phoneNumber, country, city, postal, state, streetAddress);
            }

            // SyncGraph is started without awaiting; it queues a sync link on the chain and this
            // method returns at once, so a sync error is not seen here.
            SyncGraph();
        }

        private static void SaveEntityDetailsToFavoritePlace(RdfPlace place, FavoriteEntityDetails favoriteEntity, string entityId, string name, double lat, double lon, string originalName, 
        string entityUrl = "", string phoneNumber = "", string country = "", string city = "", string postal = "", string state = "", string streetAddress = "")
        {
            // Nothing is written unless place and entity are present and the entity has an id; the
            // entityId argument, not favoriteEntity.EntityId, is what gets written, so route
            // waypoints can carry ids derived from the route's id.
            if (place != null && favoriteEntity != null && favoriteEntity.EntityId != null)
            {
                place.BingEntityId = RdfString.Create(entityId);

                // Empty optional strings are skipped rather than written as empty, so a resave
                // with blank values keeps whatever the place already held.
                if (!string.IsNullOrEmpty(favoriteEntity.Description))
                {
                    place.Description = RdfString.Create(favoriteEntity.Description);
                }

                // Reuses the existing address term when present, so fields not set in this call
                // keep their old values.
                RdfPostalAddress postalAddressTerm = place.Address ?? RdfPostalAddress.Create(entityId);
                // Country, postal code, region and locality are written only together with a
                // non-empty street address; with an empty street they are ignored even when given.
                if (!string.IsNullOrEmpty(streetAddress))
                {
                    postalAddressTerm.StreetAddress = RdfString.Create(streetAddress);
                    if (!string.IsNullOrEmpty(country)) { postalAddressTerm.AddressCountry = RdfString.Create(country); }
                    if (!string.IsNullOrEmpty(postal)) { postalAddressTerm.PostalCode = RdfString.Create(postal); }
                    if (!string.IsNullOrEmpty(state)) { postalAddressTerm.AddressRegion = RdfString.Create(state); }
                    if (!string.IsNullOrEmpty(city)) { postalAddressTerm.AddressLocality = RdfString.Create(city); }
                }
                // The single-line address is written independently of the structured fields.
                if (!string.IsNullOrEmpty(favoriteEntity.Address))
                {
                    postalAddressTerm.AddressSingleLine = RdfString.Create(favoriteEntity.Address);
                }

                place.Address = postalAddressTerm;

                if (!string.IsNullOrEmpty(name))
                {
                    place.Name = RdfString.Create(name);
                }

                // MapZoomLevel, ShowOnMap and IsBusiness are always overwritten, unlike the string
                // fields.
                place.MapZoomLevel = favoriteEntity.MapZoomLevel;

                if (!string.IsNullOrEmpty(phoneNumber))
                {
                    place.Phone = RdfString.Create(phoneNumber);
                }

                // Route endpoints get fixed positions by id suffix, compared case-insensitively:
                // for example "R1#Origin" gets 0 and "R1#DESTINATION" gets 1, while "R1" takes
                // favoriteEntity.Order.
                place.DisplayOrder = entityId.EndsWith("#Origin", StringComparison.OrdinalIgnoreCase) ? 0 : entityId.EndsWith("#Destination", StringComparison.OrdinalIgnoreCase) ? 1 : favoriteEntity.Order;

                place.ShowOnMap = favoriteEntity.ShowOnMap;

                if (!string.IsNullOrEmpty(favoriteEntity.Url))
                {
                    place.Url = RdfString.Create(favoriteEntity.Url);
                }

                if (!string.IsNullOrEmpty(entityUrl))
                {
                    place.EntityUrl = RdfString.Create(entityUrl);
                }

                if (!string.IsNullOrEmpty(originalName))
                {
                    place.OriginalName = RdfString.Create(originalName);
                }

                if (!string.IsNullOrEmpty(name) && !name.Equals(originalName))
                {
                    place.Name = RdfString.Create(name);
                }

                // Coordinates are always replaced with the given latitude and longitude.
                place.DisplayCoordinates = RdfGeometryPoint.Create(lat, lon);

                place.IsBusiness = favoriteEntity.IsBusiness;

                // Route waypoints, recognized by their suffix, are neither made home or work nor
                // added to the default collection; only standalone places are.
                if (!entityId.EndsWith("#Origin", StringComparison.OrdinalIgnoreCase) && !entityId.EndsWith("#Destination", StringComparison.OrdinalIgnoreCase))
                {
                    // Save home place
                    bool isHome = favoriteEntity.Category == FavoriteSpecialCategory.HomeLocation;
                    bool isWork = favoriteEntity.Category == FavoriteSpecialCategory.WorkLocation;

                    // Setting the slot for a matching category and clearing it when this place
                    // held the slot but no longer has that category keeps home and work in step
                    // with the category; for example a place moved from home to work clears home
                    // and then sets work.
                    if (isHome)
                    {
                        graph.Me.Favorites.SetPreferredPlace(RdfFavoritesCategory.Home, place);
                    }
                    else if (graph.Me.Favorites.GetPreferredPlace(RdfFavoritesCategory.Home) == place)
                    {
                        graph.Me.Favorites.SetPreferredPlace(RdfFavoritesCategory.Home, null);
                    }

                    if (isWork)
                    {
                        graph.Me.Favorites.SetPreferredPlace(RdfFavoritesCategory.Work, place);
                    }
                    else if (graph.Me.Favorites.GetPreferredPlace(RdfFavoritesCategory.Work) == place)
                    {
                        graph.Me.Favorites.SetPreferredPlace(RdfFavoritesCategory.Work, null);
                    }

                    RdfGeoAnnotationCollection geoCollection = GetAnnotationDefaultCollection();
                    // The Contains check avoids adding the same place twice when an existing
                    // favorite is saved again.
                    if (geoCollection != null && geoCollection.Members != null && !geoCollection.Members.Contains(place))

                    {
                        geoCollection.Members.Add(place);
                    }
                }

                // Access and modification times are taken from the entity on every save, including
                // for waypoints.
                place.DateAccessed = favoriteEntity.AccessedTime;
                place.DateModified = favoriteEntity.ModifiedTime;
            }
        }

        /// <summary>
        ///  save Favorite route to Rdf client graph
        /// </summary>
        /// <param name="favorite"></param>
        /// <param name="origLat"></param>
        /// <param name="origLon"></param>
        /// <param name="destLat"></param>
        /// <param name="destLon"></param>
        public static void SaveFavoriteRoute(SummaryData favorite, double origLat, double origLon, double destLat, double destLon)
        {
            // As with places, an existing term is updated only if it is a route; otherwise a new
            // route is created in the default collection.
            IRdfGeoAnnotation geoAnnotation = RdfGeoAnnotationCollection.LookupByBingEntityId(favorite.FavoriteEntity.EntityId);

            if (geoAnnotation != null)
            {
                RdfRoute updateRoute = geoAnnotation as RdfRoute;

                if (updateRoute != null)
                {
                    SaveRouteDetails(updateRoute, favorite, origLat, origLon, destLat, destLon);
                }
            }
            else
            {
                RdfGeoAnnotationCollection geoCollection = GetAnnotationDefaultCollection();
                RdfRoute route = geoCollection.Members.CreateRoute(favorite.FavoriteEntity.EntityId);

                SaveRouteDetails(route, favorite, origLat, origLon, destLat, destLon);
            }

            // Same unawaited sync as in SaveFavoritePlace.
            SyncGraph();
        }

        private static void SaveRouteDetails(RdfRoute route, SummaryData favorite, double origLat, double origLon, double destLat, double destLon)
        {
            if (route != null && favorite != null)
            {
                // The cast throws InvalidCastException when FavoriteEntity is not a route entity,
                // so callers must pass route summaries.
                FavoriteRouteEntityDetails favoriteEntity = (FavoriteRouteEntityDetails)favorite.FavoriteEntity;
                // Description and name are written even when empty, unlike the optional place
                // fields.
                route.Description = RdfString.Create(favoriteEntity.Description);

                route.Name = RdfString.Create(favoriteEntity.RouteName);
                route.MapZoomLevel = favoriteEntity.MapZoomLevel;

                route.DisplayOrder = favoriteEntity.Order;

                route.ShowOnMap = favoriteEntity.ShowOnMap;

                if (!string.IsNullOrEmpty(favoriteEntity.Url))
                {
                    route.Url = RdfString.Create(favoriteEntity.Url);
                }

                route.DisplayCoordinates = RdfGeometryPoint.Create(0, 0); // No geo position for route objects

                // Must be set before the waypoint ids below and before SaveRouteTrafficDetails,
                // which both read route.BingEntityId.Value.
                route.BingEntityId = RdfString.Create(favoriteEntity.EntityId);

                string originWayPointId = route.BingEntityId.Value + "#Origin";
                string destinationWayPointId = route.BingEntityId.Value + "#Destination";

                // The first waypoint is reused when one exists, otherwise a place with the
                // "#Origin" suffix is created; the as cast yields null for a non-place waypoint,
                // which SaveEntityDetailsToFavoritePlace then ignores.
                RdfPlace originWayPoint = route.WayPoints.Count > 0 ? route.WayPoints[0] as RdfPlace : route.WayPoints.CreatePlace(originWayPointId);
                // The route entity is passed as the place entity, so its description, zoom level,
                // url and times also land on the waypoint, while its display order becomes 0
                // because of the suffix.
                SaveEntityDetailsToFavoritePlace(originWayPoint, favorite.FavoriteEntity, originWayPointId, favoriteEntity.OriginName, origLat, origLon, favoriteEntity.OriginName);

                // The last waypoint is reused only when there are at least two; with zero or one a
                // new "#Destination" place is created, so a single existing waypoint is treated
                // only as the origin.
                RdfPlace destinationWayPoint = route.WayPoints.Count > 1 ? route.WayPoints[route.WayPoints.Count - 1] as RdfPlace : route.WayPoints.CreatePlace(destinationWayPointId);
                SaveEntityDetailsToFavoritePlace(destinationWayPoint, favorite.FavoriteEntity, destinationWayPointId, favoriteEntity.DestinationName, destLat, destLon, favoriteEntity.DestinationName);

                // Save routeMode
                route.Mode.Clear();
                if (favoriteEntity.Mode == DirectionRouteMode.Driving)
                {
                    // The existing modes are cleared first, so saving a route again replaces its
                    // mode. Modes other than these three are not written.
                    route.Mode.Add(RdfRouteMode.Driving);
                }
                else if (favoriteEntity.Mode == DirectionRouteMode.Transit)
                {
                    route.Mode.Add(RdfRouteMode.Transit);
                }
                else if (favoriteEntity.Mode == DirectionRouteMode.Walking)
                {
                    route.Mode.Add(RdfRouteMode.Walking);
                }

                GraphUtils.SetOptionsOnRdfRoute(route, favoriteEntity.DirectionsOptions);

                // Traffic details combine the entity's chosen route hash with the summary's route
                // id, travel time and availability.
                SaveRouteTrafficDetails(route, favoriteEntity.ChosenRouteHash, favorite.GeoRouteId, favorite.TotalTravelTime, favorite.TrafficDataAvailable);
                // Only DateModified is set on the route; DateAccessed is not written for routes.
                route.DateModified = favoriteEntity.ModifiedTime;
            }
        }

        private static void SaveRouteTrafficDetails(RdfRoute route, long routeHash, string geoRouteId, uint totalTravelTime, bool dataAvailable)
        {
            if (route != null)
            {
                // An existing alerts term is reused so its schedule, threshold and agent fields
                // survive; a new one is keyed by the route's entity id, which must already be set.
                RdfTrafficAlerts trafficAlerts = route.TrafficAlerts;

                // For Alert Favorites route, (routeHash != 0) and otherwise using 0 routeHash value for alert objects is not required. Only initialize alert object if not already initialized
                if (trafficAlerts == null)
                {
                    trafficAlerts = route.TrafficAlerts ?? RdfTrafficAlerts.Create(route.BingEntityId.Value);
                }

                // These four fields are overwritten on every call; a null route id is stored as an
                // empty string.
                trafficAlerts.RouteSelectedHash = RdfString.Create(routeHash.ToString() ?? string.Empty);
                trafficAlerts.RouteId = RdfString.Create(geoRouteId ?? string.Empty);
                // Travel time is in seconds: for example 3725 becomes 1 hour, 2 minutes and 5
                // seconds.
                trafficAlerts.TravelTime = RdfDuration.Create(null, new TimeSpan(0, 0, (int)totalTravelTime), null, null);
                trafficAlerts.DataAvailable = dataAvailable;
                // Assigning back attaches a newly created alerts term to the route and reassigns
                // an existing one.
                route.TrafficAlerts = trafficAlerts;
            }
        }

        /// <summary>
        /// Saves traffic routeId, totalTravelTime and dataAvailable properties to Client Graph.
        /// </summary>
        /// <param name="routeId"></param>
        /// <param name="totalTravelTime"></param>
        public static void SaveTrafficPropertiesToClientGraph(string routeId, long routeHash, string geoRouteId, uint totalTravelTime, bool dataAvailable)
        {
            // Only an existing route is updated, and no sync is started here, so the change waits
            // for the next sync.
            IRdfGeoAnnotation geoAnnotation = RdfGeoAnnotationCollection.LookupByBingEntityId(routeId);
            if (geoAnnotation != null)
            {
                RdfRoute routeFavorite = geoAnnotation as RdfRoute;
                if (routeFavorite != null)
                {
                    SaveRouteTrafficDetails(routeFavorite, routeHash, geoRouteId, totalTravelTime, dataAvailable);
                }
            }
        }

        /// <summary>
        /// Sets TrafficAlert Preferences to Client graph
        /// </summary>
        /// <param name="alertData"></param>
        /// <param name="writeDeviceAndTime">true</param>
        /// <returns>boolean</returns>
        public static bool SetRouteTrafficAlertPreferencesToClientGraph(TrafficAlertsData alertData,bool writeDeviceAndTime = true)
        {
            bool trafficAlertsSet = false;
            // FavRouteID selects the route; nothing is written and false is returned when it is
            // missing or not a route.
            IRdfGeoAnnotation geoAnnotation = RdfGeoAnnotationCollection.LookupByBingEntityId(alertData.FavRouteID);
            if (geoAnnotation != null)
            {
                var routeFavorite = geoAnnotation as RdfRoute;
                if (routeFavorite != null)
                {
                    RdfTrafficAlerts trafficAlerts = routeFavorite.TrafficAlerts ?? RdfTrafficAlerts.Create(routeFavorite.BingEntityId.Value);
                    trafficAlerts.AgentStatus = GraphUtils.ConvertToRdfTrafficAgentStatus(alertData.AgentStatus);
                    trafficAlerts.Threshold = RdfDuration.Create(null, alertData.ThresholdTimeSpan, null, null);
                    trafficAlerts.AgentId = RdfString.Create(alertData.AgentID ?? string.Empty);

                    // A null route time zone falls back to the local zone id, which is then also
                    // stored as the alerts zone.
                    var routeTimeZone = alertData.RouteTimeZoneId ?? TimeZoneEx.LocalTimeZoneId;
                    trafficAlerts.AlertsTimeZone = RdfString.Create(routeTimeZone);
                    TimeZoneEx alertTimeZone = TimeZoneEx.FindTimeZone(routeTimeZone);
                    // The local start is the once-recurrence date plus the start time of day,
                    // converted to UTC in the alert's zone; the end is that UTC start plus the
                    // monitoring duration, so a 90-minute duration ends 90 minutes after the
                    // converted start.
                    var localTime = alertData.OnceRecurrenceDate + alertData.StartMonitorTime;
                    DateTime alertUtcStartTime;
                    alertTimeZone.ConvertLocalToUTC(localTime, out alertUtcStartTime);
                    var duration = alertData.MonitoringDuration;
                    var alertUtcEndTime = alertUtcStartTime + duration;

                    RdfDuration alertSchedule = null;
                    // Recurrence types other than Once and Weekly leave the schedule null,
                    // clearing any schedule stored before.
                    if (alertData.RecurrenceType == TrafficAlertsRecurrenceType.Once)
                    {
                        alertSchedule = RdfDuration.Create(alertUtcStartTime, duration, null, alertUtcEndTime);
                    }
                    else if (alertData.RecurrenceType == TrafficAlertsRecurrenceType.Weekly)
                    {
                        // Days are stored as DayOfWeek numbers with Sunday as 0, so Monday and
                        // Wednesday become [1, 3]; the schedule repeats weekly with frequency 1 on
                        // those days.
                        List<int> daysOfTheWeek = alertData.SelectedDaysOfWeek.Cast<DayOfWeek>().Select(d => (int)d).ToList();
                        RdfSchedule alertScheduleFrequency = RdfSchedule.Create(SCHEDULE.FREQ, 1)
                                                                          .Add(SCHEDULE.BYDAY, daysOfTheWeek);
                        alertSchedule = RdfDuration.Create(alertUtcStartTime, duration, alertScheduleFrequency, alertUtcEndTime);
                    }
                    trafficAlerts.Schedule = alertSchedule;

                    // Write DeviceId and DateModified, except when this method is used initial msa to bag2 adoption
                    if (writeDeviceAndTime)
                    {
                        trafficAlerts.DateModified = DateTimeOffset.UtcNow;
                        if (alertData.DeviceId != null)
                        {
                             trafficAlerts.DeviceId = RdfString.Create(alertData.DeviceId);
                        }
                    }

                    routeFavorite.TrafficAlerts = trafficAlerts;
                    trafficAlertsSet = true;
                }
                // A sync is started whenever the id was found, even when the term was not a route
                // and nothing was written.
                SyncGraph();
            }
            return trafficAlertsSet;
        }

        /// <summary>
        /// Sets the traffic alert preferences Status on Client Graph
        /// </summary>
        /// <param name="routeId"></param>
        /// <param name="status"></param>
        /// <param name="deviceId"></param>
        /// <param name="agentId"></param>
        /// <returns>boolean</returns>
        public static bool SetRouteTrafficAlertStatusAndAgentIdToClientGraph(string routeId, TrafficAlertStatusType status, string deviceId = null, string agentId = null)
        {
            bool trafficAlertsStatusSet = false;
            IRdfGeoAnnotation geoAnnotation = RdfGeoAnnotationCollection.LookupByBingEntityId(routeId);
            if (geoAnnotation != null)
            {
                var routeFavorite = geoAnnotation as RdfRoute;
                if (routeFavorite != null)
                {
                    RdfTrafficAlerts trafficAlerts = routeFavorite.TrafficAlerts ?? RdfTrafficAlerts.Create(routeFavorite.BingEntityId.Value);
                    // The status is always written; agent id and device id only when given, and
                    // DateModified changes only together with a device id.
                    trafficAlerts.AgentStatus = GraphUtils.ConvertToRdfTrafficAgentStatus(status);
                    if (agentId != null)
                    {
                        trafficAlerts.AgentId = RdfString.Create(agentId);
                    }
                    if (deviceId != null)
                    {
                        trafficAlerts.DeviceId = RdfString.Create(deviceId);
                        trafficAlerts.DateModified = DateTimeOffset.UtcNow;
                    }
                    routeFavorite.TrafficAlerts = trafficAlerts;
                    trafficAlertsStatusSet = true;
                    // Unlike the preferences method, the sync here starts only after a route was
                    // actually updated.
                    SyncGraph();
                }
            }
            return trafficAlertsStatusSet;
        }

        /// <summary>
        /// Update display order and last accessed properties to Rdf place
        /// </summary>
        public static void UpdateDisplayOrderForPlace(string entityId, int index, DateTimeOffset modTime)
        {
            // Reordering a place also stamps DateAccessed with the same time, while the route
            // version below sets only DateModified; neither starts a sync.
            IRdfGeoAnnotation geoAnnotation = RdfGeoAnnotationCollection.LookupByBingEntityId(entityId);
            if (geoAnnotation != null)
            {
                RdfPlace updatePlace = geoAnnotation as RdfPlace;
                if (updatePlace != null)
                {
                    updatePlace.DisplayOrder = index;
                    updatePlace.DateModified = modTime;
                    updatePlace.DateAccessed = modTime;
                }
            }
        }

        /// <summary>
        /// Update display order and last accessed properties to Rdf route
        /// </summary>
        /// <param name="entityId"></param>
        /// <param name="index"></param>
        /// <param name="modTime"></param>
        public static void UpdateDisplayOrderForRoute(string entityId, int index, DateTimeOffset modTime)
        {
            IRdfGeoAnnotation geoAnnotation = RdfGeoAnnotationCollection.LookupByBingEntityId(entityId);
            if (geoAnnotation != null)
            {
                RdfRoute updateRoute = geoAnnotation as RdfRoute;
                if (updateRoute != null)
                {
                    updateRoute.DisplayOrder = index;
                    updateRoute.DateModified = modTime;
                }
            }
        }

        /// <summary>
        /// Delete favorite from Rdf collection
        /// </summary>
        /// <param name="entityId"></param>
        /// <param name="category"></param>
        public static void RemoveFavoritePlace(string entityId, FavoriteSpecialCategory category)
        {
            // Works on the default collection, so it throws when the favorites root is missing.
            RemoveFavoriteFromCollection(entityId, GetAnnotationDefaultCollection());
        }

        private static void RemoveFavoriteFromCollection(string entityId, RdfGeoAnnotationCollection collection)
        {
            if (collection != null && entityId != null)
            {
                // The id is resolved through the static lookup, and only a place is removed; a
                // route with the same id is left for RemoveFavoriteRoute.
                IRdfGeoAnnotation geoAnnotation = RdfGeoAnnotationCollection.LookupByBingEntityId(entityId);
                if (geoAnnotation != null)
                {
                    RdfPlace place = geoAnnotation as RdfPlace;
                    if (place != null)
                    {
                        // Locking on the Members object serializes this removal with any other
                        // code that locks the same instance.
                        lock (collection.Members)
                        {
                            collection.Members.Remove(place);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Delete favorite route from Rdf collection
        /// </summary>
        /// <param name="entityId"></param>
        public static void RemoveFavoriteRoute(string entityId)
        {
            RdfGeoAnnotationCollection myAnnotations = GetAnnotationDefaultCollection();

            if (myAnnotations != null && entityId != null)
            {
                IRdfGeoAnnotation geoAnnotation = RdfGeoAnnotationCollection.LookupByBingEntityId(entityId);
                if (geoAnnotation != null)
                {
                    // Only a route is removed here; places go through
                    // RemoveFavoriteFromCollection.
                    RdfRoute route = geoAnnotation as RdfRoute;
                    if (route != null)
                    {
                        lock (myAnnotations.Members)
                        {
                            myAnnotations.Members.Remove(route);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns an EntityId if place is set, otherwise returns an empty string
        /// </summary>
        /// <returns></returns>
        public static string GetHomeCategoryEntityId()
        {
            // Any exception, for example when Graph is still null before initialization, yields an
            // empty string, the same as an unset home.
            try
            {
                IRdfPlace home = Graph.Me.Favorites.GetPreferredPlace(RdfFavoritesCategory.Home);
                return home != null && home.BingEntityId != null ? home.BingEntityId.Value : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns an EntityId if place is set, otherwise returns an empty string
        /// </summary>
        /// <returns></returns>
        public static string GetWorkCategoryEntityId()
        {
            // Same rules as the home lookup, applied to the work slot.
            try
            {
                IRdfPlace work = Graph.Me.Favorites.GetPreferredPlace(RdfFavoritesCategory.Work);
                return work != null && work.BingEntityId != null ? work.BingEntityId.Value : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        #endregion Favorites

        /// <summary>
        /// Update date accessed of favorite item
        /// </summary>
        /// <param name="entityId"></param>
        /// <param name="last"></param>
        public static void UpdateLastAccessedDateForPlace(string entityId, DateTimeOffset last)
        {
            // Ignored until initialization has finished, so updates made earlier are dropped
            // rather than queued.
            if (graph == null || !GraphInitialized)
            {
                return;
            }

            IRdfGeoAnnotation geoAnnotation = RdfGeoAnnotationCollection.LookupByBingEntityId(entityId);
            if (geoAnnotation != null)
            {
                RdfPlace updatePlace = geoAnnotation as RdfPlace;
                if (updatePlace != null)
                {
                    updatePlace.DateAccessed = last;
                    // Updates are batched: each one bumps the counter, and only when it exceeds
                    // the limit is a sync started and the counter reset; with the limit of 5 the
                    // first five updates only write locally and the sixth triggers the sync.
                    dateAccessedUpdatedCounter++;
                    if (dateAccessedUpdatedCounter > DATE_ACCESSED_SYNC_LIMIT)
                    {
                        SyncGraph();
                        dateAccessedUpdatedCounter = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Handlings to support bing service signin (auth tokens)
        /// </summary>
        #region authentication

        /// <summary>
        /// Required for helper method for HandleBingAuthenticationRequired
        /// </summary>
        /// <returns></returns>
        public static async Task<IRdfBingAuthenticationInfo> AcquireBingFdAuthentication()
        {
            // The primary account is read before SyncAccounts completes, so the checks below use
            // the account object obtained at that moment.
            Map.Authentication.Account account = Map.Authentication.AccountManager.Instance.PrimaryAccount;
            Task syncTask = Map.Authentication.AccountManager.Instance.SyncAccounts();

            IRdfBingAuthenticationInfo authInfo = null;

            try
            {
                // Any failure from the account sync or the steps below is logged and turns into a
                // null result.
                await syncTask;

                // Auth info is built only for an in-use account of the Microsoft account provider
                // whose session has an online identity; every other case returns null.
                if (account != null && account.IsInUse)
                {
                    if (account.Provider.Id == Microsoft.Bing.Client.Graph.BingRequestAuthentication.AuthenticationProviders.MicrosoftAccount)
                    {
                        var mySession = (Map.Authentication.MicrosoftAccount.MicrosoftAccountSession)account.Session;
                        if (mySession != null && mySession.HasOnlineUserIdentity)
                        {
                            string cookieStr = null;
                            string sid = null;

                            Uri uri = new Uri("http://bing.com/");
                            // Cookies stored for the service address are joined into one header
                            // string.
                            cookieStr = Map.Authentication.AccountManager.Instance.GetCookies().GetCookieHeader(uri);

                            sid = mySession.OnlineUserIdentity.SafeCustomerId;

                            // The account id, the session's customer id, the cookie header and the
                            // cached profile token are combined into the info object the graph
                            // uses to authenticate.
                            authInfo = RdfGraph.CreateBingAuthInfo(account.Puid, sid, cookieStr, account.CachedProfile.ClearSecurityToken);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
            return authInfo;
        }

        /// <summary>
        /// Support for rdf service API to use to authenticate (indirectly)
        /// </summary>
        /// <returns></returns>
        public static IAsyncOperation<IRdfBingAuthenticationInfo> HandleBingAuthenticationRequired()
        {
            // Adapts the Task to a Windows Runtime IAsyncOperation so it can serve as the handler
            // InitGraph attaches to BingAuthenticationRequiredEvent; a null result means no
            // credentials were available.
            return AcquireBingFdAuthentication().AsAsyncOperation();
        }
        #endregion authentication

        /// <summary>
        /// Delegate type for a parameterless call that returns a Windows Runtime IAsyncAction.
        /// </summary>
        public delegate IAsyncAction RdfAsyncAction();
    }
}
