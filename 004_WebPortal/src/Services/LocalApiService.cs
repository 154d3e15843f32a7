/*
 * Client for the product's HTTP API on the loopback address, at the port given by the product
 * settings. It offers server URI lookup, a load-balancing server choice and assigned-server
 * queries. Every public method goes through TrySendGetRequest, which builds the URL, blocks on the
 * HTTP call and reports success only when the body is non-empty. The typed wrappers then
 * deserialize the JSON body with System.Text.Json. Failures come back as false plus an error
 * message rather than as exceptions.
 */
using System.Text.Json;
using log4net;

using WebPortal.Common.Helpers;
using Product = Api.Product;
using WebPortal.Common.Models;

namespace WebPortal.Services
{
    public class LocalApiService : ILocalApiService
    {
        private readonly HttpClient _httpClient;
        private static readonly ILog log = LogManager.GetLogger("LocalApiService");
        /// <summary>
        /// Computed once, when the type is first used, so a change of API port is picked up only by
        /// a new process.
        /// </summary>
        private static readonly string BaseUrl = $"http://127.0.0.1:{Product.ApiPort}";

        public LocalApiService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// Calls the local API to retrieve the servers URIs depending on the specified username and server names.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="serversResponse">The response from the local API containing servers URIs.</param>
        /// <param name="errorMessage">Any error returned by the local API.</param>
        /// <param name="restrictedToServerNames"> Null to get all assigned servers URIs, not null to get the URIs of the specified servers only </param>
        public bool TryGetServerUris(string username, out List<ServerAccessInfo> serversResponse, 
            out string errorMessage, List<string> restrictedToServerNames = null)
        {
            return TryGetServerUris("/api/servers/choose", username, out serversResponse, out errorMessage, restrictedToServerNames);
        }

        public bool TryGetAvailableServerUris(string username, out List<ServerAccessInfo> serversResponse, 
            out string errorMessage, List<string> restrictedToServerNames = null)
        {
            // Follows the same flow as TryGetServerUris but calls the available-servers endpoint.
            return TryGetServerUris("/api/servers/available", username, out serversResponse, out errorMessage, restrictedToServerNames);
        }

        public bool TryChooseServer(string chooseServerQuery, out string response, out string errorMessage)
        {
            // chooseServerQuery is appended to the path verbatim, so it must already start with
            // '?' and have its values encoded. The body is returned as raw text.
            return TrySendGetRequest($"/loadbalancing/chooseserver{chooseServerQuery}", out response, out errorMessage);
        }

        public bool TryGetAssignedServers(string assignedServersQuery, out List<KeyValuePair<string, string>> assignedServers, out string errorMessage)
        {
            assignedServers = null;

            if (!TrySendGetRequest($"/api/assignedservers{assignedServersQuery}", out var response, out errorMessage))
            {
                return false;
            }

            try
            {
                // The body is read as a JSON array of objects with Key and Value properties. A
                // body of 'null' deserializes to null and still returns true.
                assignedServers = JsonSerializer.Deserialize<List<KeyValuePair<string, string>>>(response);
            }

            catch (Exception ex)
            {
                log.Error($"An error occurred while deserializing response {response}", ex);
                errorMessage = "Cannot deserialize received response";
                return false;
            }

            return true;
        }

