namespace WebPortal.Common.Models
{
    /// <summary>How a farm server is reached, as the local API service describes it.</summary>
    public class ServerAccessInfo
    {
        public string Hostname { get; set; }
        public string ProcessedHostname { get; set; }
        public bool IsReverseProxiedHostname { get; set; }
        public string Port { get; set; }
        public string WebProtocol { get; set; }
    }
}
