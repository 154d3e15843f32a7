/*
 * Middleware that strips every ReturnUrl parameter from the query string by redirecting to the
 * same path with the remaining parameters; requests without ReturnUrl continue down the pipeline
 * unchanged.
 */
using System.Web;

namespace WebPortal.Middlewares
{
    public class RemoveReturnUrlMiddleware
    {
        private readonly RequestDelegate _next;

        public RemoveReturnUrlMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            var request = context.Request;

            //remove ReturnUrl param from query string
            if (request.Query.ContainsKey("ReturnUrl"))
            {
                // The query collection's key lookup ignores case, and so does the filter below, so
                // 'returnurl' is removed as well. Example: '?a=1&ReturnUrl=%2Fx&a=2' is rebuilt as
                // '?a=1&a=2', keeping repeated values in order.
                var queryParams = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(request.QueryString.Value);
                // Create a new query string without "ReturnUrl"
                var updatedQueryString = QueryString.Empty; // Create an empty QueryString
                foreach (var param in queryParams)
                {
                    if (!string.Equals(param.Key, "ReturnUrl", StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (var value in param.Value)
                        {
                            updatedQueryString = updatedQueryString.Add(param.Key, value);
                        }
                    }
                }

                var newUrl = request.PathBase + request.Path + updatedQueryString;

                // This is a temporary (302) redirect, and the pipeline is not continued, so the
                // client sends a new request that no longer carries ReturnUrl.
                context.Response.Redirect(newUrl, false);
                return;
            }

            await _next(context);
        }
    }
}