        private bool TryGetServerUris(string absoluteUriFromRoot, string username, out List<ServerAccessInfo> serversResponse,
            out string errorMessage, List<string> restrictedToServerNames)
        {
            serversResponse = null;
            errorMessage = string.Empty;
            // Stays empty when there is no restriction, so the servernames parameter is still
            // sent, with an empty value.
            string serverNames = string.Empty;
            
            if(restrictedToServerNames != null)
            {
                // Example: ['SRV1','SRV2'] becomes 'SRV1;SRV2'.
                serverNames = string.Join(';', restrictedToServerNames);
            }

            log.Debug($"Try getting servers uris on {absoluteUriFromRoot} for user {username} restricted on server names {serverNames}" );

            if (string.IsNullOrEmpty(username))
            {
                log.Debug($"Cannot get application servers uris for an empty username");
                errorMessage = "username is empty";
                return false;
            }

            // Both parameters are always sent, and the values are URL-encoded later; for example,
            // username 'dom\ann' is sent as 'dom%5cann'.
            var getParameters = new Dictionary<string, string>() {{"username", username}, {"servernames", serverNames} };

            if (!TrySendGetRequest(absoluteUriFromRoot, out string response, out errorMessage, getParameters))
            {
                return false;
            }

            try
            {
                serversResponse = JsonSerializer.Deserialize<List<ServerAccessInfo>>(response);
            }

            catch (Exception ex)
            {
                log.Error($"An error occurred while deserializing response {response}", ex);
                errorMessage ="Cannot deserialize received response";
                return false;
            }

            // An empty list counts as failure, so a caller never receives true with zero servers.
            if( serversResponse==null || !serversResponse.Any())
            {
                log.Warn($"Deserialized response contains 0 servers URIs or is null");
                errorMessage = "Deseserialized response is null or empty";
                return false;
            }

            return true;
        }

        private bool TrySendGetRequest(string localAbsoluteUri, out string response, out string errorMessage, Dictionary<string, string>? parameters = null)
        {
            response = string.Empty;
            errorMessage = string.Empty;
            // A null dictionary serializes to 'null', which appears only in the log lines.
            string serializedParameters = JsonSerializer.Serialize(parameters);
            log.Debug($"Try sending get request on {localAbsoluteUri} with parameters {serializedParameters}");
            try
            {
                if (string.IsNullOrEmpty(localAbsoluteUri))
                {
                    throw new ArgumentException("uri argument is null or empty");
                }

                string parametersQuery = string.Empty;
                if(parameters !=null)
                {
                    parametersQuery = GenerateGetQueryParameters(parameters);
                }
                //To disable IPv6 resolution wich can be blocked for some customers, the fix is to call 127.0.0.1 instead of localhost
                string url = $"{BaseUrl}{localAbsoluteUri}{parametersQuery}";
                log.Debug($"Using url: { url }");
                // .Result blocks the calling thread until the request completes. A non-success
                // status code makes GetStringAsync throw, and the exception reaches the catch
                // below wrapped in an AggregateException.
                response = _httpClient.GetStringAsync(url).Result;
            }
            catch (Exception ex)
            {
                log.Error($"An error occurred while sending request {localAbsoluteUri} with parameters {serializedParameters}", ex);
                errorMessage = $"Cannot send get request on {localAbsoluteUri}: {ex.Message}";
            }

            log.Debug($"URI Response: {response}");
            // Success depends only on a non-empty body. A request that completes with an empty
            // body returns false with an empty errorMessage.
            return !string.IsNullOrEmpty(response);
        }

        /// <summary>
        /// Builds '?k1=v1&amp;k2=v2' from the dictionary, skipping empty keys and URL-encoding only
        /// the values. Example: {username: 'ann', servernames: ''} gives
        /// '?username=ann&amp;servernames='. The trailing '&amp;' is removed; if every key is
        /// empty, only '?' remains, and it is stripped too, giving ''.
        /// </summary>
        private static string GenerateGetQueryParameters(Dictionary<string, string> parameters)
        {
            if (parameters == null || parameters.Count == 0)
            {
                return string.Empty;
            }

            var sb = new System.Text.StringBuilder();
            sb.Append("?");
            foreach (var parameter in parameters)
            {
                if (!string.IsNullOrEmpty(parameter.Key))
                {
                    sb.Append($"{parameter.Key}={System.Web.HttpUtility.UrlEncode(parameter.Value)}&");
                }
            }

            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1); // Remove trailing "&"
            }

            return sb.ToString();
        }
    }
}
