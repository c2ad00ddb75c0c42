namespace MapClientGraph
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using DataTypes.Directions;
    using DataTypes.Favorites;
    using DataTypes.MapSearch;
    using DataTypes.TrafficAlerts;
    using Microsoft.Bing.Client.Graph;

    /// <summary>
    /// FavoritesSyncManager is a wrapper class to the actual favorites RDFgraph.
    /// </summary>
    public static class FavoritesSyncManager
    {
        /// <summary>
        /// TimeSpan for how long the high frequency sync should be for favorites. 
        /// This will be 0 hours.
        /// </summary>
        private const int HIGH_FRE_SYNC_TIMESPAN_HOUR = 0;

        /// <summary>
        /// TimeSpan for how long the high frequency sync should be for favorites. 
        /// This will be 5 mins.
        /// </summary>
        private const int HIGH_FRE_SYNC_TIMESPAN_MIN = 5;

        /// <summary>
        /// TimeSpan for how long the high frequency sync should be for favorites. 
        /// This will be 0 sec
        /// </summary>
        private const int HIGH_FRE_SYNC_TIMESPAN_SEC = 0;

        /// <summary>
        /// Fired when the graph is successfully synced and it's data has changed.
        /// </summary>
        public delegate void GraphChangeEventHandler(IReadOnlyList<string> termsChanged);

        /// <summary>
        /// Fired when the graph is reinitialized.
        /// </summary>
        public delegate void GraphReinitedEventHandler();

        /// <summary>
        /// Start the high frequency sync for the favorites
        /// </summary>
        /// <returns>indicates if starting the high frequency sync is successful</returns>
        public static bool StartHighFrequencySync()
        {
            bool isStarted = false;
            var favoritesClientGraph = FavoritesRdfGraph.Graph;
            // High frequency sync is requested only for a graph that exists and is logged in;
            // otherwise nothing is called and false is returned.
            if (favoritesClientGraph != null && favoritesClientGraph.IsLoggedIn)
            {
                // Builds a span of 0 hours, 5 minutes and 0 seconds from the constants above,
                // which is five minutes.
                TimeSpan fiveMin = new TimeSpan(FavoritesSyncManager.HIGH_FRE_SYNC_TIMESPAN_HOUR,
                    FavoritesSyncManager.HIGH_FRE_SYNC_TIMESPAN_MIN, FavoritesSyncManager.HIGH_FRE_SYNC_TIMESPAN_SEC);
                favoritesClientGraph.StartHighFrequencySync(fiveMin);
                isStarted = true;
            }

            return isStarted;
        }

        /// <summary>
        /// Stop the high frequency sync for the favorites
        /// </summary>
        /// <returns>Indicates if the high frequency sync stop is successful</returns>
        public static bool StopHighFrequencySync()
        {
            bool isStopped = false;
            var favoritesClientGraph = FavoritesRdfGraph.Graph;
            // Same precondition as starting: false means no stop was requested, not that the sync
            // was still running.
            if (favoritesClientGraph != null && favoritesClientGraph.IsLoggedIn)
            {
                favoritesClientGraph.StopHighFrequencySync();
                isStopped = true;
            }

            return isStopped;
        }

        /// <summary>
        /// Retrieve favorites from the client graph and return a list of FavoriteablePlaces.
        /// </summary>
        /// <returns>the list of FavoriteablePlaces pulled from the client graph.</returns>
        public static List<FavoriteablePlace> RetrieveFavoritePlacesFromClientGraph()
        {
            var returnValue = new List<FavoriteablePlace>();
            //// Create list of all candidate favorite destinations that we want to check.
            //// basically give me back the places, and I'll return to you the valid ones.
            try
            {
                RdfGeoAnnotationCollection favoriteCollection = FavoritesRdfGraph.GetAnnotationDefaultCollection();
                if (favoriteCollection != null)
                {
                    // Each entry is converted inside its own try, so one bad entry is skipped and
                    // the rest are still returned. The outer catch covers failures while fetching
                    // or enumerating the collection and returns whatever was collected before that
                    // point, possibly an empty list.
                    foreach (var annotation in favoriteCollection.Members)
                    {
                        var place = annotation as RdfPlace;
                        if (place != null && place.IsValid)
                        {
                            FavoriteablePlace favorite = null;
                            try
                            {
                                favorite = CreateFavoritePlace(place);
                                if (favorite != null)
                                {
                                    returnValue.Add(favorite);
                                }
                            }
                            catch (Exception)
                            {
                                // Empty By Design
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {    
                // Empty By Design
            }

            return returnValue;
        }

        /// <summary>
        /// From a given bing entity id, create a favorite that can be added to the list of favorites
        /// </summary>
        /// <param name="entityId">the given bing entity id</param>
        /// <returns>a FavoriteablePlace object cast of data retrieved from the client graph</returns>
        public static FavoriteablePlace CreateFavorite(string entityId)
        {
            FavoriteablePlace returnValue = null;
            IRdfGeoAnnotation rdfAnnotation = FavoritesRdfGraph.LookupAnnotation(entityId);
            if (rdfAnnotation != null)
            {
                // Our favorites should be either places or routes  because those are the only
                // five star RdfTypes we implement.
                if (rdfAnnotation.Types.Count == 1
                    && FavoritesRdfGraph.GetAnnotationDefaultCollection().Members.Contains(rdfAnnotation))
                {
                    RdfPlace place = rdfAnnotation as RdfPlace;
                    if (place != null && place.IsValid)
                    {
                        returnValue = CreateFavoritePlace(place);
                    }
                    else
                    {
                        RdfRoute route = rdfAnnotation as RdfRoute;
                        if (route != null && route.IsValid)
                        {
                            returnValue = CreateFavoriteRoute(route);
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Raised when any terms in the graph are modified.
        /// </summary>
        /// <remarks>
        /// In GPV6+ this is raised when we sync data from the server.
        /// </remarks>
        [SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly")]
        public static event GraphChangeEventHandler GraphChange;

        /// <summary>
        /// Raise a graph changed event when the graph termsChangedEvent is raised
        /// </summary>
        /// <param name="termsChanged">The modified terms in the graph.</param>
        /// <remarks>
        /// In GPV6+ this is raised when we sync data from the server.
        /// </remarks>
        public static void graph_TermsChangedEvent(IReadOnlyList<string> termsChanged)
        {
            // Checks for null before raising so that raising with no subscribers does not throw a
            // NullReferenceException.
            if (GraphChange != null)
            {
                GraphChange(termsChanged);
            }
        }

        /// <summary>
        /// Map Client Wrapper for Graph Reinitialized 
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly")]
        public static event GraphReinitedEventHandler GraphReinited;

        /// <summary>
        /// Callback for when the graph is reinitialized.
        /// </summary>
        /// <param name="eReason">The reason the graph was reinitialized.</param>
        public static void graph_GraphReinitializedEvent(ReinitializeReason eReason)
        {
            // The reinitialize reason is not passed on; listeners only learn that a reinitialize
            // happened.
            if (GraphReinited != null)
            {
                GraphReinited();
            }
        }

        /// <summary>
        /// Given a Place, Create a corresponding favorite.
        /// </summary>
        /// <param name="rdfPlace">place to Create a favorite for.</param>
        /// <returns>a corresponding favorite.</returns>
        private static FavoriteablePlace CreateFavoritePlace(RdfPlace rdfPlace)
        {
            // GeoPoint
            var geo = new GeoPoint();
            if (rdfPlace.DisplayCoordinates != null)
            {
                // A missing latitude or longitude becomes 0, so a partly set coordinate still
                // gives a point rather than failing.
                geo.Latitude = rdfPlace.DisplayCoordinates.Latitude ?? 0;
                geo.Longitude = rdfPlace.DisplayCoordinates.Longitude ?? 0;
            }

            // Name
            var name = string.Empty;
            if (rdfPlace.Name != null)
            {
                name = rdfPlace.Name.Value ?? string.Empty;
            }

            // Favorite Entity
            var favoriteEntity = new FavoriteEntityDetails();
            // BingEntityId is read without a null check, unlike the other optional fields, so a
            // place without it throws. RetrieveFavoritePlacesFromClientGraph catches that and
            // skips the place, but CreateFavorite lets the exception reach its caller.
            RetrieveEntityDetailsFromRdfPlace(rdfPlace, favoriteEntity, rdfPlace.BingEntityId.Value);

            // OriginalName
            var originalName = string.Empty;
            if (rdfPlace.OriginalName != null)
            {
                originalName = rdfPlace.OriginalName.Value ?? string.Empty;
            }

            FavoriteablePlace favorite = null;

            // IsBusiness
            if (favoriteEntity.IsBusiness)
            {
                string phone = string.Empty;
                string country = string.Empty;
                string city = string.Empty;
                string postalcode = string.Empty;
                string street = string.Empty;
                string state = string.Empty;
                string entityHref = string.Empty;

                if (rdfPlace.EntityUrl != null)
                {
                    entityHref = rdfPlace.EntityUrl.Value;
                }

                if (rdfPlace.Phone != null)
                {
                    phone = rdfPlace.Phone.Value;
                }

                if (rdfPlace.Address != null)
                {
                    if (rdfPlace.Address.AddressCountry != null)
                    {
                        country = rdfPlace.Address.AddressCountry.Value;
                    }

                    if (rdfPlace.Address.AddressLocality != null)
                    {
                        city = rdfPlace.Address.AddressLocality.Value;
                    }

                    if (rdfPlace.Address.PostalCode != null)
                    {
                        postalcode = rdfPlace.Address.PostalCode.Value;
                    }

                    if (rdfPlace.Address.StreetAddress != null)
                    {
                        street = rdfPlace.Address.StreetAddress.Value;
                    }

                    if (rdfPlace.Address.AddressRegion != null)
                    {
                        state = rdfPlace.Address.AddressRegion.Value;
                    }
                }

                favorite = CreateBusinessFavorite(name, geo, rdfPlace.BingEntityId.Value, entityHref, 
                    phone, favoriteEntity, country, city, postalcode, state, street, originalName);
            }
            else
            {
                favorite = CreateLocationFavorite(name, geo, rdfPlace.BingEntityId.Value, favoriteEntity, originalName);
            }

            return favorite;
        }

        /// <summary>
        /// Helper method to create business favorite
        /// </summary>
        /// <param name="name">The name of the favorite</param>
        /// <param name="geo">The geo information of the business</param>
        /// <param name="entityId">The entity id of the business</param>
        /// <param name="entityUrl">The favorite entity URL of the business</param>
        /// <param name="phoneNumber">The phone number of the business (if any)</param>
        /// <param name="favoriteEntity">The favorite entity of the business</param>
        /// <param name="country">The country</param>
        /// <param name="city">The city name</param>
        /// <param name="postal">The postcode</param>
        /// <param name="state">The state (of origin)</param>
        /// <param name="street">The street address</param>
        /// <param name="originalName">The original name</param>
        /// <returns>a business data object representing a favorite</returns>
        private static BusinessData CreateBusinessFavorite(string name, GeoPoint geo, string entityId, 
            string entityUrl, string phoneNumber, FavoriteEntityDetails favoriteEntity, string country, 
            string city, string postal, string state, string street, string originalName)
        {
            BusinessData favorite = new BusinessData(country, city, postal, state, street);
            favorite.LatLong = geo;
            favorite.IsFavorite = true;
            favorite.FavoriteEntity = favoriteEntity;
            favorite.SingleLineAddress = favoriteEntity.Address;
            // The multi-line address holds just the single-line address as its one element.
            favorite.MultiLineAddress = new List<string> { favoriteEntity.Address };
            favorite.SameAs = entityUrl;
            favorite.Phonenumber = phoneNumber;
            favorite.Name = name;
            favorite.EntityId = entityId;
            favorite.OriginalName = originalName;
            return favorite;
        }

        /// <summary>
        /// Helper method to create a location favorite
        /// </summary>
        /// <param name="name">The name of the location</param>
        /// <param name="geo">The geo information of the location</param>
        /// <param name="entityId">The entity id of the location</param>
        /// <param name="favoriteEntity">The favorite entity of the location</param>
        /// <param name="originalName">The original location (if any)</param>
        /// <returns>a location data object representing a favorite</returns>
        private static LocationData CreateLocationFavorite(string name, GeoPoint geo, string entityId,
            FavoriteEntityDetails favoriteEntity, string originalName)
        {
            var favorite = new LocationData();
            favorite.Name = name;
            favorite.SingleLineAddress = favoriteEntity.Address;
            favorite.FavoriteEntity = favoriteEntity;
            favorite.IsFavorite = true;
            favorite.LatLong = geo;
            favorite.OriginalName = originalName;

            return favorite;
        }

        /// <summary>
        /// Populate a FavoriteEntityDetail object with all the details needed for the CollectionEntity's FavoriteEntityDetailsItem.
        /// </summary>
        /// <param name="rdfPlace">The RdfPlace to retrieve the data from.</param>
        /// <param name="entity">The FavoriteEntityDetail to populate with the RdfPlace data.</param>
        /// <param name="entityId">The specific entity to retrieve.</param>
        private static void RetrieveEntityDetailsFromRdfPlace(RdfPlace rdfPlace, FavoriteEntityDetails entity, string entityId)
        {
            if (rdfPlace != null && entity != null)
            {
                // Address Line
                if (rdfPlace.Address != null)
                {
                    // The single-line address is preferred, with the street address as fallback.
                    // If both are empty, Address is left as it was, which for a newly created
                    // FavoriteEntityDetails is its default.
                    if (rdfPlace.Address.AddressSingleLine != null &&
                        !string.IsNullOrEmpty(rdfPlace.Address.AddressSingleLine.Value))
                    {
                        entity.Address = rdfPlace.Address.AddressSingleLine.Value;
                    }
                    else if (rdfPlace.Address.StreetAddress != null &&
                        !string.IsNullOrEmpty(rdfPlace.Address.StreetAddress.Value))
                    {
                        entity.Address = rdfPlace.Address.StreetAddress.Value;
                    }
                }

                // Description
                if (rdfPlace.Description != null && !string.IsNullOrEmpty(rdfPlace.Description.Value))
                {
                    entity.Description = rdfPlace.Description.Value;
                }

                // Entity Id
                entity.EntityId = entityId;

                // Map Zoom Level
                entity.MapZoomLevel = rdfPlace.MapZoomLevel ?? 1;

                // Order
                entity.Order = rdfPlace.DisplayOrder ?? 1;

                // Show On Map
                entity.ShowOnMap = rdfPlace.ShowOnMap ?? true;

                // Is Business
                entity.IsBusiness = rdfPlace.IsBusiness ?? false;

                // Url (For businesses, we get the SameAs from the place object)
                if (rdfPlace.Url != null && !string.IsNullOrEmpty(rdfPlace.Url.Value))
                {
                    entity.Url = rdfPlace.Url.Value;
                }

                // Category
                GraphUtils.SetCategoryOnPlace(entity, rdfPlace);

                // With no stored modified date, the current UTC time is used, so the value changes
                // each time the favorite is rebuilt. AccessedTime falls back to ModifiedTime, so
                // it is never earlier than ModifiedTime when only the modified date is present.
                entity.ModifiedTime = rdfPlace.DateModified ?? DateTimeOffset.UtcNow;
                entity.AccessedTime = rdfPlace.DateAccessed ?? entity.ModifiedTime;
            }
        }

        /// <summary>
        /// Populate a FavoriteEntityDetails object with all the details needed for the CollectionEntity's FavoriteEntityDetailsItem.
        /// </summary>
        /// <param name="route">The RdfRoute to get values from.</param>
        /// <param name="entity">The FavoriteEntityDetails to populate.</param>
        private static void RetrieveEntityDetailsFromRdfRoute(RdfRoute route, FavoriteEntityDetails entity)
        {
            if (route != null && entity != null)
            {
                // Entity Id
                if (route.BingEntityId != null)
                {
                    entity.EntityId = route.BingEntityId.Value;
                }

                // Description
                if (route.Description != null)
                {
                    entity.Description = route.Description.Value;
                }

                // Map Zoom Level
                entity.MapZoomLevel = route.MapZoomLevel ?? 1;

                // Order
                entity.Order = route.DisplayOrder ?? 1;

                // Show on Map
                entity.ShowOnMap = route.ShowOnMap ?? true;

                // Url
                if (route.Url != null)
                {
                    entity.Url = route.Url.Value;
                }

                // Same time fallbacks as for places: the current UTC time when unmodified, and
                // AccessedTime mirroring ModifiedTime.
                entity.ModifiedTime = route.DateModified ?? DateTimeOffset.UtcNow;
                entity.AccessedTime = route.DateAccessed ?? entity.ModifiedTime;
            }
        }

        /// <summary>
        /// Retrieve favorites from the client graph and return a list of SummaryDatas (well,FavoriteableRoutes mostly).
        /// </summary>
        /// <returns>the list of SummaryDatas pulled from the client graph.</returns>
        public static List<FavoriteablePlace> RetrieveFavoriteRoutesFromClientGraph()
        {
            var returnValue = new List<FavoriteablePlace>();
            //// Create list of all candidate favorite destinations/routes that we want to check.
            //// basically give me back the places/routes, and I'll return to you the valid ones.
            try
            {
                RdfGeoAnnotationCollection favoriteCollection = FavoritesRdfGraph.GetAnnotationDefaultCollection();
                if (favoriteCollection != null)
                {
                    // Same per-entry skipping as for places; only valid RdfRoute entries are
                    // considered, and places in the collection are ignored here.
                    foreach (var annotation in favoriteCollection.Members)
                    {
                        var route = annotation as RdfRoute;
                        if (route != null && route.IsValid)
                        {
                            FavoriteablePlace favorite = null;
                            try
                            {
                                favorite = CreateFavoriteRoute(route);
                                if (favorite != null)
                                {
                                    returnValue.Add(favorite);
                                }
                            }
                            catch (Exception)
                            {
                                // Empty By Design
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {    
                // Empty By Design
            }

            return returnValue;
        }

        /// <summary>
        /// Using this method until we add in arrays or lists to the graph.
        /// </summary>
        /// <param name="rdfRoute">Route recorded in the graph.</param>
        /// <returns>favoritable place.</returns>
        private static FavoriteablePlace CreateFavoriteRoute(RdfRoute rdfRoute)
        {
            // Grab the endpoints.  Should consider adding the RdfWayPoints collection to graph so we don't have
            // to do this.
            if (rdfRoute.WayPoints == null || rdfRoute.WayPoints.Count < 2)
            {
                return null;
            }

            // We are in GPv6, so routes really only have two wayPoints
            var origin = (RdfPlace)rdfRoute.WayPoints.First();
            var destination = (RdfPlace)rdfRoute.WayPoints.Last();

            // A direct cast never yields null from a non-null object, so this check only catches
            // waypoints that are null themselves.
            if (origin != null && destination != null)
            {
                // Create a favorite for the starting point (the "origin")
                var originPlace = new FavoriteablePlace();
                // Name is read without a null check, so an endpoint with no Name throws here
                // instead of giving an empty name.
                originPlace.Name = origin.Name.Value;
                originPlace.FavoriteEntity = new FavoriteEntityDetails();
                GeoPoint originGeo = new GeoPoint();
                if (origin.DisplayCoordinates != null)
                {
                    originGeo.Latitude = origin.DisplayCoordinates.Latitude ?? 0;
                    originGeo.Longitude = origin.DisplayCoordinates.Longitude ?? 0;
                    originPlace.LatLong = originGeo;
                }

                RetrieveEntityDetailsFromRdfPlace(origin, originPlace.FavoriteEntity, origin.BingEntityId.Value);

                // Create a favorite for the ending point (the "destination")
                var destinationPlace = new FavoriteablePlace();
                destinationPlace.Name = destination.Name.Value;
                destinationPlace.FavoriteEntity = new FavoriteEntityDetails();
                var destinationGeo = new GeoPoint();
                if (destination.DisplayCoordinates != null)
                {
                    destinationGeo.Latitude = destination.DisplayCoordinates.Latitude ?? 0;
                    destinationGeo.Longitude = destination.DisplayCoordinates.Longitude ?? 0;
                    destinationPlace.LatLong = destinationGeo;
                }

                // Directions Route Mode
                DirectionRouteMode routeMode = DirectionRouteMode.Default;
                // Mode and Options keep Default and None unless the route stores a value for them.
                if (rdfRoute.Mode != null)
                {
                    GraphUtils.SetModeOnRoute(rdfRoute, out routeMode);
                }

                // Directions Options
                DirectionAvoidOptions routeOptions = DirectionAvoidOptions.None;
                if (rdfRoute.Options != null)
                {
                    GraphUtils.SetOptionsOnSummaryDataRoute(rdfRoute, out routeOptions);
                }

                RetrieveEntityDetailsFromRdfPlace(destination, destinationPlace.FavoriteEntity, destination.BingEntityId.Value);

                // We are essentially assuming a few things to be true:
                // That each RdfPlace has one FavoriteEntity
                // That each RdfRoute Entity only has 2 waypoints

                // Set the route entity
                var routeEntity = new FavoriteRouteEntityDetails();
                // Route Name is read without a null check, so a route with no name throws and is
                // skipped by the caller's catch.
                routeEntity.RouteName = rdfRoute.Name.Value;
                routeEntity.Mode = routeMode;

                // If we have favorited a route, then the user will at LEAST have seen the alerts available screen on that route
                // and will have made a decision based on that route.  Thus, we will always have Default as at LEAST
                // the agent status since we want to remember that decision.
                // Default is always set for saved routes, so the traffic alerts decision the user
                // made on that route is remembered.
                routeEntity.TrafficAlertsAgentStatus = TrafficAlertStatusType.Default;
                routeEntity.DirectionsOptions = routeOptions;
                routeEntity.OriginName = originPlace.Name;
                routeEntity.DestinationName = destinationPlace.Name;

                // This fills the shared fields, including EntityId and Description when present,
                // on top of the route-specific values already set on routeEntity.
                RetrieveEntityDetailsFromRdfRoute(rdfRoute, routeEntity);

                SummaryData route = new SummaryData();
                route.AutomationName = routeEntity.RouteName;
                route.FavoriteEntity = routeEntity;
                route.Mode = routeMode;
                route.DirectionsOptions = routeOptions;
                route.TrafficDataAvailable = true;

                RdfTrafficAlerts trafficAlerts = rdfRoute.TrafficAlerts;
                if (trafficAlerts != null)
                {
                    if (trafficAlerts.TravelTime != null)
                    {
                        // TravelTime.Period is truncated to whole seconds by the cast, so 1 minute
                        // 30.9 seconds gives 90.
                        route.TotalTravelTime = (uint)trafficAlerts.TravelTime.Period.TotalSeconds;
                    }

                    // TrafficDataAvailable starts as true above but becomes false here whenever
                    // alerts exist with no DataAvailable value; it stays true only when there are
                    // no alerts at all.
                    route.TrafficDataAvailable = trafficAlerts.DataAvailable ?? false;
                    // A missing RouteId becomes an empty GeoRouteId instead of null, so readers of
                    // GeoRouteId never see null from this path.
                    route.GeoRouteId = (trafficAlerts.RouteId ?? RdfString.Create(string.Empty)).Value;

                    if (trafficAlerts.RouteSelectedHash != null)
                    {
                        long hash = 0;
                        // When parsing fails, TryParse leaves hash at 0, so an unparsable value
                        // gives RouteHash 0 and ChosenRouteHash 0 rather than an exception. Only a
                        // leading sign is allowed, so "-42" parses but " 42" or "4,2" does not.
                        long.TryParse(trafficAlerts.RouteSelectedHash.Value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out hash);
                        route.RouteHash = hash;
                        routeEntity.ChosenRouteHash = hash;
                    }
                }

                // LatLong is set only when DisplayCoordinates is present, so an endpoint without
                // coordinates gives whatever LatLong a new FavoriteablePlace holds by default; if
                // that is null, the read here throws and the route is dropped by the caller's
                // catch.
                route.WayPoints = new List<RouteLocation>() { 
                    RouteLocation.newNamedLocation(originPlace.Name, originPlace.LatLong.Latitude, originPlace.LatLong.Longitude), 
                    RouteLocation.newNamedLocation(destinationPlace.Name, destinationPlace.LatLong.Latitude, destinationPlace.LatLong.Longitude)
                };

                return route;
            }

            return null;
        }
    }
}
