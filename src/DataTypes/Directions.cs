using System;
using System.Collections.Generic;
using DataTypes.Favorites;

namespace DataTypes.Directions
{
    /// <summary>
    /// What a route avoids or keeps to a minimum.
    /// </summary>
    [Flags]
    public enum DirectionAvoidOptions
    {
        None = 0,
        Flights = 1,
        HighSpeedTrain = 2,
        ExpressTrain = 4,
        Highways = 8,
        MinimizeHighways = 16,
        MinimizeTolls = 32,
        Tolls = 64
    }

    /// <summary>
    /// How a route is travelled.
    /// </summary>
    public enum DirectionRouteMode
    {
        Default,
        Driving,
        Auto = Driving,
        Transit,
        Walking
    }

    /// <summary>
    /// A named point on a route.
    /// </summary>
    public class RouteLocation
    {
        public string Name { get; private set; }
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }

        public static RouteLocation newNamedLocation(string name, double latitude, double longitude)
        {
            return new RouteLocation { Name = name, Latitude = latitude, Longitude = longitude };
        }
    }

    /// <summary>
    /// A saved route, with its mode, options, traffic data and waypoints.
    /// </summary>
    public class SummaryData : FavoriteablePlace
    {
        public string AutomationName { get; set; }
        public string GeoRouteId { get; set; }
        public DirectionRouteMode Mode { get; set; }
        public DirectionAvoidOptions DirectionsOptions { get; set; }
        public bool TrafficDataAvailable { get; set; }
        public uint TotalTravelTime { get; set; }
        public long RouteHash { get; set; }
        public List<RouteLocation> WayPoints { get; set; }
    }
}
