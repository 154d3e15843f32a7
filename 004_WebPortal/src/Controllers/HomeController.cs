using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Net;
using WebPortal;
using WebPortal.Common.Extensions;
using WebPortal.Common.Helpers;
using Product = Api.Product;
using AppControlIni = Api.AppControlIni;
using IconExtractor = Api.IconExtractor;
using Lang = Api.Lang;
using WebPortal.Common.Models;
using WebPortal.Common.Settings;
using WebPortal.Common.Settings.Enums;
using WebPortal.Filters;
using WebPortal.Helpers;
using WebPortal.Models;
using WebPortal.Services;
using WebPortal.ViewModels;

namespace WebPortal.Controllers
{
    public class HomeController : Controller
    {
        //
        // Attributes
        //

        private readonly IWebHostEnvironment env;
        private readonly ILogger<HomeController> logger;
        private readonly ILocalApiService localApiService;
        
        const string AuthToken = "AUTH_TOKEN_PLACEHOLDER";


        //
        // Constructors
        //

        public HomeController(IWebHostEnvironment env, ILogger<HomeController> logger, ILocalApiService localApiService, IOptions<CustomSettings> settings, ILicenseState licenseState)
        {
            this.env = env;
            this.logger = logger;
            this.settings = settings.Value;
            this.localApiService = localApiService;
            this.licenseState = licenseState;
        }


        //
        // Actions
        //

        [HttpPost("ExtractIcon")]
        [AllowAnonymous]
        [LocalhostOnly]
        public IActionResult ExtractIcon([FromForm] string exeFilePath)
        {
            if (string.IsNullOrWhiteSpace(exeFilePath)
                || !Path.IsPathFullyQualified(exeFilePath)
                || !string.Equals(Path.GetExtension(exeFilePath), ".exe", StringComparison.OrdinalIgnoreCase)
                || !System.IO.File.Exists(exeFilePath))
            {
                return BadRequest(new { message = "Invalid executable file path." });
            }

            IconExtractor.Extract(exeFilePath);
            return Ok();
        }

        [HttpGet]
        [Authorize]
        public async Task<IActionResult> Index(string? category = null)
        {
            try
            {
                logger.LogInformation("Serving Index page for user {Username} (GET)...", User.Identity?.Name ?? "Unknown");

                // Try to retrieve the authenticated user from the context and check if de ReturnValue contains a redirect
                var result = TryGetAuthenticatedUser(out var authenticatedUser);
                // A non-null result is a redirect to error or login, and the page stops here.
                if (result != null) return result;

                // If the UserDisplayName is not set, try to retrieve the user's display name from Active Directory
                if (string.IsNullOrWhiteSpace(authenticatedUser!.DisplayName))
                {
                    try
                    {
                        // The directory lookup is blocking, so it runs on a worker thread to keep
                        // the request thread free.
                        authenticatedUser.DisplayName = await Task.Run(() =>
                            DomainHelper.GetUserDisplayName(authenticatedUser.Domain, authenticatedUser.Username));
                    }
                    catch (Exception ex)
                    {
                        logger.LogWarning(ex, "Failed to retrieve display name for {Username}, using fallback", authenticatedUser.Username);
                        // On failure the login name is shown instead, and saved below so the
                        // lookup is not retried on every page load.
                        authenticatedUser.DisplayName = authenticatedUser.Username;
                    }
                    // Persisted so the next request skips the lookup once DisplayName is set.
                    UserContext.Save(HttpContext, authenticatedUser);
                }

                // Retrieve the assigned applications from Apps.xml
                var applications = Applications.GetAssignedApplications(User.Identity?.Name, settings.UseApplicationFullPath, logger);

                // If no applications are assigned, add an error message to ModelState and return an empty model
                if (applications == null || !applications.Any())
                {
                    ModelState.AddModelError("", Lang.Translate("V18", "NoApplicationIsCurrentlyAssignedToYou"));
                    return View(new IndexViewModel
                    {
                        Categories = new List<ApplicationCategory>(),
                        AllApplications = new List<ApplicationAssignment>()
                    });
                }

                // Group all applications by their categories (created from the ApplicationFolder parameter)
                var categories = applications
                    .Where(app => !string.IsNullOrEmpty(app.ApplicationFolder))
                    .GroupBy(app => app.ApplicationFolder)
                    .Select(group => new ApplicationCategory
                    {
                        Name = group.Key,
                        Applications = group.ToList()
                    })
                    .OrderBy(cat => cat.Name)
                    .ToList();

                // If a category is selected, filter the applications for that category
                if (!string.IsNullOrEmpty(category))
                    applications = applications.Where(app => app.ApplicationFolder == category).ToList();

                // Save applications (filtered if a category is selected) on the server's session
                var jsonApplications = JsonConvert.SerializeObject(applications);
                // Launch reads this list back. After a category is selected, only that category's
                // applications can be launched until the page is loaded again.
                HttpContext.Session.SetString("Applications", jsonApplications);


                // Check if the RemoteApp plugin is installed using the cookie "remoteappplugin"
                // This is set by the RemoteApp plugin when it is installed
                bool isRemoteAppPluginInstalled = "installed".Equals(HttpContext.Request.Cookies["remoteappplugin"], StringComparison.OrdinalIgnoreCase);
                logger.LogDebug("Is RemoteApp plugin installed: {isRemoteAppPluginInstalled}", isRemoteAppPluginInstalled);

                // Check if the RemoteApp plugin is not installed and determine if the button to download it should be displayed
                bool showRemoteAppPluginDownload = RemoteAppHelper.ShowRemoteAppPluginDownload();
                logger.LogDebug("Show RemoteApp plugin download option: {showRemoteAppPluginDownload}", showRemoteAppPluginDownload);

                // Check if the assigned applications include any without a SectionName (i.e. launcher)
                var hasLauncherApplications = applications.Any(app => string.IsNullOrEmpty(app.SectionName));
                logger.LogDebug($"Has launcher applications: {hasLauncherApplications}");

                // Get the assigned applications with a SectionName
                var launchableApplications = applications.Where(app => !string.IsNullOrWhiteSpace(app.SectionName)).ToList();
                logger.LogDebug($"Launchable applications count: {launchableApplications.Count}");

                // Determines if the Desktop or any application with section name should be automatically started
                LaunchRequest? autoLaunchRequest = null;
                var doesLaunchAllApplications = false;

                var webPortalSettings = new ReadOnlyWebPortalSettings();
                var isAutoLaunchEnabled = webPortalSettings.AllowAutoLaunchApplications.BooleanValue;
                var isFarmController = FarmHelper.IsFarmController();
                logger.LogDebug($"Allow auto-launch applications setting: {isAutoLaunchEnabled}");
                logger.LogDebug($"Is farm controller: {isFarmController}");

                // Auto-launch never happens on a farm controller.
                if (isAutoLaunchEnabled && !isFarmController)
                {
                    var hasSingleApplication = applications.Count == 1;
                    var isDesktopApplication = hasSingleApplication && Applications.DesktopAppName.Equals(applications[0].ApplicationName);

                    // A single Desktop entry with no section is promoted to launchable, so the
                    // user goes straight into the desktop.
                    if (hasLauncherApplications && hasSingleApplication && isDesktopApplication)
                    {
                        launchableApplications.AddRange(applications);
                        hasLauncherApplications = false;
                    }

                    // Any launcher entry without a section blocks auto-launch. Otherwise the first
                    // launchable application is requested.
                    if (!hasLauncherApplications && (launchableApplications.Count >= 1))
                    {
                        logger.LogInformation($"Auto-launch triggered for {launchableApplications.Count} apps");
                        var application = launchableApplications[0];
                        autoLaunchRequest = new LaunchRequest
                        {
                            SectionName = application.SectionName,
                            ApplicationName = application.ApplicationName
                        };

                        // With more than one launchable application, the client is told to launch
                        // them all.
                        doesLaunchAllApplications = launchableApplications.Count > 1;
                    }
                }

                // Check the availability of any application server.
                // Note that if the web portal is not a farm controller, all the applications are marked as reachable to the user, assuming the app servers could be local. 
                // This is done at this stage to prevent user from accessing the applications, whereas the web portal may not be a farm controller (using local server only),
                // but the app servers may be available on the network. In that case, any server of the farm would be available for any user application.
                var isConnectionServerAvailable = IsAnyServerAvailable(authenticatedUser.DomainLogin);
                // The page still renders when no server is available. The applications are shown
                // disabled and auto-launch is suppressed below.
                if (!isConnectionServerAvailable)
                {
                    logger.LogWarning("No application server of the farm is available for user {username}: the applications are displayed disabled", authenticatedUser.DomainLogin);
                    ModelState.AddModelError("", Lang.Translate("V19", "NoServerAvailableForYourApplications"));
                }


                // Create a new index VM
                var model = new IndexViewModel
                {
                    Categories = categories,
                    AllApplications = applications,
                    SelectedCategory = category,
                    ShowRemoteAppPluginDownload = showRemoteAppPluginDownload && !isRemoteAppPluginInstalled,
                    UserDisplayName = authenticatedUser.DisplayName,
                    AutoLaunchRequest = isConnectionServerAvailable ? autoLaunchRequest : null,
                    DoesLaunchAllApplications = doesLaunchAllApplications,
                    NoServerAvailable = !isConnectionServerAvailable,
                    AllowOnlyExternalAuthentication = settings.AllowOnlyExternalAuthentication
                };

                // The check needs the model's Layout, so it runs after the model is built.
                if (!("Creative".Equals(model.Layout.WebPortalSettings.Theme)))
                {
                    return RedirectToAction("Error", "Home", new { errorCode = (int)ErrorCode.ANOTHER_THEME_IS_CURRENTLY_USED_BY_THE_WEB_PORTAL });
                }

                return View("Index", model);
            }
            catch (JsonException ex)
            {
                logger.LogError(ex, "Failed to serialize applications for user {Username}", User.Identity?.Name);
                return RedirectToAction("Error", "Home", new { errorCode = (int)ErrorCode.FAILED_TO_RETRIEVE_DATA_FOR_THE_SELECTED_APPLICATION });
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Unexpected error while serving home page for user {Username}", User.Identity?.Name);
                return RedirectToAction("Error", "Home", new { errorCode = (int)HttpStatusCode.InternalServerError });
            }
        }

