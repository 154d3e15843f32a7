using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using WebPortal.Common.Helpers;
using Product = Api.Product;

namespace WebPortal.Filters {
    /// <summary>
    /// Filter that restricts access to requests originating from localhost (client) and arriving on the portal's local port (server).
    /// Returns 403 (Forbidden) for any other connection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class LocalhostOnlyAttribute : ActionFilterAttribute {
        private readonly int requiredPort;

        public LocalhostOnlyAttribute()
        {
            requiredPort = Product.WebPortalLocalPort;
        }

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            var httpContext = context.HttpContext;
            var remoteIp = httpContext.Connection.RemoteIpAddress;
            var hostName = httpContext.Request.Host.Host;
            
            // A null RemoteIpAddress counts as not loopback, so the request is refused.
            var isRemoteLoopback = remoteIp != null && System.Net.IPAddress.IsLoopback(remoteIp);
            // Only "localhost" is compared case-insensitively; the two IP literals must match
            // exactly.
            var isHostLocalhost = "localhost".Equals(hostName, StringComparison.OrdinalIgnoreCase) ||
                                 "127.0.0.1".Equals(hostName) || "::1".Equals(hostName);
            var isLocalPort = httpContext.Connection.LocalPort == requiredPort;
            
            // Every condition must hold; for example, a loopback client with Host "localhost" that
            // connects on a different port still gets 403.
            if (!isRemoteLoopback || !isHostLocalhost || !isLocalPort)
            {
                context.Result = new StatusCodeResult(StatusCodes.Status403Forbidden);
                return;
            }

            base.OnActionExecuting(context);
        }
    }
}
