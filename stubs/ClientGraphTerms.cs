// Stand-in for the terms of the client graph library, which can't be had here: places, routes and the
// values they hold, kept in memory as they are given.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Bing.Client.Graph
{
    public enum RdfRouteMode
    {
        Driving,
        Transit,
        Walking
    }

    public enum RdfTrafficAgentStatus
    {
        NoData,
        Error,
        Off,
        On,
        Updating
    }

    public enum SCHEDULE
    {
        FREQ,
        BYDAY
    }

    /// <summary>
    /// A term of the graph that stands for a place or a route.
    /// </summary>
    public interface IRdfGeoAnnotation
    {
        IReadOnlyList<string> Types { get; }
    }

    public interface IRdfPlace : IRdfGeoAnnotation
    {
        RdfString BingEntityId { get; }
    }

    /// <summary>
    /// What places and routes have in common.
    /// </summary>
    public abstract class RdfGeoAnnotation : IRdfGeoAnnotation
    {
        protected RdfGeoAnnotation(string id, string type)
        {
            BingEntityId = RdfString.Create(id);
            Types = new List<string> { type };
            IsValid = true;
        }

        public IReadOnlyList<string> Types { get; private set; }

        /// <summary>
        /// True while the term is in the graph.
        /// </summary>
        public bool IsValid { get; internal set; }

        public RdfString BingEntityId { get; set; }
        public RdfString Name { get; set; }
        public RdfString Description { get; set; }
        public RdfString Url { get; set; }
        public RdfGeometryPoint DisplayCoordinates { get; set; }
        public int? MapZoomLevel { get; set; }
        public int? DisplayOrder { get; set; }
        public bool? ShowOnMap { get; set; }
        public DateTimeOffset? DateModified { get; set; }
        public DateTimeOffset? DateAccessed { get; set; }
    }

    public class RdfPlace : RdfGeoAnnotation, IRdfPlace
    {
        internal RdfPlace(string id) : base(id, "Place")
        {
        }

        public RdfPostalAddress Address { get; set; }
        public RdfString Phone { get; set; }
        public RdfString EntityUrl { get; set; }
        public RdfString OriginalName { get; set; }
        public bool? IsBusiness { get; set; }
    }

    public class RdfRoute : RdfGeoAnnotation
    {
        internal RdfRoute(string id) : base(id, "Route")
        {
            WayPoints = new RdfTermList();
            Mode = new RdfList<RdfRouteMode>();
            Options = new RdfList<RdfRouteOption>();
        }

        public RdfTermList WayPoints { get; private set; }
        public RdfList<RdfRouteMode> Mode { get; private set; }
        public RdfList<RdfRouteOption> Options { get; private set; }
        public RdfTrafficAlerts TrafficAlerts { get; set; }
    }

    /// <summary>
    /// A list of values held by a term.
    /// </summary>
    public class RdfList<T> : Collection<T>
    {
        public int Size
        {
            get { return Count; }
        }
    }

    /// <summary>
    /// A list of places and routes; a term removed from it leaves the graph.
    /// </summary>
    public class RdfTermList : Collection<IRdfGeoAnnotation>
    {
        public RdfPlace CreatePlace(string id)
        {
            RdfPlace place = new RdfPlace(id);
            Add(place);
            return place;
        }

        public RdfRoute CreateRoute(string id)
        {
            RdfRoute route = new RdfRoute(id);
            Add(route);
            return route;
        }

        protected override void InsertItem(int index, IRdfGeoAnnotation item)
        {
            lock (this)
            {
                base.InsertItem(index, item);
                ((RdfGeoAnnotation)item).IsValid = true;
            }
        }

        protected override void RemoveItem(int index)
        {
            lock (this)
            {
                ((RdfGeoAnnotation)this[index]).IsValid = false;
                base.RemoveItem(index);
            }
        }
    }

    public class RdfString
    {
        public string Value { get; private set; }

        public static RdfString Create(string value)
        {
            return new RdfString { Value = value };
        }
    }

    public class RdfPostalAddress
    {
        public string Id { get; private set; }
        public RdfString StreetAddress { get; set; }
        public RdfString AddressCountry { get; set; }
        public RdfString PostalCode { get; set; }
        public RdfString AddressRegion { get; set; }
        public RdfString AddressLocality { get; set; }
        public RdfString AddressSingleLine { get; set; }

        public static RdfPostalAddress Create(string id)
        {
            return new RdfPostalAddress { Id = id };
        }
    }

    public class RdfGeometryPoint
    {
        public double? Latitude { get; private set; }
        public double? Longitude { get; private set; }

        public static RdfGeometryPoint Create(double latitude, double longitude)
        {
            return new RdfGeometryPoint { Latitude = latitude, Longitude = longitude };
        }
    }

    /// <summary>
    /// A route's traffic data and the user's alert settings for it.
    /// </summary>
    public class RdfTrafficAlerts
    {
        public string Id { get; private set; }
        public RdfString RouteSelectedHash { get; set; }
        public RdfString RouteId { get; set; }
        public RdfString AgentId { get; set; }
        public RdfString DeviceId { get; set; }
        public RdfString AlertsTimeZone { get; set; }
        public RdfDuration TravelTime { get; set; }
        public RdfDuration Threshold { get; set; }
        public RdfDuration Schedule { get; set; }
        public bool? DataAvailable { get; set; }
        public RdfTrafficAgentStatus AgentStatus { get; set; }
        public DateTimeOffset? DateModified { get; set; }

        public static RdfTrafficAlerts Create(string id)
        {
            return new RdfTrafficAlerts { Id = id };
        }
    }

    /// <summary>
    /// A span of time, with an optional start, end and recurrence.
    /// </summary>
    public class RdfDuration
    {
        public DateTime? Start { get; private set; }
        public TimeSpan Period { get; private set; }
        public RdfSchedule Schedule { get; private set; }
        public DateTime? End { get; private set; }

        public static RdfDuration Create(DateTime? start, TimeSpan period, RdfSchedule schedule, DateTime? end)
        {
            return new RdfDuration { Start = start, Period = period, Schedule = schedule, End = end };
        }
    }

    /// <summary>
    /// A recurrence rule: each part holds its values.
    /// </summary>
    public class RdfSchedule
    {
        private readonly Dictionary<SCHEDULE, IReadOnlyList<int>> parts = new Dictionary<SCHEDULE, IReadOnlyList<int>>();

        public IReadOnlyList<int> this[SCHEDULE part]
        {
            get { return parts[part]; }
        }

        public static RdfSchedule Create(SCHEDULE part, int value)
        {
            return new RdfSchedule().Add(part, new List<int> { value });
        }

        public RdfSchedule Add(SCHEDULE part, List<int> values)
        {
            parts[part] = values;
            return this;
        }
    }

    /// <summary>
    /// Something a route avoids; the last segment of its id names the option.
    /// </summary>
    public class RdfRouteOption
    {
        private const string IdBase = "urn:graph:routeoption/";

        public static readonly RdfRouteOption Airline = new RdfRouteOption("Flights");
        public static readonly RdfRouteOption BulletTrain = new RdfRouteOption("HighSpeedTrain");
        public static readonly RdfRouteOption ExpressTrain = new RdfRouteOption("ExpressTrain");
        public static readonly RdfRouteOption Highways = new RdfRouteOption("Highways");
        public static readonly RdfRouteOption MinimizeHighways = new RdfRouteOption("MinimizeHighways");
        public static readonly RdfRouteOption MinimizeTolls = new RdfRouteOption("MinimizeTolls");
        public static readonly RdfRouteOption Tolls = new RdfRouteOption("Tolls");

        private RdfRouteOption(string name)
        {
            Id = IdBase + name;
        }

        public string Id { get; private set; }
    }
}
