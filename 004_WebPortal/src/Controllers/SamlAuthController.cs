/*
 * Runs the portal's SAML 2.0 sign-in and sign-out with an identity provider through the ITfoxtec
 * library. Login sends an authentication request by browser redirect. The provider posts its
 * answer to AssertionConsumerService, which reads it, maps the asserted name to a local Windows
 * account, checks that account's password, then issues the "Cookies" sign-in and stores the user
 * with UserContext. SingleLogout answers a provider-initiated logout by clearing the session and
 * cookie and posting back a logout response. LoggedOut takes the provider's logout response and
 * shows the logout page, with all four actions sharing the injected Saml2Configuration.
 */
using ITfoxtec.Identity.Saml2;
using ITfoxtec.Identity.Saml2.MvcCore;
using ITfoxtec.Identity.Saml2.Schemas;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using SessionPrelaunch.Common;
using System.Security.Authentication;
using System.Security.Claims;
using WebPortal.Common;
using WebPortal.Common.Helpers;
using WebPortal.Common.Models;
using WebPortal.Common.Settings;
using WebPortal.Helpers;
using WebPortal.Models;
using WebPortal.ViewModels;

namespace WebPortal.Controllers
{
    [Route("Saml")]
    public class SamlAuthController : Controller
    {
        private const string RelayStateReturnUrl = "";
        private readonly Saml2Configuration configuration;
        private readonly ILogger<SamlAuthController> logger;
        private readonly CustomSettings settings;

        public SamlAuthController(Saml2Configuration configuration, ILogger<SamlAuthController> logger, IOptions<CustomSettings> settings)
        {
            this.configuration = configuration;
            this.logger = logger;
            // Value is read once here, so the controller keeps the settings as they stood when it
            // was built.
            this.settings = settings.Value;
        }

        [HttpGet("Login")]
        [AllowAnonymous]
        public IActionResult Login()
        {
            logger.LogDebug("Serving SAML Login page (GET)...");

            // The request fails early when Windows reports no connection or sets the offline flag,
            // sending the user to the error page with ConnectionFail before any SAML request is
            // built.
            if (!NativeMethods.InternetGetConnectedState(out var flags, 0) || flags.HasFlag(ConnectionStates.INTERNET_CONNECTION_OFFLINE))
            {
                logger.LogError("No internet connection detected. Cannot proceed with SAML authentication.");
                return RedirectToAction("Error", "Home", new { errorCode = (int)ErrorCodes.ConnectionFail });
            }

            logger.LogInformation("Initiating SAML authentication request...");
            var binding = new Saml2RedirectBinding();
            binding.SetRelayStateQuery(new Dictionary<string, string> { { "returnUrl", RelayStateReturnUrl } });

            // Bind encodes the authentication request into a redirect URL for the identity
            // provider, and ToActionResult turns that into the HTTP redirect.
            return binding.Bind(new Saml2AuthnRequest(configuration)).ToActionResult();
        }