        [HttpPost("Launch")]
        [Authorize]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Launch([FromBody] LaunchRequest request)
        {
            try
            {
                logger.LogDebug("Serving Launch page (POST)...");

                // Get the request body, if it is null, return a bad request response
                if (request == null)
                {
                    logger.LogWarning("Launch request is null");
                    return BadRequest("Request has an empty body");
                }

                // Check if the license is invalid, if it is, return a forbidden response
                if (!env.IsDevelopment() && !this.licenseState.IsValid)
                {
                    logger.LogWarning("License is invalid. Redirecting to Login page.");
                    return StatusCode(403, Lang.Translate("V19", "WebPortalAccessDenied"));
                }

                // Retrieve the authenticated user from the context
                if (!UserContext.TryGetAuthenticatedUser(HttpContext, isSignedIn: true, out var authenticatedUser))
                {
                    logger.LogError("Failed to retrieve authenticated user from context");
                    return BadRequest(Lang.Translate("V19", "AuthenticatedUserNotFound"));
                }

                // Check if the user is authenticated, if not, return a forbidden response
                else if (!authenticatedUser!.IsAuthenticated)
                {
                    logger.LogDebug("User {Username} is not authenticated. Redirecting to Login page.", User.Identity!.Name);
                    return StatusCode(403, Lang.Translate("V19", "WebPortalAccessDenied"));
                }


                // Send session info to the presence service before proxying the actual request
                var connPublicIP = HttpContext.GetOriginIPAddress();
                // Only public origin addresses are reported to the presence service. Private or
                // unknown addresses are skipped.
                if (connPublicIP != null && !connPublicIP.IsPrivate())
                {
                    // Create the session info object
                    var sesInfo = new List<SessionInfo>{
                        new SessionInfo()
                        {
                            Time= DateTime.UtcNow,
                            IP = connPublicIP.ToString(),
                            Name = User.Identity!.Name!,
                        }
                    };
                    var json = JsonConvert.SerializeObject(sesInfo);

                    // Send the session info to the presence service
                    Pipe.SendConnectionInfo(json);
                    logger.LogDebug($"Session info sent:{json}");
                }

                // Retrieve the assigned applications from the session, or fetch them if not available
                List<ApplicationAssignment>? applications;
                string? applicationsJson = HttpContext.Session.GetString("Applications");
                // The session copy from Index is preferred. The fresh lookup is only used when the
                // session has no list.
                if (!string.IsNullOrEmpty(applicationsJson))
                {
                    applications = JsonConvert.DeserializeObject<List<ApplicationAssignment>>(applicationsJson);
                }
                else
                {
                    applications = Applications.GetAssignedApplications(authenticatedUser!.DomainLogin, settings.UseApplicationFullPath, logger);
                }

                // Determines all applications should be launched based on the access mode and the request
                bool isLaunchAllApplications = "HTML5".Equals(request.AccessMode)
                    && (request.DoesLaunchAllApplications || (string.IsNullOrWhiteSpace(request.SectionName) && string.IsNullOrWhiteSpace(request.ApplicationName)));
                logger.LogDebug("Launch all applications: {launchAllApplications}", isLaunchAllApplications);

                // If not launching all applications, select the specific application based on the request
                var selectedApplication = isLaunchAllApplications ? null : SelectApplication(applications!, request.SectionName, request.ApplicationName);
                logger.LogDebug(selectedApplication != null ? "Selected application: {ApplicationName} in section {SectionName}" : "No specific application selected",
                    selectedApplication?.ApplicationName, selectedApplication?.SectionName);

                // Retrieve reverse-proxied server connection info and availability
                var (serverUrl, hostname, port, isUsingReverseProxiedHostname, isServerUnavailable, isLocalServer) = GetServerInfo(authenticatedUser.DomainLogin, selectedApplication);

                // If the backend of the server is not available, return an error
                if (isServerUnavailable)
                {
                    return StatusCode(503, new 
                    {
                        message = selectedApplication == null ? Lang.Translate("V19", "NoServerAvailableForYourApplications") : Lang.Translate("V19", "NoServerAvailableForThisApplication").Replace("%Application%", selectedApplication.ApplicationName),
                        disabled = true
                    });
                }

                
                IActionResult result = request.AccessMode switch
                {
                    "HTML5" => LaunchHtml5(serverUrl, hostname, port, isUsingReverseProxiedHostname, authenticatedUser!, selectedApplication!, isLaunchAllApplications),
                    "RemoteApp" => await LaunchRemoteApp(serverUrl, hostname, port, isLocalServer, authenticatedUser!, selectedApplication!),
                    _ => BadRequest("Invalid access mode")
                };
                return result;
            }
            catch (JsonException ex)
            {
                logger.LogError(ex, "Failed to deserialize applications from session for user {Username}", User.Identity?.Name);
                return StatusCode(500, "Failed to retrieve application data");
            }
            catch (InvalidOperationException ex)
            {
                logger.LogError(ex, "Application selection failed for user {Username}", User.Identity?.Name);
                return BadRequest("Selected application not found or multiple matches");
            }
            catch (ArgumentException ex)
            {
                logger.LogError(ex, "Invalid launch parameters provided");
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Unexpected error during application launch for user {Username}", User.Identity?.Name);
                return StatusCode(500, "Failed to launch application");
            }
        }

