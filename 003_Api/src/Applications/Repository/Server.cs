/*
 * Server name paired with the application section names assigned to it.
 */
using System.Collections.Generic;

namespace Api.Applications.Repository
{
    internal class Server
    {
        internal string Name { get; set; }
        internal HashSet<string> AssociatedApplicationNames { get; set; } = new HashSet<string>();
    }
}
