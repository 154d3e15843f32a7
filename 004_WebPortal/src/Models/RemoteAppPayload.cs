/*
 * Pairs a configuration string with an identifier for a remote application.
 */
namespace WebPortal.Models
{
    public class RemoteAppPayload
    {
        public string Configuration { get; set; }
        public string Id { get; set; }
    }
}
