/*
 * Hosted background service that keeps PublicBaseUrl, the portal's public scheme-and-authority
 * URL, up to date and builds absolute action links from it. At startup and then hourly, it runs
 * the admin tool with /refreshwebportalurl and reads the URL from the registry. A value is
 * accepted only when both steps succeed, with up to four attempts five minutes apart.
 * PublicBaseUrl stays empty until the first success and keeps its last good value after later
 * failures.
 */
using System.Diagnostics;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Product = Api.Product;
using WebPortal.Common.Helpers;

namespace WebPortal.Services
{
    internal sealed class WebPortalUrlService : BackgroundService, IWebPortalUrlService
    {
        private static readonly TimeSpan RefreshInterval = TimeSpan.FromHours(1);
        private static readonly TimeSpan RetryDelay = TimeSpan.FromMinutes(5);
        private const int RetryCount = 3;
        /// <summary>
        /// After 30 seconds without exit, the tool is killed and the attempt fails.
        /// </summary>
        private const int AdminToolTimeoutMilliseconds = 30_000;

        public string PublicBaseUrl { get; private set; } = string.Empty;

        private readonly ILogger<WebPortalUrlService> logger;

        public WebPortalUrlService(ILogger<WebPortalUrlService> logger)
        {
            this.logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // The startup refresh, including its retries, completes before the timer is created,
            // so the first timed refresh comes one hour after that.
            await RefreshPublicUrlWithRetriesAsync(reason: "startup", stoppingToken);

            using var timer = new PeriodicTimer(RefreshInterval);
            // WaitForNextTickAsync throws OperationCanceledException when the token is cancelled,
            // which ends the loop. Ticks missed during a long refresh are merged into one.
            while (!stoppingToken.IsCancellationRequested && await timer.WaitForNextTickAsync(stoppingToken))
            {
                await RefreshPublicUrlWithRetriesAsync(reason: "Web Portal Public Url Background Service", stoppingToken);
            }
        }

        /// <summary>
        /// Returns an empty string when the action, the controller or PublicBaseUrl is blank.
        /// Example: action 'Upload', controller 'Home' and new { id = 5, t = (string)null } give
        /// the base URL without its trailing '/', followed by '/Home/Upload?id=5'; the null
        /// property is dropped.
        /// </summary>
        public string BuildPublicActionUrl(string action, string controller, object queryParams = null)
        {
            if (string.IsNullOrWhiteSpace(action) ||
                string.IsNullOrWhiteSpace(controller) ||
                string.IsNullOrWhiteSpace(PublicBaseUrl))
            {
                return string.Empty;
            }

            var path = $"/{controller}/{action}";

            if (queryParams != null)
            {
                // Each public instance property of the object becomes a query parameter. Names are
                // used as they stand; only values are escaped with EscapeDataString.
                var properties = queryParams.GetType().GetProperties();
                var parameters = new List<string>(properties.Length);

                foreach (var prop in properties)
                {
                    var value = prop.GetValue(queryParams);
                    if (value != null)
                    {
                        parameters.Add($"{prop.Name}={Uri.EscapeDataString(value.ToString()!)}");
                    }
                }

                if (parameters.Count > 0)
                {
                    path += "?" + string.Join("&", parameters);
                }
            }

            return PublicBaseUrl.TrimEnd('/') + path;
        }


        private async Task RefreshPublicUrlWithRetriesAsync(string reason, CancellationToken cancellationToken)
        {
            // attempt runs from 0 to RetryCount, which makes four attempts in total, with a delay
            // only between attempts.
            for (var attempt = 0; attempt <= RetryCount; attempt++)
            {
                // When the host stops, this throws OperationCanceledException, which also ends
                // ExecuteAsync.
                cancellationToken.ThrowIfCancellationRequested();
                
                // Both steps run on every attempt. The registry is read even when the tool failed,
                // but its value is used only when both steps succeed.
                var adminToolSucceeded = TryRunAdminToolGetWebPortalUrl(out string adminToolCommandDetails);
                var urlReadFromRegistry = TryReadPublicUrlFromRegistry(out string value);

                if (adminToolSucceeded && urlReadFromRegistry)
                {
                    PublicBaseUrl = value;
                    logger.LogInformation("Public Web Portal URL updated ({Reason}) to: {Url}", reason, PublicBaseUrl);
                    return;
                }

                logger.LogWarning(
                    "Failed to refresh Web Portal URL ({Reason}) attempt {Attempt}/{MaxAttempt}. Command: {CommandDetails}",
                    reason,
                    attempt + 1,
                    RetryCount + 1,
                    adminToolCommandDetails);

                if (attempt <RetryCount)
                {
                    await Task.Delay(RetryDelay, cancellationToken);
                }
            }
        }
        
            private bool TryReadPublicUrlFromRegistry(out string url)
            {
                url = string.Empty;
                logger.LogDebug("Read Web Portal Public URL from registry...");

                // Reads the WebPortalPublicUrl registry value, with an empty string as the
                // default.
                var raw = (string)RegistryHelper.RegRead("SOFTWARE\\RalleTo\\JWTS", "WebPortalPublicUrl", string.Empty);
                if (string.IsNullOrWhiteSpace(raw))
                {
                    logger.LogWarning("Web Portal Public Url is empty");
                    return false;
                }

                // Only absolute http or https URLs pass; a relative path or any other scheme is
                // rejected.
                if (!Uri.TryCreate(raw, UriKind.Absolute, out var uri) ||
                    (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                {
                    logger.LogError("invalid URL format '{Value}'", raw);
                    return false;
                }

                // Store only the portal public base URL.
                url = uri.GetLeftPart(UriPartial.Authority).TrimEnd('/');

                // Example: a raw value with scheme https, a host, port 8443 and path /portal/
                // keeps only the scheme, host and port. The path, query and fragment are dropped,
                // and a default port is omitted.
                logger.LogDebug("Read Web Portal URL: '{Url}'", url);
                return true;
            }

        /// <summary>
        /// Runs the admin tool from the user desktop files folder and succeeds only when it exits
        /// with code 0 within the timeout. details holds the failure reason or the tool's output
        /// for the retry log.
        /// </summary>
        private static bool TryRunAdminToolGetWebPortalUrl(out string details)
        {
            details = string.Empty;

            var exePath = Path.Combine(Product.UserDesktopFilesPath, "AdminTool.exe");
            if (!File.Exists(exePath))
            {
                details = $"AdminTool.exe not found at '{exePath}'";
                return false;
            }

            try
            {
                var startInfo = new ProcessStartInfo(exePath, "/refreshwebportalurl")
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                // Process.Start can return null when no new process is started. The null-forgiving
                // use below then throws, and the catch turns that into a failed attempt.
                using var process = Process.Start(startInfo);
                // Both outputs are read while the tool runs, so it never waits on a full pipe.
                var stdOutTask = process!.StandardOutput.ReadToEndAsync();
                var stdErrTask = process.StandardError.ReadToEndAsync();
                if (!process.WaitForExit(AdminToolTimeoutMilliseconds))
                {
                    process.Kill();
                    details = "timeout";
                    return false;
                }

                // These reads complete once both streams reach end of file, which follows the
                // process exiting.
                var stdOut = stdOutTask.Result;
                var stdErr = stdErrTask.Result;

                if (process.ExitCode != 0)
                {
                    details = $"exitCode={process.ExitCode}, stderr='{stdErr}', stdout='{stdOut}'";
                    return false;
                }

                details = $"exitCode=0, stdout='{stdOut}'";
                return true;
            }
            catch (Exception ex)
            {
                details = ex.Message;
                return false;
            }
        }
    }
}
