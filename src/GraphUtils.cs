/*
 * Converts values between the graph client's Rdf types and the app's directions, favorites and
 * traffic-alert types. Avoid options go onto a route by clearing and rebuilding its option list.
 * They come back by parsing the option ids into the flags enum. Route mode is read by scanning the
 * route's mode list. A place's home or work category is found by comparing it with the preferred
 * places in the shared FavoritesRdfGraph graph. Traffic status converts in both directions, and
 * the methods keep no state of their own.
 */
using System;
using System.Linq;
using DataTypes.Directions;
using DataTypes.Favorites;
using Microsoft.Bing.Client.Graph;
using DataTypes.TrafficAlerts;

namespace MapClientGraph
{
    public class GraphUtils
    {
        /// <summary>
        /// A null route or a null option list returns with nothing changed. Otherwise each flag set
        /// in favOptions adds its own option, so Flights|Tolls yields Airline and Tolls.
        /// </summary>
        internal static void SetOptionsOnRdfRoute(RdfRoute route, DirectionAvoidOptions favOptions)
        {
            if (null == route || route.Options == null) return;
            // Clearing first drops any options left from earlier calls, so the list reflects only
            // favOptions.
            route.Options.Clear();

            if (favOptions.HasFlag(DirectionAvoidOptions.Flights))
            {
                route.Options.Add(RdfRouteOption.Airline);
            }

            if (favOptions.HasFlag(DirectionAvoidOptions.HighSpeedTrain))
            {
                route.Options.Add(RdfRouteOption.BulletTrain);
            }

            if (favOptions.HasFlag(DirectionAvoidOptions.ExpressTrain))
            {
                route.Options.Add(RdfRouteOption.ExpressTrain);
            }

            if (favOptions.HasFlag(DirectionAvoidOptions.Highways))
            {
                route.Options.Add(RdfRouteOption.Highways);
            }

            if (favOptions.HasFlag(DirectionAvoidOptions.MinimizeHighways))
            {
                route.Options.Add(RdfRouteOption.MinimizeHighways);
            }

            if (favOptions.HasFlag(DirectionAvoidOptions.MinimizeTolls))
            {
                route.Options.Add(RdfRouteOption.MinimizeTolls);
            }

            if (favOptions.HasFlag(DirectionAvoidOptions.Tolls))
            {
                route.Options.Add(RdfRouteOption.Tolls);
            }
        }

        /// <summary>
        /// Home is checked before Work, so a place equal to both preferred places becomes Home. A
        /// null place falls through to None, and a null entity leaves everything untouched.
        /// </summary>
        public static void SetCategoryOnPlace(FavoriteEntityDetails entity, RdfPlace place)
        {
            if (null != entity)
            {
                // Both preferred places are read from the shared graph on every call. This happens
                // before place is checked for null, so the graph must be reachable whenever entity
                // is non-null.
                RdfPlace homePlace = FavoritesRdfGraph.Graph.Me.Favorites.GetPreferredPlace(RdfFavoritesCategory.Home);
                RdfPlace workPlace = FavoritesRdfGraph.Graph.Me.Favorites.GetPreferredPlace(RdfFavoritesCategory.Work);

                // check if this entity is home or work address
                if (null != homePlace && null != place && homePlace == place)
                {
                    entity.Category = FavoriteSpecialCategory.Home;
                    return;
                }
                if (null != workPlace && null != place && workPlace == place)
                {
                    entity.Category = FavoriteSpecialCategory.Work;
                    return;
                }
                entity.Category = FavoriteSpecialCategory.None;
            }
        }

