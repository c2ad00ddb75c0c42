// Stand-in for the client graph library and its online service, which can't be had here. The graph lives
// in memory and really stores, finds and removes terms; the online side is plain: signing in asks the app
// for its authentication info, and a sync reports the favourites added or removed since the previous one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Microsoft.Bing.Client.Graph
{
    /// <summary>
    /// Why the graph asks the app to set it up again.
    /// </summary>
    public enum ReinitializeReason
    {
        Logout
    }

    /// <summary>
    /// The special places the user can prefer.
    /// </summary>
    public enum RdfFavoritesCategory
    {
        Home,
        Work
    }

    /// <summary>
    /// The sign-in providers the online service knows.
    /// </summary>
    public static class BingRequestAuthentication
    {
        public static class AuthenticationProviders
        {
            public const string MicrosoftAccount = "MicrosoftAccount";
        }
    }

    /// <summary>
    /// What the online service is signed in with.
    /// </summary>
    public interface IRdfBingAuthenticationInfo
    {
        string Puid { get; }
        string Sid { get; }
        string Cookies { get; }
        string Token { get; }
    }

    internal sealed class RdfBingAuthenticationInfo : IRdfBingAuthenticationInfo
    {
        public string Puid { get; set; }
        public string Sid { get; set; }
        public string Cookies { get; set; }
        public string Token { get; set; }
    }

    /// <summary>
    /// The user's client graph, one per process.
    /// </summary>
    public class RdfGraph
    {
        private static readonly RdfGraph instance = new RdfGraph();

        private Timer highFrequencySync;

        public static RdfGraph Instance
        {
            get { return instance; }
        }

        public RdfMe Me { get; private set; }

        public bool IsLoggedIn { get; private set; }

        public bool LegacyRoaming { get; set; }

        public event Action<IReadOnlyList<string>> TermsChangedEvent;

        public event Action<ReinitializeReason> ReinitializeRequiredEvent;

        public event Func<IAsyncOperation<IRdfBingAuthenticationInfo>> BingAuthenticationRequiredEvent;

        public static IRdfBingAuthenticationInfo CreateBingAuthInfo(string puid, string sid, string cookies, string token)
        {
            return new RdfBingAuthenticationInfo { Puid = puid, Sid = sid, Cookies = cookies, Token = token };
        }

        /// <summary>
        /// Creates the user's graph: favourites with an empty default collection, and the online service.
        /// </summary>
        public IAsyncAction Initialize(string version)
        {
            Me = new RdfMe(this);
            return Task.CompletedTask.AsAsyncAction();
        }

        /// <summary>
        /// Asks the app for its authentication info, and signs in when it gives some.
        /// </summary>
        public IAsyncAction Login()
        {
            return LoginAsync().AsAsyncAction();
        }

        private async Task LoginAsync()
        {
            Func<IAsyncOperation<IRdfBingAuthenticationInfo>> handler = BingAuthenticationRequiredEvent;
            if (handler != null)
            {
                IsLoggedIn = await handler() != null;
            }
        }

        /// <summary>
        /// Signs out, then asks the app to set the graph up again.
        /// </summary>
        public IAsyncAction Logout()
        {
            IsLoggedIn = false;
            Action<ReinitializeReason> handler = ReinitializeRequiredEvent;
            if (handler != null)
            {
                handler(ReinitializeReason.Logout);
            }
            return Task.CompletedTask.AsAsyncAction();
        }

        /// <summary>
        /// Gives the number of favourites that roam.
        /// </summary>
        public IAsyncOperation<int> SyncRoaming(bool force)
        {
            return Task.FromResult(Me.Favorites.Collections.Default.Members.Count).AsAsyncOperation();
        }

        public IAsyncAction Suspend()
        {
            return Task.CompletedTask.AsAsyncAction();
        }

        public void Resume()
        {
        }

        /// <summary>
        /// Syncs with the online service at the given interval until stopped.
        /// </summary>
        public void StartHighFrequencySync(TimeSpan interval)
        {
            StopHighFrequencySync();
            highFrequencySync = new Timer(state => Me.Bing.Sync().AsTask().Wait(), null, interval, interval);
        }

        public void StopHighFrequencySync()
        {
            if (highFrequencySync != null)
            {
                highFrequencySync.Dispose();
                highFrequencySync = null;
            }
        }

        internal void RaiseTermsChanged(IReadOnlyList<string> termsChanged)
        {
            Action<IReadOnlyList<string>> handler = TermsChangedEvent;
            if (handler != null)
            {
                handler(termsChanged);
            }
        }
    }

    /// <summary>
    /// The user's own part of the graph.
    /// </summary>
    public class RdfMe
    {
        internal RdfMe(RdfGraph graph)
        {
            Favorites = new RdfFavorites();
            Bing = new RdfBing(graph, Favorites.Collections.Default);
        }

        public RdfFavorites Favorites { get; private set; }

        public RdfBing Bing { get; private set; }
    }

    /// <summary>
    /// The online service the graph syncs with.
    /// </summary>
    public class RdfBing
    {
        private readonly RdfGraph graph;
        private readonly RdfGeoAnnotationCollection collection;
        private HashSet<string> syncedIds = new HashSet<string>();

        internal RdfBing(RdfGraph graph, RdfGeoAnnotationCollection collection)
        {
            this.graph = graph;
            this.collection = collection;
        }

        /// <summary>
        /// Syncs the default collection, and reports the ids of the members added or removed since the previous sync.
        /// </summary>
        public IAsyncAction Sync()
        {
            HashSet<string> changedIds;
            lock (collection.Members)
            {
                HashSet<string> currentIds = new HashSet<string>(collection.Members.Select(member => ((RdfGeoAnnotation)member).BingEntityId.Value));
                changedIds = new HashSet<string>(currentIds);
                changedIds.SymmetricExceptWith(syncedIds);
                syncedIds = currentIds;
            }
            if (changedIds.Count > 0)
            {
                graph.RaiseTermsChanged(changedIds.ToList());
            }
            return Task.CompletedTask.AsAsyncAction();
        }
    }

    /// <summary>
    /// The user's favourites: their collections and the preferred home and work places.
    /// </summary>
    public class RdfFavorites
    {
        private readonly Dictionary<RdfFavoritesCategory, RdfPlace> preferredPlaces = new Dictionary<RdfFavoritesCategory, RdfPlace>();

        internal RdfFavorites()
        {
            Collections = new RdfGeoAnnotationCollections();
        }

        public RdfGeoAnnotationCollections Collections { get; private set; }

        public RdfPlace GetPreferredPlace(RdfFavoritesCategory category)
        {
            RdfPlace place;
            preferredPlaces.TryGetValue(category, out place);
            return place;
        }

        public void SetPreferredPlace(RdfFavoritesCategory category, RdfPlace place)
        {
            preferredPlaces[category] = place;
        }
    }

    /// <summary>
    /// The collections of favourites.
    /// </summary>
    public class RdfGeoAnnotationCollections
    {
        internal RdfGeoAnnotationCollections()
        {
            Default = new RdfGeoAnnotationCollection();
        }

        public RdfGeoAnnotationCollection Default { get; private set; }
    }

    /// <summary>
    /// A collection of favourite places and routes.
    /// </summary>
    public class RdfGeoAnnotationCollection
    {
        internal RdfGeoAnnotationCollection()
        {
            Members = new RdfTermList();
        }

        public RdfTermList Members { get; private set; }

        /// <summary>
        /// Finds the place or route of the default collection, or a waypoint of one of its routes, with the given id.
        /// </summary>
        public static IRdfGeoAnnotation LookupByBingEntityId(string id)
        {
            RdfTermList members = RdfGraph.Instance.Me.Favorites.Collections.Default.Members;
            lock (members)
            {
                IEnumerable<RdfGeoAnnotation> terms = members.Cast<RdfGeoAnnotation>();
                terms = terms.Concat(terms.OfType<RdfRoute>().SelectMany(route => route.WayPoints.Cast<RdfGeoAnnotation>()));
                return terms.FirstOrDefault(term => term.BingEntityId != null && term.BingEntityId.Value == id);
            }
        }
    }
}
