namespace Api
{
    /// <summary>
    /// The farm's reverse proxy settings, stored in farm.json with the servers.
    /// </summary>
    public class ReverseProxyConfiguration
    {
    }

    /// <summary>
    /// The farm's load balancing settings, stored in farm.json with the servers.
    /// </summary>
    public class LoadBalancingConfiguration
    {
    }
}