        [HttpPost("acs")]
        [HttpPost("AssertionConsumerService")]
        [AllowAnonymous]
        public async Task<IActionResult> AssertionConsumerService()
        {
            logger.LogDebug("Serving AssertionConsumerService page (POST)...");

            // Only a form post carrying SAMLResponse gets parsed; anything else gets
            // SamlAuthError, which differs from the SamlAuthenticationError code used by the catch
            // below.
            if (!Request.HasFormContentType || !Request.Form.ContainsKey("SAMLResponse"))
            {
                logger.LogWarning("Received non-SAML request at AssertionConsumerService");
                return RedirectToAction("Error", "Home", new { errorCode = (int)ErrorCodes.SamlAuthError });
            }

            var httpRequest = Request.ToGenericHttpRequest(validate: true);

            try
            {
                var saml2AuthnResponse = new Saml2AuthnResponse(configuration);
                // ReadSamlResponse fills in the response, status included, before Unbind runs. A
                // non-success status therefore throws and ends in the catch as
                // SamlAuthenticationError.
                httpRequest.Binding.ReadSamlResponse(httpRequest, saml2AuthnResponse);

                if (saml2AuthnResponse.Status != Saml2StatusCodes.Success)
                {
                    throw new AuthenticationException($"SAML Response status: {saml2AuthnResponse.Status}");
                }

                // Unbind finishes reading the response against the configuration, and any
                // exception it throws lands in the catch below.
                httpRequest.Binding.Unbind(httpRequest, saml2AuthnResponse);
                logger.LogInformation($"Received SAML2 request from {saml2AuthnResponse.Issuer} for {saml2AuthnResponse.ClaimsIdentity.Name}");

                var localServer = Environment.MachineName;
                var indexOfAt = saml2AuthnResponse.ClaimsIdentity.Name.IndexOf('@');
                var username = indexOfAt > 0 ? saml2AuthnResponse.ClaimsIdentity.Name[..indexOfAt] : saml2AuthnResponse.ClaimsIdentity.Name;

                string? windowsPassword = null;

                // Check custom SAML password claim
                if (!string.IsNullOrWhiteSpace(settings.UseSamlPasswordClaim))
                {
                    // Claim types are compared with an exact, case-sensitive match, and the first
                    // matching claim supplies the password.
                    var claim = saml2AuthnResponse.ClaimsIdentity.Claims.FirstOrDefault(c => c.Type.Equals(settings.UseSamlPasswordClaim));
                    if (claim != null)
                    {
                        logger.LogDebug($"Using custom claim {settings.UseSamlPasswordClaim} as password value");
                        windowsPassword = claim.Value;
                    }
                    else
                    {
                        logger.LogWarning($"Custom claim {settings.UseSamlPasswordClaim} not found in SAML response");
                    }
                }

                var credentialTarget = SessionPrelaunchMember.GetFormattedDomainName(localServer, username);
                logger.LogDebug($"Attempting to read Windows credentials for target {credentialTarget}...");
                // The Windows credential store is read only when no password came from the claim.
                // If both give nothing, Password stays null when validation runs.
                if (windowsPassword == null && WindowsCredential.Read(credentialTarget, out _, out _, out string? winPassword))
                {
                    windowsPassword = winPassword;
                }

                var authenticatedUser = new AuthenticatedUser
                {
                    AuthSource = "saml2",
                    Username = username,
                    Domain = localServer,
                    Password = windowsPassword
                };

                // When validation fails, the user gets SamlAuthNotConfigured and no cookie is
                // issued.
                if (CredentialHelper.ValidateCredentials(authenticatedUser, out bool isAdmin))
                {
                    authenticatedUser.IsAdmin = isAdmin;
                    authenticatedUser.IsWindowsCredentialsValidated = true;
                }
                else
                {
                    logger.LogError("Invalid credentials for user {DomainName}\\{Username}", localServer, username);
                    logger.LogWarning("SAML authentication is not configured for user {DomainName}\\{Username}", localServer, username);
                    return RedirectToAction("Error", "Home", new { errorCode = (int)ErrorCodes.SamlAuthNotConfigured });
                }

                var claims = new List<Claim>
                {
                    new(ClaimTypes.NameIdentifier, authenticatedUser.DomainLogin),
                    new(ClaimTypes.Name, authenticatedUser.DomainLogin),
                    new(ClaimTypes.Role, "User"),
                    new(ClaimTypes.AuthenticationMethod, "Cookies")
                };

                var identity = new ClaimsIdentity(claims, "Cookies");
                var claimsPrincipal = new ClaimsPrincipal(identity);

                // IsPersistent makes the authentication cookie outlast the browser session.
                await HttpContext.SignInAsync("Cookies", claimsPrincipal, new AuthenticationProperties { IsPersistent = true });

                logger.LogInformation("User {DomainName} signed in successfully.", authenticatedUser.DomainLogin);
                // The flag is set after sign-in and before Save, so the stored user carries it.
                authenticatedUser.IsAuthenticated = true;
                UserContext.Save(HttpContext, authenticatedUser);

                var relayStateQuery = httpRequest.Binding.GetRelayStateQuery();
                var returnUrl = relayStateQuery.ContainsKey(RelayStateReturnUrl) ? relayStateQuery[RelayStateReturnUrl] : Url.Content("~/");
                // Only a URL local to this site is followed; any other value falls back to the
                // application root.
                if (!Url.IsLocalUrl(returnUrl))
                {
                    returnUrl = Url.Content("~/");
                }
                return Redirect(returnUrl);
            }
            catch (Exception ex)
            {
                // Every exception from the try block ends here, including a response whose
                // asserted name is null, and the user gets SamlAuthenticationError.
                logger.LogError("An error occurred while processing SAML response: {Message}", ex.Message);
                return RedirectToAction("Error", "Home", new { errorCode = (int)ErrorCodes.SamlAuthenticationError });
            }
        }