        [HttpGet("Loading")]
        [AllowAnonymous]
        public IActionResult Loading()
        {
            var model = new LoadingViewModel();
            if (!("Creative".Equals(model.Layout.WebPortalSettings.Theme)))
            {
                return RedirectToAction("Error", "Home", new { errorCode = (int)ErrorCode.ANOTHER_THEME_IS_CURRENTLY_USED_BY_THE_WEB_PORTAL });
            }
            return View("Loading", new LoadingViewModel());
        }

        [HttpPost("Select")]
        [AllowAnonymous]
        public IActionResult Select([FromBody] SelectRequest request, [FromHeader(Name = "X-Client-Type")] string clientType)
        {
            logger.LogDebug("Serving Select page (POST)...");

            // Prevent accesing the method from the brower
            // It is by design since the endpoint is dedicated to the connection client
            if (clientType != "ConnectionClient")
            {
                logger.LogWarning("Select endpoint is dedicated for Connection Client.");
                return StatusCode(403, "This endpoint may be called only from the Connection Client");
            }

            // Retrieve the saved credentials from the request
            if (request == null)
            {
                logger.LogWarning("Select request body is missing or invalid");
                return BadRequest("Request body is missing");
            }

            // Validate the presence of the username parameters
            var domain = request.Domain;
            var login = request.Login;

            // A lone "@" is rejected the same way as an empty login.
            if (string.IsNullOrEmpty(login) || "@".Equals(login))
            {
                logger.LogWarning("Username is null or empty");
                return BadRequest("Username is missing");
            }

            // Authentication validation bypass if the environment is in development mode
            var validated = false;
            var fullUsername = login;

            // The bypass needs development mode and all three development values to match exactly.
            var shouldBypassValidation = env.IsDevelopment()
                && this.settings.DevUsername.Equals(login)
                && this.settings.DevDomain.Equals(domain)
                && this.settings.DevPassword.Equals(request.Password);

            // Validate the credentials only if the environment is not in development mode
            if (!shouldBypassValidation)
            {
                try
                {
                    var webPortalSettings = new ReadOnlyWebPortalSettings();
                    // The setting controls whether AuthenticatedUser skips checking the
                    // credentials.
                    var byPassCredentialVerification = "true".Equals(webPortalSettings.IsWebCredentials.Value);

                    // Create authenticated user
                    var authenticatedUser = new AuthenticatedUser(byPassCredentialVerification, domain, login, request.Password);
                    fullUsername = authenticatedUser.DomainLogin;

                    // Validate credentials and check lockout status
                    logger.LogInformation("Attempting authentication for user {DomainLogin}", authenticatedUser.DomainLogin);

                    validated = CredentialHelper.ValidateCredentials(authenticatedUser, out _);

                    var lockoutController = new LockoutController(login, authenticatedUser.DomainLogin);
                    // Lockout is evaluated with the validation result. A locked account is refused
                    // even when the credentials are correct.
                    bool isLockedOut = lockoutController.IsAccountLocked(validated);

                    if (isLockedOut)
                    {
                        logger.LogWarning("Account locked for user: {DomainLogin}", authenticatedUser.DomainLogin);
                        return StatusCode(403, "Account is locked following too many failed login attempts");
                    }
                    else if (!validated)
                    {
                        logger.LogWarning("Invalid credentials for user: {DomainLogin}", authenticatedUser.DomainLogin);
                        // Failed attempts are audited under the domain login, not the raw login.
                        FailureAudit.Write(authenticatedUser.DomainLogin);
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "An error occurred during authentication for user {Domain}\\{Username}", domain, login);
                    return StatusCode(500, "An error occurred during authentication");
                }
            }
            else
            {
                logger.LogInformation("Development mode: automatically validated credentials for user {Domain}\\{Username}", domain, login);
                validated = true;
            }


            // Return 403 if the client is not authenticated
            if (!validated)
            {
                logger.LogWarning("Select endpoint requires authentication.");
                return StatusCode(403, "This endpoint requires authentication");
            }

            try
            {
                // No application restriction is applied. The client receives the first server
                // available to the user.
                var (serverUrl, hostname, port, _, _, _) = GetServerInfo(fullUsername);
                // Pipe-separated: "serverUrl|hostname|port". The client splits on the pipe
                // character.
                return Content($"{serverUrl}|{hostname}|{port}", "text/plain");
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "An error occurred while retrieving server information for user {Domain}\\{Username}", domain, login);
                return StatusCode(500, "An error occurred while retrieving server information");
            }
        }

