using System.Web;

namespace WebPortal.Common.Helpers
{
    public static class LoadBalancingHelper
    {
        /// <summary>The query the load balancer of the local service takes: "?l=login&amp;d=domain".</summary>
        public static string GetLoginQuery(string login, string domain)
        {
            return "?l=" + HttpUtility.UrlEncode(login ?? string.Empty) + "&d=" + HttpUtility.UrlEncode(domain ?? string.Empty);
        }

        /// <summary>One "server|address" line per assigned server.</summary>
        public static string FormatAssignedServers(List<KeyValuePair<string, string>> assignedServers)
        {
            return string.Join("\n", assignedServers.Select(server => server.Key + "|" + server.Value));
        }
    }
}
