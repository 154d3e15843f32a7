using System.Net;

namespace WebPortal.Common.Helpers
{
    public static class ProxyHelper
    {
        /// <summary>
        /// The proxy the system is set to use (on Windows the user's Internet settings), signing in
        /// to it as the current user.
        /// </summary>
        public static IWebProxy GetProxy()
        {
            IWebProxy proxy = WebRequest.GetSystemWebProxy();
            proxy.Credentials = CredentialCache.DefaultCredentials;
            return proxy;
        }
    }
}