        [HttpGet("RemoteAppClient")]
        [AllowAnonymous]
        public IActionResult RemoteAppClient()
        {
            logger.LogDebug("Serving RemoteAppClient page (GET)...");

            // Write the cookie remoteappplugin to the browser
            var cookieOptions = new CookieOptions
            {
                Expires = DateTime.Now.AddDays(400)
            };
            // Index reads this cookie to hide the plugin download button.
            Response.Cookies.Append("remoteappplugin", "installed", cookieOptions);

            // Return the setup file with the correct headers
            var file = Path.Combine(Product.WebRootPath, "RemoteAppClient", "Setup-RemoteAppClient.exe");
            // The whole installer is loaded into memory before it is sent.
            var fileBytes = System.IO.File.ReadAllBytes(file);

            return File(fileBytes, "application/octet-stream", "Setup-RemoteAppClient.exe");
        }

        /// <summary>
        /// Handles the POST method to write the RemoteApp configuration to the ".tmp" file
        /// </summary>
        /// <returns>An HTTP status code indicating the result of the request</returns>
        [HttpPost("RemoteApp")]
        [AllowAnonymous]
        public IActionResult RemoteAppPost([FromBody] RemoteAppPayload payload)
        {
            try
            {
                logger.LogDebug("Serving RemoteAppPost page (POST)...");

                // This endpoint is called by other portals from LaunchRemoteApp. It relies on the
                // shared token header, not on a signed-in user.
                if (!IsRequestAuthenticated(Request))
                {
                    logger.LogWarning("An unauthorized access to the RemoteApp endpoint has been detected");
                    return Unauthorized();
                }

                // Get the RemoteApp configuration from the request
                var config = payload.Configuration;
                var requestId = payload.Id;

                // Get or create the folder to store the remote app file
                string remoteAppDirectoryPath = Path.Combine(Product.WebRootPath, @"cgi-bin\remoteapp");
                logger.LogDebug("Remote App Directory Path: {remoteAppDirectoryPath}", remoteAppDirectoryPath);
                if (!Directory.Exists(remoteAppDirectoryPath))
                {
                    Directory.CreateDirectory(remoteAppDirectoryPath);
                }

                // Create the ".tmp" file containing the configuration
                string remoteAppFilePath = Path.Combine(remoteAppDirectoryPath, $"{requestId}.tmp");
                logger.LogDebug("Remote App File Path: {remoteAppFilePath}", remoteAppFilePath);
                // The id is checked before anything is written. An existing file with the same id
                // is overwritten.
                if (!IsPathInsideDirectory(remoteAppDirectoryPath, remoteAppFilePath))
                {
                    logger.LogWarning("Invalid RemoteApp configuration identifier");
                    return BadRequest("Invalid identifier");
                }
                System.IO.File.WriteAllText(remoteAppFilePath, config);

                return Ok("OK");
            }
            catch (UnauthorizedAccessException e)
            {
                logger.LogError(e, "Web server does not have the required privilege to write the RemoteApp configuration file in directory: cgi-bin\\remoteapp");
                return StatusCode(500, "An error occurred while initializing RemoteApp connection");
            }
            catch (Exception e)
            {
                logger.LogError(e, "An error occurred while initializing RemoteApp connection");
                return StatusCode(500, "An error occurred while initializing RemoteApp connection");
            }
        }

