/*
 * Declares the two services the portal depends on: calls to the local API, each returning success
 * as a bool with its result and an error message in out parameters, and the portal's public base
 * address with a way to build public action URLs.
 */
using WebPortal.Common.Models;

namespace WebPortal.Services
{
    /// <summary>The calls to the local API service that LocalApiService makes.</summary>
    public interface ILocalApiService
    {
        /// <summary>
        /// The server list and error message are out parameters, so both are assigned whatever the
        /// result, and restrictedToServerNames defaults to null.
        /// </summary>
        bool TryGetServerUris(string username, out List<ServerAccessInfo> serversResponse, out string errorMessage, List<string> restrictedToServerNames = null);

        bool TryGetAvailableServerUris(string username, out List<ServerAccessInfo> serversResponse, out string errorMessage, List<string> restrictedToServerNames = null);

        bool TryChooseServer(string chooseServerQuery, out string response, out string errorMessage);

        bool TryGetAssignedServers(string assignedServersQuery, out List<KeyValuePair<string, string>> assignedServers, out string errorMessage);
    }

    /// <summary>The portal's public address, as WebPortalUrlService keeps it.</summary>
    public interface IWebPortalUrlService
    {
        string PublicBaseUrl { get; }

        string BuildPublicActionUrl(string action, string controller, object queryParams = null);
    }
}
