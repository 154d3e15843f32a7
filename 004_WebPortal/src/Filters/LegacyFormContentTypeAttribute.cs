using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;

namespace WebPortal.Filters {
    /// <summary>
    /// Ensures POSTs advertise a compatible application/x-www-form-urlencoded content type so the built-in
    /// ASP.NET Core form reader does not throw on legacy clients that omit the value or send text/plain.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class LegacyFormContentTypeAttribute : Attribute , IResourceFilter
    {
        private const string FormContentType = "application/x-www-form-urlencoded; charset=utf-8";

        public void OnResourceExecuting( ResourceExecutingContext context )
        {
            HttpRequest request = context.HttpContext.Request;

            if( HttpMethods.IsPost(request.Method) )
            {
                if( string.IsNullOrEmpty(request.ContentType) || request.ContentType.StartsWith("text/plain", StringComparison.OrdinalIgnoreCase) )
                {
                    request.ContentType = FormContentType;
                }
            }
        }

        public void OnResourceExecuted( ResourceExecutedContext context )
        {
            // No post-processing required.
        }
    }
}