        /// <summary>
        /// Handles the GET request to retrieve the stored RemoteApp configuration.
        /// Optionally verifies if an update is required for the connection plugin.
        /// </summary>
        /// <returns>An HTTP status code indicating the result of the request</returns>
        [HttpGet("RemoteApp")]
        [AllowAnonymous]
        public IActionResult RemoteAppGet([FromQuery(Name = "v")] string version, string id, string? noupdate)
        {
            // This early relative path is only what the IOException log shows if a failure happens
            // before the full path is built.
            string remoteAppFilePath = @"cgi-bin\remoteapp\" + id + ".tmp";
            try
            {
                logger.LogDebug("Serving RemoteAppGet page (GET)...");
                logger.LogDebug("Version: {version}", version);
                logger.LogDebug("ID: {id}", id);
                logger.LogDebug("No Update: {noupdate}", noupdate);

                string remoteAppClientPath = Path.Combine(Product.WebRootPath, @"RemoteAppClient\Setup-RemoteAppClient.exe");
                logger.LogDebug("Remote App Client Path: {remoteAppClientPath}", remoteAppClientPath);

                string remoteAppDirectoryPath = Path.Combine(Product.WebRootPath, @"cgi-bin\remoteapp");
                remoteAppFilePath = Path.Combine(Product.WebRootPath, @"cgi-bin\remoteapp\" + id + ".tmp");
                logger.LogDebug("Remote App File Path: {remoteAppFilePath}", remoteAppFilePath);

                // Check if the RemoteApp connection plugin must be updated
                var updateStatus = RemoteAppHelper.GetUpdateStatus(remoteAppClientPath, version, noupdate, out int noatt);
                // When an update is required, the answer is returned before the configuration file
                // is read.
                if (updateStatus == UpdateStatus.UPDATE_REQUIRED) 
                {
                    logger.LogDebug("Response: UPDATE_REQUIRED");
                    return Ok(RemoteAppHelper.FormatResponse(noatt, "UPDATE_REQUIRED"));
                }

                // Return the content of the ".tmp" file (the remote app configuration)
                if (IsPathInsideDirectory(remoteAppDirectoryPath, remoteAppFilePath) && System.IO.File.Exists(remoteAppFilePath))
                {
                    string remoteAppFileContent = System.IO.File.ReadAllText(remoteAppFilePath);

                    if (updateStatus == UpdateStatus.MINIMUM_VERSION_REQUIRED)
                    {
                        var updateMessage = RemoteAppHelper.GetMiniumVersionMessage();
                        var updateUrl = RemoteAppHelper.GetMiniumVersionMessageUrl();
                        // The minimum-version notice is appended as extra client arguments after
                        // the stored configuration.
                        remoteAppFileContent = remoteAppFileContent + " -custommessage " + updateMessage +
                            " -customurl " + updateUrl;
                    }

                    logger.LogDebug("Response: RemoteApp configuration returned");
                    return Ok(RemoteAppHelper.FormatResponse(noatt, remoteAppFileContent));
                }
                else
                {
                    logger.LogDebug("Response: KO");
                    // "KO" covers both a missing file and an id that resolves outside the folder.
                    return Ok(RemoteAppHelper.FormatResponse(noatt, "KO"));
                }

            }
            catch (IOException ex)
            {
                logger.LogError(ex, "Failed to read RemoteApp configuration file: {RemoteAppFilePath}", remoteAppFilePath);
                return StatusCode(500, "Failed to retrieve RemoteApp configuration");
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Unexpected error in RemoteApp GET endpoint");
                return StatusCode(500, $"An error occurred while processing RemoteApp request");
            }
        }

        [HttpPost]
        [AllowAnonymous]
        public IActionResult SetContrastMode([FromBody] ContrastModeModel model)
        {
            // Not HttpOnly, so page scripts can read the contrast setting.
            var option = new CookieOptions
            {
                HttpOnly = false,
                Expires = DateTime.UtcNow.AddDays(30)  // Cookie valid pendant 30 jours
            };
            Response.Cookies.Append("contrastMode", model.IsActive ? "on" : "off", option);
            return Ok();
        }

        [HttpGet("Error")]
        [HttpGet("Error/{errorCode?}")]
        [AllowAnonymous]
        [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
        public async Task<IActionResult> Error(int errorCode = (int)HttpStatusCode.InternalServerError)
        {
            logger.LogDebug("Serving Error page (GET)...");

            // Force logout and clear session for specific error codes
            if (errorCode == (int)ErrorCode.YOU_DO_NOT_HAVE_ACCES_TO_THE_WEB_PORTAL
                || errorCode == (int)ErrorCode.THE_AUTHENTICATED_USER_COULD_NOT_BE_RETRIEVED_PLEASE_AUTHENTICATE_YOUSELF_AGAIN)
            {
                if (User.Identity != null && User.Identity.IsAuthenticated)
                {
                    logger.LogInformation("User {Username} is logging out.", User.Identity?.Name);

                    // The session is cleared before signing out, so the cached applications and
                    // user data go with it.
                    HttpContext.Session.Clear();
                    await HttpContext.SignOutAsync("Cookies");
                }
            }

            // Display the error page
            var model = new ErrorViewModel
            {
                Layout = new Layout(),
                RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier,
                ErrorCode = errorCode
            };

            return View(model);
        }

        //
        // Private methods
        //


        /// <summary>
        /// Retrieves the authenticated user from the context and checks if they are authenticated and have validated their Windows credentials.
        /// </summary>
        /// <param name="authenticatedUser">Retrieved user if successfully retrieves, null otherwize.</param>
        /// <returns>IActionResult indicating the result of the request.</returns>
        private IActionResult? TryGetAuthenticatedUser(out AuthenticatedUser? authenticatedUser)
        {
            // Set first so the out parameter is defined on every return path.
            authenticatedUser = null;

            // Retreive the stored user
            if (!UserContext.TryGetAuthenticatedUser(HttpContext, isSignedIn: true, out authenticatedUser))
            {
                logger.LogError("Failed to retieve authenticated user from context");
                return RedirectToAction("Error", "Home", new { errorCode = (int)ErrorCode.THE_AUTHENTICATED_USER_COULD_NOT_BE_RETRIEVED_PLEASE_AUTHENTICATE_YOUSELF_AGAIN });
            }

            // At this point, the user is no longer authenticated and must log in.
            else if (!authenticatedUser!.IsAuthenticated)
            {
                logger.LogDebug("User {Username} is not authenticated. Redirecting to Login page.", User.Identity!.Name);
                return RedirectToAction("Login", "Account");
            }

            // If the user has not validated their Windows credentials, redirect to the Login page
            else if (!authenticatedUser.IsWindowsCredentialsValidated)
            {
                logger.LogWarning("User {Username} has not validated its Windows credentials. Redirecting to Login page.", User.Identity!.Name);
                return RedirectToAction("Login", "Account");
            }

            // Check here if administrators are not allowed to connect from the web portal
            if(authenticatedUser.IsAdmin)
            {
                var appControlIni = new AppControlIni();
                // Administrators are turned away only when the "noweb4admin" value is exactly
                // "yes".
                if ("yes".Equals(appControlIni.Data["Security"]?["noweb4admin"]))
                {
                    logger.LogInformation("Admin cannot connect from the web portal");
                    return RedirectToAction("Error", "Home", new { errorCode = (int)ErrorCode.THE_AUTHENTICATED_USER_COULD_NOT_BE_RETRIEVED_PLEASE_AUTHENTICATE_YOUSELF_AGAIN });
                }
            }
            

            return null;
        }

        /// <summary>
        /// Returns the connection settings to the Connection Client for a HTML5 homepage
        /// </summary>
        /// <param name="targetServerUrl">Hostname of the target server to connect</param>
        /// <param name="targetServerPort">Port of the target server to connect</param>
        /// <param name="isReverseProxied">Determines if the connection being requested is a RP connection</param>
        /// <param name="authenticatedUser">User making the request</param>
        /// <returns>Connection settings</returns>
        private IActionResult LaunchHtml5(string targetServerUrl, string targetServerHostname, int targetServerPort, bool isReverseProxied, 
            AuthenticatedUser authenticatedUser, ApplicationAssignment selectedApp, bool launchAllApplications = false)
        {
            // Retrieve the domain, username and password from the user
            var domain = authenticatedUser.Domain;
            var username = authenticatedUser.Username;
            var password = authenticatedUser.Password;

            // Generate the connection string for the application
            var html5ConnectionString = new Html5ConnectionString
            {
                Domain = domain,
                Username = username,
                Password = password,
                Code = authenticatedUser.TwoFaCode,
                Server = targetServerHostname,
                Port = targetServerPort,
                Webport = targetServerPort,
                ApplicationName = launchAllApplications ? string.Empty : selectedApp?.ApplicationName ?? string.Empty,
                ApplicationPath = launchAllApplications ? string.Empty : selectedApp?.ApplicationPath ?? string.Empty,
                ApplicationStartup = launchAllApplications ? string.Empty : selectedApp?.ApplicationStartup ?? string.Empty,
                ApplicationCmdLine = launchAllApplications ? string.Empty : selectedApp?.ApplicationCmdline ?? string.Empty,
            };

            // Without a reverse proxy, the HTML5 page and the RSA key request both go to this
            // portal's own origin.
            if (!isReverseProxied)
                targetServerUrl = $"{Request.Scheme}://{Request.Host}";

            // Encryption overwrites the plain domain, username and password set above. Get
            // receives the same flag so it can format the string to match.
            if (settings.EnablePasswordEncryption)
            {
                logger.LogDebug("Password encryption is enabled");

                // Get the RSA parameters from the target server
                var rsaParameters = GetRsaParameters(targetServerUrl);

                logger.LogDebug("Encrypting connection string parameters using RSA. Modulus: {Modulus}, Exponent: {Exponent}", rsaParameters.Modulus, rsaParameters.Exponent);

                // Invoke the web service to encrypt the credentials
                html5ConnectionString.Domain = RsaCryptographyHelper.Encrypt(rsaParameters, authenticatedUser.Domain);
                html5ConnectionString.Username = RsaCryptographyHelper.Encrypt(rsaParameters, authenticatedUser.Username);
                html5ConnectionString.Password = RsaCryptographyHelper.Encrypt(rsaParameters, authenticatedUser.Password);
            }

            // Appended after the RSA lookup, which needs the bare server URL.
            targetServerUrl += "/software/html5.html";

            logger.LogDebug("Target server URL: {targetServerUrl}", targetServerUrl);


            // The connection string goes back in the JSON body, so the browser handles it
            // directly.
            var launchData = new LaunchData
            {
                ConnectionString = html5ConnectionString.Get(settings.EnablePasswordEncryption),
                TargetServerUrl = targetServerUrl,
            };

            return Content(JsonConvert.SerializeObject(launchData), "application/json");
        }



        /// <summary>
        /// Sends the RemoteApp configuration to the target server and returns the remote app URL.
        /// </summary>
        /// <param name="targetServerUrl">Hostname of the target server to connect</param>
        /// <param name="targetServerPort">Port of the target server to connect</param>
        /// <param name="isLocalServer">Determines if the connection being requested is a local connection</param>
        /// <param name="authenticatedUser">User making the request</param>
        /// <returns>RemoteApp configuration data</returns>
        private async Task<IActionResult> LaunchRemoteApp(string targetServerUrl, string targetServerHostname, int targetServerPort, bool isLocalServer,
            AuthenticatedUser authenticatedUser, ApplicationAssignment selectedApp)
        {

            try
            {
                logger.LogDebug("Target server URL: {targetServerUrl}", targetServerUrl);
                var targetRemoteAppUrl = RemoteAppUrlHelper.GetRemoteAppUrl(targetServerUrl);
                logger.LogDebug("Target RemoteApp URL: {targetRemoteAppUrl}", targetRemoteAppUrl);

                // Determine if the selected server is the web portal's server
                if (isLocalServer)
                {
                    // If so, the web portal's port must be used instead
                    targetServerHostname = Request.Host.Host;
                    // For the local server the client reaches the RDP backend through the portal's
                    // own host. The port is derived from the request port and whether the scheme
                    // is https.
                    targetServerPort = RemoteAppHelper.GetLocalServerWebPort(Request.Host.Port, "https".Equals(Request.Scheme, StringComparison.OrdinalIgnoreCase));
                    logger.LogDebug("RemoteApp client will connect to the local server through {targetServerHostname}:{targetServerPort}", targetServerHostname, targetServerPort);
                }

                // Get RemoteApp connection parameters
                var rapArgsString = RemoteAppHelper.GetParameters(targetServerHostname, targetServerPort, authenticatedUser, selectedApp.ApplicationPath);

                // Generate a random identifier
                var requestId = Guid.NewGuid().ToString().Replace("-", "");

                var payload = new RemoteAppPayload { Configuration = rapArgsString, Id = requestId };

                string jsonPayload;
                // Post the configuration to the target server
                using (HttpClient httpClient = new())
                {
                    // This header must match the constant checked by IsRequestAuthenticated on the
                    // receiving portal.
                    httpClient.DefaultRequestHeaders.Add("X-Auth-Token", AuthToken);
                    jsonPayload = JsonConvert.SerializeObject(payload);
                    var postDataContent = new StringContent(jsonPayload, System.Text.Encoding.UTF8, "application/json");
                    // The target's /RemoteApp POST stores the configuration as "<id>.tmp". The
                    // client later fetches it with the same id through the GET endpoint.
                    var postResponse = await httpClient.PostAsync(targetServerUrl + "/RemoteApp", postDataContent);
                    if (!postResponse.IsSuccessStatusCode)
                    {
                        logger.LogWarning("remoteapp post failed: {statuscode} {reasonphrase}", postResponse.StatusCode, postResponse.ReasonPhrase);
                        // The target's status code is passed through unchanged to the browser.
                        return StatusCode((int)postResponse.StatusCode, "remoteapp post request failed");
                    }
                }

                // Return the RemoteApp configuration data
                var remoteAppLaunchData = new RemoteAppLaunchData
                {
                    RemoteAppUrl = targetRemoteAppUrl,
                    Id = requestId
                };

                // The browser receives only the URL and id. The connection arguments stay on the
                // target server.
                return Content(JsonConvert.SerializeObject(remoteAppLaunchData), "application/json");
            }
            catch (HttpRequestException ex)
            {
                logger.LogError(ex, "HTTP request failed while launching RemoteApp");
                return StatusCode(500, "Failed to communicate with target server");
            }
            catch (TaskCanceledException ex)
            {
                logger.LogError(ex, "Timeout while launching RemoteApp");
                return StatusCode(504, "Target server timeout");
            }
        }

        /// <summary>
        /// Determines whether any application server of the farm is available to the user.
        /// Always true under development environment or when the web portal is not a farm controller.
        /// </summary>
        /// <param name="username">Name of the user accessing the server</param>
        /// <returns>True if a server is available or if the servers could not be retrieved, false otherwise</returns>
        private bool IsAnyServerAvailable(string username)
        {
            // Do not call this method under development environment or the beast core server won't be available
            if (env.IsDevelopment() || !FarmHelper.IsFarmController())
                return true;

            // Retrieve the server URIs using the local API service
            localApiService.TryGetAvailableServerUris(username, out var serverUris, out var errorMessage);
            // A null list means the service could not answer. This is treated as available so the
            // page is not disabled, whereas an empty list means no server.
            if (serverUris == null)
            {
                logger.LogError("Failed to retrieve the servers available to user {username}. Error: {errorMessage}", username, errorMessage);
                return true; // Assume the server is available if the service cannot be reached
            }
            return serverUris.Count > 0;
        }


        /// <summary>
        /// Get the zerotouch.ini info related to the RP connections
        /// If the hostname is a RP hostname, get the server info by resolving the hostname provided in zerotouch.ini
        /// If no suitable server-user info is found, fetch local server info
        /// </summary>
        /// <param name="username">Name of the user accessing the server</param>
        /// <returns>Server URL, hostname, port, reverse-proxied hostname flag, backend unavailability flag and local server flag</returns>
        private (string, string, int, bool,bool, bool) GetServerInfo(string username, ApplicationAssignment? selectedApp = null)
        {
            // The defaults point back at this portal, with the request scheme and host and the
            // product RDP port. They are what the caller gets when no server is found; a step
            // below that throws is logged and the exception reaches the caller.
            string serverUrl = $"{Request.Scheme}://{Request.Host}",
                hostname = Request.Host.ToString();
            int port = Product.RdpPort;

            // The hostname used in the zero touch ini may have to be translated to the local hostname (if it is a reverse-proxied hostname)
            bool isUsingReverseProxiedHostname = false;

            // Indicates whether the local server is used and whether the backend is unavailable
            var isLocalServer = true;
            var isBackendUnavailable = false;

            try
            {
                // Check if the application is in development mode and retrieve the server URL from the development settings instead of pulling them from the zerotouch configuration file
                if (env.IsDevelopment())
                {
                    isLocalServer = false;

                    serverUrl = settings.DevTargetServerUrl;
                    hostname = settings.DevTargetServerHostname;
                    // Development uses a fixed port of 3389 rather than Product.RdpPort.
                    port = 3389;
                }
                else
                {
                    // Get the target server, target server credentials.
                    // If the request is an internal redirection, provide the actual server's credentials, otherwize provide the ones available to the user.
                    logger.LogDebug(
                        "Fetching server information for user {username} restricted on servers [{servers}]"
                        , username, string.Join(", ", selectedApp?.AssignedServers ?? Enumerable.Empty<string>()));

                    // Retrieve the server URIs using the local API service
                    var isRetrieveSucceeded = localApiService.TryGetServerUris(username, out var serverUris, out var errorMessage, selectedApp?.AssignedServers);
                    // A failed lookup, a null list and an empty list all land here. Only the
                    // branch below decides between "unavailable" and "local fallback".
                    if (!isRetrieveSucceeded || serverUris == null || serverUris.Count == 0)
                    {
                        // An empty but non-null list on a farm controller means the farm has no
                        // server for this user. Launch answers that with 503. A lookup error, or a
                        // portal that is not a farm controller, falls back to the local server
                        // instead.
                        if (serverUris != null && FarmHelper.IsFarmController())
                        {
                            logger.LogWarning("No server of the farm is available for user {username}", username);
                            isBackendUnavailable = true;
                        }
                        else
                        {
                            logger.LogWarning("No server available for user {username}. Error: {errorMessage}", username, errorMessage);
                            logger.LogDebug("User {username} must connect to the local server", username);
                        }
                    }
                    else
                    {
                        // This is cleared before the port is parsed. If int.Parse throws, the
                        // exception reaches the caller, not these half-updated values.
                        isLocalServer = false;
                        logger.LogDebug("Retrieved the following servers{0}{1}", Environment.NewLine, JsonConvert.SerializeObject(serverUris));

                        // Log a warning if multiple suitable servers are found
                        if (serverUris.Count > 1)
                        {
                            logger.LogWarning("Multiple servers returned for user {username}. Using the first one.", username);
                        }

                        // Only the first returned server is used, even when several qualify.
                        var serverAccessInfo = serverUris[0];

                        // Check if the hostname is a reverse-proxied one
                        if (serverAccessInfo.IsReverseProxiedHostname)
                        {
                            logger.LogDebug("The hostname {ProcessedHostname} is a reverse-proxied hostname. Using the processed hostname for connection.", serverAccessInfo.ProcessedHostname);
                            // Reverse-proxied entries keep the request scheme and use
                            // ProcessedHostname for the URL. The RDP hostname stays the raw
                            // Hostname.
                            serverUrl = Request.Scheme + "://" + serverUris[0].ProcessedHostname;
                            hostname = serverUris[0].Hostname;
                            // A non-numeric port throws FormatException, which is logged below and
                            // rethrown.
                            port = int.Parse(serverUris[0].Port);
                            isUsingReverseProxiedHostname = true;
                        }
                        else
                        {
                            // Direct entries use the server's own web protocol, not the scheme of
                            // the incoming request.
                            serverUrl = serverUris[0].WebProtocol + "://" + serverUris[0].Hostname;
                            hostname = serverUris[0].Hostname;
                            port = int.Parse(serverUris[0].Port);
                        }

                    }

                    logger.LogDebug("Target server hostname: {targetServerHostname}", hostname);
                    logger.LogDebug("Target server port: {targetServerPort}", port);
                }
            }
            catch (FormatException e)
            {
                logger.LogError(e, "Invalid server configuration format for user {username}", username);
                throw;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to fetch server information for user {username}", username);
                throw;
            }

            // Tuple order: URL, hostname, port, reverse-proxied flag, backend-unavailable flag,
            // local-server flag. Callers deconstruct it by position.
            return (serverUrl, hostname, port, isUsingReverseProxiedHostname, isBackendUnavailable, isLocalServer);
        }

        /// <summary>
        /// Retrieve the target server's RSA public encryption parameters
        /// </summary>
        /// <param name="targetServerUrl">Requested target server URL</param>
        /// <returns>RsaParameters (modulus and exponent)</returns>
        private RsaParameters GetRsaParameters(string targetServerUrl)
        {
            RsaParameters? rsaParameters = null;

            // Generate the keys using hard-coded parameters in development environment
            if (env.IsDevelopment())
            {
                rsaParameters = new RsaParameters
                {
                    Modulus = settings.DevRsaModulus,
                    Exponent = settings.DevRsaExponent
                };
            }
            else
            {
                // Retrieve the public modulus and exponent to encrypt the provided credentials
                try
                {
                    using (HttpClient httpClient = new())
                    {
                        var getKeysTask = httpClient.GetAsync($"{targetServerUrl}/socket.io/WCREDS?GetRuntimePublicModulusExponent");
                        var response = getKeysTask.Result;

                        if (response.IsSuccessStatusCode)
                        {
                            var content = response.Content.ReadAsStringAsync().Result;

                            // Split the response into modulus and exponent
                            if (!string.IsNullOrEmpty(content) && content.Contains(':'))
                            {
                                // Split into at most two parts, so any further colons stay in the
                                // exponent. A body without a colon, or a failed status, leaves
                                // rsaParameters null.
                                var arr = content.Split(':', 2);
                                rsaParameters = new RsaParameters
                                {
                                    Modulus = arr[0],
                                    Exponent = arr[1],
                                };

                                // Handle LF exponent (EC-ITF-259)
                                if (rsaParameters.Exponent.Length == 5)
                                {
                                    // A five-character exponent is padded to six with a leading
                                    // zero, for example "12345" becomes "012345". Exponents of any
                                    // other length are kept as they are.
                                    rsaParameters.Exponent = "0" + rsaParameters.Exponent;
                                };
                            }
                        }
                    }
                }
                catch (HttpRequestException e)
                {
                    logger.LogError(e, "HTTP request failed while retrieving public encryption parameters");
                }
                catch (TaskCanceledException e)
                {
                    logger.LogError(e, "Timeout while retrieving public encryption parameters");
                }
                catch (Exception e)
                {
                    logger.LogError(e, "Unexpected error while retrieving public encryption parameters");
                }
            }

            // This is null when the request fails, the status is not a success, or the body has no
            // colon. Only the development branch always returns a value.
            return rsaParameters!;
        }


        /// <summary>
        /// Determines the application matching the provided section name or application name
        /// among the applications assigned to the user
        /// </summary>
        /// <param name="applications">Applications assigned to the user</param>
        /// <param name="sectionName">Name of the application section to filter by.</param>
        /// <param name="applicationName">Name of the application to filter by.</param>
        /// <returns>The single application matching the section name or application name.</returns>
        /// <exception cref="ArgumentException">Thrown if neither section name nor application name is provided.</exception>
        private static ApplicationAssignment SelectApplication(List<ApplicationAssignment> applications, string sectionName, string applicationName)
        {
            // The section name takes precedence. The application name is only used when no section
            // name is given.
            if (!string.IsNullOrWhiteSpace(sectionName))
            {
                // Single throws InvalidOperationException on zero or several matches. Launch turns
                // that into a 400. A section name with a null SectionName entry in the list would
                // throw instead of matching.
                return applications.Single(app => app.SectionName.Equals(sectionName, StringComparison.OrdinalIgnoreCase));
            }
            else if (!string.IsNullOrWhiteSpace(applicationName))
            {
                return applications.Single(app => app.ApplicationName.Equals(applicationName, StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                // Launch catches this and returns 400 with this message. A RemoteApp request
                // naming neither section nor application ends here.
                throw new ArgumentException("Either section name or application name must be provided.");
            }
        }


        /// <summary>
        /// Shared-token check for the server-to-server RemoteApp POST. The endpoint itself allows
        /// anonymous access.
        /// </summary>
        private static bool IsRequestAuthenticated(HttpRequest request)
        {
            // A missing header gives false. The value must equal the same constant that
            // LaunchRemoteApp sends to the target server.
            return request.Headers.TryGetValue("X-Auth-Token", out var token) && token == AuthToken;
        }

        /// <summary>
        /// True only when filePath resolves to a location under directoryPath. The comparison
        /// ignores case, as Windows paths do.
        /// </summary>
        private static bool IsPathInsideDirectory(string directoryPath, string filePath)
        {
            var directoryFullPath = Path.GetFullPath(directoryPath);
            if (!directoryFullPath.EndsWith(Path.DirectorySeparatorChar))
                directoryFullPath += Path.DirectorySeparatorChar;
            // The trailing separator stops a sibling folder with the same prefix from matching,
            // such as "remoteapp2" against "remoteapp". GetFullPath resolves ".." segments first,
            // so an id like "..\x" lands outside the folder and fails the check.
            return Path.GetFullPath(filePath).StartsWith(directoryFullPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Represents information about a user's session.
        /// </summary>
        public class SessionInfo
        {
            /// <summary>
            /// Gets or sets the time of the session.
            /// </summary>
            public DateTime Time { get; set; }

            /// <summary>
            /// Gets or sets the IP address of the user.
            /// </summary>
            public string IP { get; set; }

            /// <summary>
            /// Gets or sets the name of the user.
            /// </summary>
            public string Name { get; set; }
        }


        public class ContrastModeModel
        {
            public bool IsActive { get; set; }
        }

        //
        // Private attributes
        //

        private readonly CustomSettings settings;

        private readonly ILicenseState licenseState;
    }
}
