/*
 * ASP.NET Core middleware that adds response headers, read from a name=value file under the
 * install path, just before the response starts, and then passes the request down the pipeline.
 * The callback is registered before the next delegate is called, so it runs once the downstream
 * code begins writing the response. It skips four kinds of line: those without '=' after the first
 * character, Content-Type headers, blank values and headers that the collection rejects. If the
 * file gave no Access-Control-Allow-Origin header, a localhost default is tried.
 */
using Product = Api.Product;

namespace WebPortal.Middlewares
{
    public class CustomHeadersMiddleware
    {
        private readonly RequestDelegate _next;
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger("CustomHeadersMiddleware");

        public CustomHeadersMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            // OnStarting defers this work until the headers are about to be sent. As a result, the
            // file is reread on every response, and headers set by downstream code are already
            // present when it runs.
            context.Response.OnStarting(() =>
            {
                var baseDir = Product.InstallPath;
                var filePath = Path.Combine(baseDir, @"Clients\webserver\headers.bin");

                if (!File.Exists(filePath))
                {
                    return Task.CompletedTask;
                }

                bool allowOriginPresent = false;

                var lines = File.ReadLines(filePath, System.Text.Encoding.UTF8);
                foreach (var line in lines)
                {
                    if (!TryParseHeader(line, out var headerName, out var headerValue))
                    {
                        continue;
                    }

                    // StartsWith also skips any name that merely begins with Content-Type, such as
                    // Content-Type-Options.
                    if (headerName.StartsWith("Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    if (string.IsNullOrWhiteSpace(headerValue))
                    {
                        continue;
                    }

                    try
                    {
                        // Add throws when the name is already present, for example from a
                        // duplicate line in the file or a header set downstream. The line is then
                        // logged and skipped rather than failing the response.
                        context.Response.Headers.Add(headerName, headerValue);
                    }
                    catch (Exception ex)
                    {
                        log.Warn($"Ignoring headers.bin line '{line}': {ex.Message}");
                        continue;
                    }

                    // This flag is set only after a successful Add, so a rejected origin line
                    // leaves the default fallback below in play.
                    if (headerName.StartsWith("Access-Control-Allow-Origin", StringComparison.OrdinalIgnoreCase))
                    {
                        allowOriginPresent = true;
                    }
                }

                // A default origin is added only when the file or the response supplies none.
                if (!allowOriginPresent)
                {
                    context.Response.Headers.TryAdd("Access-Control-Allow-Origin", "https://localhost");
                }

                return Task.CompletedTask;
            });

            await _next(context);
        }

        /// <summary>
        /// Splits at the first '='. 'X-Frame-Options=DENY' gives name 'X-Frame-Options' and value
        /// 'DENY', and 'A=b=c' gives 'A' and 'b=c'. A line with no '=', or one that starts with
        /// '=', returns false. Name and value are not trimmed.
        /// </summary>
        private static bool TryParseHeader(string line, out string name, out string value)
        {
            name = value = null;

            var separatorIndex = line.IndexOf('=');
            if (separatorIndex <= 0)
            {
                return false;
            }

            name = line.Substring(0, separatorIndex);
            value = line.Substring(separatorIndex + 1);

            return true;
        }
    }
}