        [HttpGet("SingleLogout")]
        [Authorize]
        public async Task<IActionResult> SingleLogout()
        {
            logger.LogDebug("Serving SAML Single Logout request (GET)...");

            // Only a GET carrying SAMLRequest in the query string is treated as a logout request.
            if (!Request.Query.ContainsKey("SAMLRequest"))
            {
                logger.LogWarning("Received non-SAML request at SingleLogout");
                return RedirectToAction("Error", "Home", new { errorCode = (int)ErrorCodes.SamlAuthError });
            }

            var httpRequest = Request.ToGenericHttpRequest(true);
            // The user to log out is read from the request: the portal's cookie holds no SAML name id.
            var logoutRequest = new Saml2LogoutRequest(configuration);
            Saml2StatusCodes status;

            try
            {
                // Unbind reads the logout request into logoutRequest. If it, the session clear or
                // the sign-out throws, status becomes RequestDenied instead of Success.
                httpRequest.Binding.Unbind(httpRequest, logoutRequest);
                status = Saml2StatusCodes.Success;

                HttpContext.Session.Clear();
                // The session is cleared, then the cookie the assertion consumer signed in with.
                await HttpContext.SignOutAsync("Cookies");
            }
            catch (Exception ex)
            {
                logger.LogError("An error occurred while logging out user: {Message}", ex.Message);
                status = Saml2StatusCodes.RequestDenied;
            }

            // The provider's relay state is echoed back. A logout response is posted whether or
            // not the logout succeeded, answering the request's id with the chosen status.
            var binding = new Saml2PostBinding { RelayState = httpRequest.Binding.RelayState };
            var response = new Saml2LogoutResponse(configuration)
            {
                InResponseToAsString = logoutRequest.IdAsString,
                Status = status
            };
            return binding.Bind(response).ToActionResult();
        }

        [HttpGet("LoggedOut")]
        [AllowAnonymous]
        public IActionResult LoggedOut()
        {
            logger.LogDebug("User has been logged out successfully.");

            var viewModel = new LogoutViewModel();
            // The logout page is served only when the configured theme is "Creative"; any other
            // theme sends the user to the error page.
            if (!"Creative".Equals(viewModel.Layout.WebPortalSettings.Theme))
            {
                return RedirectToAction("Error", "Home", new { errorCode = (int)ErrorCode.ANOTHER_THEME_IS_CURRENTLY_USED_BY_THE_WEB_PORTAL });
            }

            var httpRequest = Request.ToGenericHttpRequest(validate: true);
            // The provider's logout response is unbound and its result is not inspected. An
            // exception here is not caught in this method.
            httpRequest.Binding.Unbind(httpRequest, new Saml2LogoutResponse(configuration));

            return View("Logout", viewModel);
        }
    }
}
