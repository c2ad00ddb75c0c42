using System;
using System.Collections.Generic;

namespace DataTypes.TrafficAlerts
{
    /// <summary>
    /// The state of the agent that watches a route's traffic.
    /// </summary>
    public enum TrafficAlertStatusType
    {
        Default,
        Unknown,
        Error,
        Off,
        On,
        Updating
    }

    /// <summary>
    /// How often a route's traffic is watched.
    /// </summary>
    public enum TrafficAlertsRecurrenceType
    {
        None,
        Once,
        Weekly
    }

    /// <summary>
    /// The user's traffic alert settings for a favourite route.
    /// </summary>
    public class TrafficAlertsData
    {
        public string FavRouteID { get; set; }
        public string AgentID { get; set; }
        public string DeviceId { get; set; }
        public string RouteTimeZoneId { get; set; }
        public TrafficAlertStatusType AgentStatus { get; set; }
        public TimeSpan ThresholdTimeSpan { get; set; }
        public TimeSpan StartMonitorTime { get; set; }
        public TimeSpan MonitoringDuration { get; set; }
        public DateTime OnceRecurrenceDate { get; set; }
        public TrafficAlertsRecurrenceType RecurrenceType { get; set; }
        public List<DayOfWeek> SelectedDaysOfWeek { get; set; }
    }
}