        /// <summary>
        /// favOptions starts as None and stays None for a null route, a null option list or an
        /// empty one.
        /// </summary>
        public static void SetOptionsOnSummaryDataRoute(RdfRoute route, out DirectionAvoidOptions favOptions)
        {
            string strOptionsNames = string.Empty;
            favOptions = DirectionAvoidOptions.None;

            if (null != route && null != route.Options && route.Options.Size > 0)
            {
                foreach (RdfRouteOption option in route.Options)
                {
                    // Only the text after the last '/' of each option id is kept, plus a trailing
                    // comma. Ids ending in Tolls and Highways build "Tolls,Highways,".
                    strOptionsNames += string.Format("{0}{1}", option.Id.Split('/').Last(), ',');
                }

                if (!string.IsNullOrEmpty(strOptionsNames))
                {
                    // This strips the final comma, giving "Tolls,Highways", the comma-separated
                    // form Enum.TryParse reads as a combination of names.
                    strOptionsNames = strOptionsNames.Remove(strOptionsNames.LastIndexOf(','));
                    DirectionAvoidOptions tempOption;
                    // Parsing ignores case and ORs the listed names, so "Tolls,Highways" becomes
                    // Tolls|Highways. If any segment is not a member name, the whole parse fails
                    // and the result is None.
                    if (!Enum.TryParse(strOptionsNames, true, out tempOption))
                    {
                        tempOption = DirectionAvoidOptions.None;
                    }
                    favOptions = tempOption;
                }
            }
        }

        /// <summary>
        /// Starts at Auto and scans every mode. A later Transit or Walking overrides an earlier
        /// one, so the last match wins. Other modes leave the value as it is.
        /// </summary>
        public static void SetModeOnRoute(RdfRoute route, out DirectionRouteMode directionMode)
        {
            directionMode = DirectionRouteMode.Auto;

            if (null != route && null != route.Mode)
            {
                foreach (RdfRouteMode mode in route.Mode)
                {
                    if (mode == RdfRouteMode.Transit)
                    {
                        directionMode = DirectionRouteMode.Transit;
                    }
                    else if (mode == RdfRouteMode.Walking)
                    {
                        directionMode = DirectionRouteMode.Walking;
                    }
                }
            }
        }

        /// <summary>
        /// NoData and any status not listed here both map to Unknown.
        /// </summary>
        public static TrafficAlertStatusType ConvertToTrafficAlertStatusType(RdfTrafficAgentStatus status)
        {
            TrafficAlertStatusType result = TrafficAlertStatusType.Unknown;
            if (status == RdfTrafficAgentStatus.Error)
            {
                result = TrafficAlertStatusType.Error;
            }
            else if (status == RdfTrafficAgentStatus.NoData)
            {
                result = TrafficAlertStatusType.Unknown;
            }
            else if (status == RdfTrafficAgentStatus.Off)
            {
                result = TrafficAlertStatusType.Off;
            }
            else if (status == RdfTrafficAgentStatus.On)
            {
                result = TrafficAlertStatusType.On;
            }
            else if (status == RdfTrafficAgentStatus.Updating)
            {
                result = TrafficAlertStatusType.Updating;
            }
            return result;
        }

        /// <summary>
        /// This is the inverse of ConvertToTrafficAlertStatusType. Unknown and any undefined value
        /// map to NoData, so Unknown and NoData round-trip to each other.
        /// </summary>
        public static RdfTrafficAgentStatus ConvertToRdfTrafficAgentStatus(TrafficAlertStatusType status)
        {
            RdfTrafficAgentStatus result = RdfTrafficAgentStatus.NoData;
            switch (status)
            {
                case TrafficAlertStatusType.Error:
                    result = RdfTrafficAgentStatus.Error;
                    break;
                case TrafficAlertStatusType.Unknown:
                    result = RdfTrafficAgentStatus.NoData;
                    break;
                case TrafficAlertStatusType.Off:
                    result = RdfTrafficAgentStatus.Off;
                    break;
                case TrafficAlertStatusType.On:
                    result = RdfTrafficAgentStatus.On;
                    break;
                case TrafficAlertStatusType.Updating:
                    result = RdfTrafficAgentStatus.Updating;
                    break;
                default:
                    result = RdfTrafficAgentStatus.NoData;
                    break;
            }
            return result;
        }
    }
}
