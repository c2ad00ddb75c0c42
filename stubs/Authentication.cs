// Stand-in for the app's sign-in service, which can't be had here: it holds the accounts that the caller
// signs in, and syncs nothing.
using System.Net;
using System.Threading.Tasks;

namespace Map.Authentication
{
    /// <summary>
    /// The accounts signed in on this device.
    /// </summary>
    public class AccountManager
    {
        private static readonly AccountManager instance = new AccountManager();

        public static AccountManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The account in use; null until someone signs in.
        /// </summary>
        public Account PrimaryAccount { get; set; }

        public Task SyncAccounts()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The cookies of the primary account.
        /// </summary>
        public CookieContainer GetCookies()
        {
            return PrimaryAccount.Cookies;
        }
    }

    public class Account
    {
        public Account()
        {
            Cookies = new CookieContainer();
        }

        public string Puid { get; set; }
        public bool IsInUse { get; set; }
        public AccountProvider Provider { get; set; }
        public object Session { get; set; }
        public AccountProfile CachedProfile { get; set; }
        public CookieContainer Cookies { get; private set; }
    }

    public class AccountProvider
    {
        public string Id { get; set; }
    }

    public class AccountProfile
    {
        public string ClearSecurityToken { get; set; }
    }
}

namespace Map.Authentication.MicrosoftAccount
{
    /// <summary>
    /// The session of a Microsoft account.
    /// </summary>
    public class MicrosoftAccountSession
    {
        public OnlineUserIdentity OnlineUserIdentity { get; set; }

        public bool HasOnlineUserIdentity
        {
            get { return OnlineUserIdentity != null; }
        }
    }

    public class OnlineUserIdentity
    {
        public string SafeCustomerId { get; set; }
    }
}
