using System;
using DataTypes.Directions;
using DataTypes.MapSearch;
using DataTypes.TrafficAlerts;

namespace DataTypes.Favorites
{
    /// <summary>
    /// The special role a favourite place plays for the user.
    /// </summary>
    public enum FavoriteSpecialCategory
    {
        None,
        Home,
        Work,
        HomeLocation = Home,
        WorkLocation = Work
    }

    /// <summary>
    /// The favourite details that the client graph keeps for a place.
    /// </summary>
    public class FavoriteEntityDetails
    {
        public string EntityId { get; set; }
        public string Description { get; set; }
        public string Address { get; set; }
        public string Url { get; set; }
        public int MapZoomLevel { get; set; }
        public int Order { get; set; }
        public bool ShowOnMap { get; set; }
        public bool IsBusiness { get; set; }
        public FavoriteSpecialCategory Category { get; set; }
        public DateTimeOffset ModifiedTime { get; set; }
        public DateTimeOffset AccessedTime { get; set; }
    }

    /// <summary>
    /// The favourite details that the client graph keeps for a route.
    /// </summary>
    public class FavoriteRouteEntityDetails : FavoriteEntityDetails
    {
        public string RouteName { get; set; }
        public string OriginName { get; set; }
        public string DestinationName { get; set; }
        public DirectionRouteMode Mode { get; set; }
        public DirectionAvoidOptions DirectionsOptions { get; set; }
        public TrafficAlertStatusType TrafficAlertsAgentStatus { get; set; }
        public long ChosenRouteHash { get; set; }
    }

    /// <summary>
    /// A place that the user can mark as a favourite.
    /// </summary>
    public class FavoriteablePlace
    {
        public string Name { get; set; }
        public string OriginalName { get; set; }
        public GeoPoint LatLong { get; set; }
        public bool IsFavorite { get; set; }
        public FavoriteEntityDetails FavoriteEntity { get; set; }
    }
}
