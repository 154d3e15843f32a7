/*
 * Holds the farm's state: servers in a thread-safe map keyed by string, plus reverse-proxy and
 * load-balancing configuration, with ConfigFile naming farm.json under Product.InstallPath.
 */
using System.Net.Sockets;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.Collections.Concurrent;
using Newtonsoft.Json;

namespace Api
{
    public class Farm
    {
        public ConcurrentDictionary<string, Server> Servers = new ConcurrentDictionary<string, Server>();
        /// <summary>
        /// Settings and Applications are left out of JSON, so farm.json carries only the remaining
        /// members.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, Setting> Settings = new Dictionary<string, Setting>();
        [JsonIgnore]
        public Dictionary<string , Application> Applications = new Dictionary<string, Application>();
        public ReverseProxyConfiguration ReverseProxyConfiguration = new ReverseProxyConfiguration();
        public LoadBalancingConfiguration LoadBalancingConfiguration = new LoadBalancingConfiguration();
        public static string ConfigFile = Path.Combine(Product.InstallPath, "farm.json");
    }
}
