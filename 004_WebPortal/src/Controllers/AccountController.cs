/*
 * Serves the portal's account endpoints: the login form, the credential POST, password reset,
 * logout, access-denied and a plain-text 2FA login check. GET requests for the login page go
 * through ServeLoginPage, which either redirects (to SAML, an error page or home) or renders the
 * form. The login POST validates credentials, applies the admin, lockout and two-factor rules,
 * signs in with the "Cookies" scheme and stores an AuthenticatedUser through UserContext.Save.
 * ResetPassword later reads that stored user back with TryGetAuthenticatedUser, checks the posted
 * old password against it, and on success sends the user to Logout so they sign in again with the
 * new password. Most rendering actions redirect to the Home error page unless the layout theme is
 * "Creative".
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SessionPrelaunch.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using WebPortal.Common;
using WebPortal.Common.Authentication;
using WebPortal.Common.Cache;
using WebPortal.Common.Helpers;
using Lang = Api.Lang;
using AppControlIni = Api.AppControlIni;
using JsSettings = Api.SettingsJs;
using WebPortal.Common.Models;
using WebPortal.Common.Settings;
using WebPortal.Helpers;
using WebPortal.Models;
using WebPortal.ViewModels;

namespace WebPortal.Controllers
{
    /// <summary>
    /// Attribute routing puts every action under the "Account" prefix, e.g. the Login actions
    /// answer at "Account/Login".
    /// </summary>
    [Route("Account")]
    public class AccountController : Controller
    {
        private readonly IWebHostEnvironment env;
        private readonly ILogger<AccountController> logger;
        /// <summary>
        /// Unwrapped once from IOptions; supplies the external-only switch, the Development
        /// credentials and the local-network 2FA bypass flag used below.
        /// </summary>
        private readonly CustomSettings settings;
        /// <summary>
        /// Only IsTwoFaValid is read, by the login POST and by LoginRequest, to decide whether the
        /// 2FA feature applies.
        /// </summary>
        private readonly ILicenseState licenseState;
        /// <summary>
        /// Computed once in the constructor from configuration, so every action of this instance
        /// sees the same SAML decision.
        /// </summary>
        private readonly bool isSamlConfigured;

        public AccountController(IWebHostEnvironment env, ILogger<AccountController> logger, IOptions<CustomSettings> settings, ILicenseState licenseState, IConfiguration configuration)
        {
            this.env = env;
            this.logger = logger;
            this.settings = settings.Value;
            this.licenseState = licenseState;
            this.isSamlConfigured = AuthenticationSchemeHelper.IsSamlConfigured(configuration);
        }

        /// <summary>
        /// Passes isFormLoginRequest false, so with SAML configured an unauthenticated visitor is
        /// always sent to SAML instead of seeing the form.
        /// </summary>
        [HttpGet("Login")]
        [AllowAnonymous]
        public async Task<IActionResult> Login(string error = null)
        {
            logger.LogDebug("Serving Login page (GET)...");

            return await ServeLoginPage(error, false);
        }

        /// <summary>
        /// Checks run in a fixed order: theme, SAML redirect, external-only refusal,
        /// already-authenticated handling, then rendering. Moving the external-only check above the
        /// SAML block would stop SAML-configured portals from ever redirecting to SAML.
        /// </summary>
        private async Task<IActionResult> ServeLoginPage(string error, bool isFormLoginRequest)
        {
            var viewModel = new LoginViewModel();
            // Preview is on only when the query value is exactly "true"; "?preview=True" or
            // "?preview=1" leave it off. Preview skips the SAML redirect so the form can be
            // inspected.
            viewModel.IsPreview = Request.Query.ContainsKey("preview") && Request.Query["preview"].ToString() == "true";

            // The string comparison is case-sensitive, and a null theme also fails it, so either
            // case ends on the error page.
            if (!"Creative".Equals(viewModel.Layout.WebPortalSettings.Theme))
            {
                return RedirectToAction(nameof(HomeController.Error), "Home", new { errorCode = (int)ErrorCode.ANOTHER_THEME_IS_CURRENTLY_USED_BY_THE_WEB_PORTAL });
            }

            // Truth table for an unauthenticated user: GET Login always goes to SAML; FormLogin
            // goes to SAML only when AllowOnlyExternalAuthentication is set, otherwise it falls
            // through to the checks below.
            if (isSamlConfigured && !viewModel.IsPreview)
            {
                if (User.Identity?.IsAuthenticated != true)
                {
                    // For regular login page access or non-form login requests, redirect to SAML
                    if (!isFormLoginRequest || settings.AllowOnlyExternalAuthentication)
                    {
                        logger.LogInformation("SAML is configured, redirecting unauthenticated user to SAML login");
                        return RedirectToAction(nameof(SamlAuthController.Login), "SamlAuth");
                    }
                }
            }

            // Reached when SAML is not configured, in preview, for an authenticated user, or for
            // FormLogin with external-only off; with external-only on, any of these ends on the
            // error page.
            if (settings.AllowOnlyExternalAuthentication)
            {
                logger.LogInformation("Only external authentication is allowed");
                return RedirectToAction(nameof(HomeController.Error), "Home", new { errorCode = (int)ErrorCodes.WebPortalAllowOnlyExternalAuthentication });
            }

            if (User.Identity != null && User.Identity.IsAuthenticated)
            {
                // The authenticated principal must have a matching AuthenticatedUser in the
                // session; without one the user is told to authenticate again.
                if (!UserContext.TryGetAuthenticatedUser(HttpContext, true, out AuthenticatedUser authenticatedUser))
                {
                    logger.LogError("Failed to retieve authenticated user from context");
                    return RedirectToAction(nameof(HomeController.Error), "Home", new { errorCode = (int)ErrorCode.THE_AUTHENTICATED_USER_COULD_NOT_BE_RETRIEVED_PLEASE_AUTHENTICATE_YOUSELF_AGAIN });
                }

                // A Windows-authenticated request whose stored user is not yet marked
                // authenticated has not completed the portal login. The form is pre-filled from
                // the Windows identity and flagged as a first logon, so the POST will save the
                // entered password.
                if (UserContext.IsWindowsAuthentication(User.Identity.AuthenticationType) && !authenticatedUser.IsAuthenticated)
                {
                    logger.LogError("Windows credentials must be registered for Windows user {Target}", User.Identity.Name);

                    viewModel.Login.Domain = UserContext.GetDomainName(User.Identity.Name);
                    viewModel.Login.Username = UserContext.GetUserName(User.Identity.Name);
                    viewModel.IsWindowsUserFirstLogon = true;
                }
                else
                {
                    // Any other authenticated user, including a Windows user already marked
                    // authenticated, skips the form.
                    logger.LogDebug("User is already authenticated, redirecting to home page: {Username}", User.Identity.Name);
                    return RedirectToAction(nameof(HomeController.Index), "Home");
                }
            }

            // Restore Remember Credentials from settings
            viewModel.Login.RememberMe = viewModel.Layout.WebPortalSettings.RememberCredentials.BooleanValue;

            // The error argument is a translation key, looked up in the "V19" section and shown as
            // a model-level error.
            if (!string.IsNullOrEmpty(error))
            {
                ModelState.AddModelError("", Lang.Translate("V19", error));
            }

            // The view name is given explicitly because FormLogin also calls this method, and an
            // unnamed View() would look for a view named after that action.
            return View(nameof(Login), viewModel);
        }

        [HttpGet("FormLogin")]
        [AllowAnonymous]
        public async Task<IActionResult> FormLogin()
        {
            // Passes isFormLoginRequest true, which lets the form appear on a SAML-configured
            // portal unless only external authentication is allowed.
            logger.LogDebug("Serving FormLogin page (GET)...");

            return await ServeLoginPage(null, true);
        }

        [HttpGet("AutoLogin")]
        [AllowAnonymous]
        public async Task<IActionResult> AutoLogin(string user, string pwd, string domain)
        {
            logger.LogDebug("Serving AutoLogin page (GET)...");

            // Builds a model from the query values and calls the POST Login method as an ordinary
            // method, so Layout starts null and is filled in by the null-coalescing steps there.
            var viewModel = new LoginViewModel
            {
                Login = new LoginData { Username = user, Password = pwd, Domain = domain }
            };

            return await Login(viewModel);
        }

        [HttpPost("AutoLogin")]
        [AllowAnonymous]
        public async Task<IActionResult> AutoLogin(LoginData model)
        {
            logger.LogDebug("Serving AutoLogin page (POST)...");

            // Same as the GET variant, but the credentials come from a bound LoginData posted by
            // the caller.
            var viewModel = new LoginViewModel
            {
                Login = model
            };

            return await Login(viewModel);
        }

        /// <summary>
        /// Handle POST request for Login page.
        /// </summary>
        [HttpPost("Login")]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Login(LoginViewModel model)
        {
            // Any exception in the flow below is logged and turns into a generic error on the
            // re-rendered form instead of an error page.
            try
            {
                logger.LogDebug("Serving Login page (POST)...");

                // Check if SAML response is in the form
                if (HttpContext.Request.HasFormContentType && HttpContext.Request.Form.TryGetValue("SAMLResponse", out var samlResponse))
                {
                    logger.LogInformation("SAMLResponse received from form on POST Login page");
                    return RedirectToActionPreserveMethod(nameof(SamlAuthController.AssertionConsumerService), "SamlAuth");
                }

                // Refused before any credential handling, so no validation, audit or lockout work
                // runs in external-only mode.
                if (settings.AllowOnlyExternalAuthentication)
                {
                    logger.LogInformation("Only external authentication is allowed");
                    return RedirectToAction(nameof(HomeController.Error), "Home", new { errorCode = (int)ErrorCodes.WebPortalAllowOnlyExternalAuthentication });
                }

                // Layout and its parts can be null when the model is bound from a form or built by
                // AutoLogin. They are created here because IsWebCredentials is read below and
                // every re-rendered view needs them.
                model.Layout ??= new Layout();
                model.Layout.WebPortalSettings ??= new ReadOnlyWebPortalSettings();
                model.Layout.JsSettings ??= new JsSettings();

                if (!ModelState.IsValid)
                {
                    return View(nameof(Login), model);
                }

                // Development-only convenience: an empty domain takes the configured development
                // domain, which also lets the dev-mode credential match below succeed.
                if (env.IsDevelopment() && string.IsNullOrWhiteSpace(model.Login.Domain) && !string.IsNullOrWhiteSpace(settings.DevDomain))
                {
                    model.Login.Domain = settings.DevDomain;
                }

                // For a Windows-authenticated request, the posted domain and username are replaced
                // by the Windows identity, so the entered password is always checked against that
                // account and saved for it later.
                if (User.Identity != null && User.Identity.IsAuthenticated && UserContext.IsWindowsAuthentication(User.Identity.AuthenticationType))
                {
                    model.IsWindowsUserFirstLogon = true;
                    model.Login.Domain = UserContext.GetDomainName(User.Identity.Name);
                    model.Login.Username = UserContext.GetUserName(User.Identity.Name);
                }

                // If Web password is not activated / Windows password is used as credentials, we must remove leading "@" character from Username
                bool IsWebCredentials = "true".Equals(model.Layout.WebPortalSettings.IsWebCredentials.Value);

                // Only one leading "@" is removed, and only when IsWebCredentials is exactly the
                // lowercase string "true"; "@jdoe" becomes "jdoe", while "@@jdoe" becomes "@jdoe".
                if (IsWebCredentials && model.Login.Username != null && model.Login.Username.StartsWith("@"))
                {
                    model.Login.Username = model.Login.Username.Substring(1);
                }

                // A dotted domain name is converted before the user object is built, so
                // DomainLogin, validation, auditing and lockout all use the converted form.
                if (DomainNameConverter.IsFqdn(model.Login.Domain))
                {
                    model.Login.Domain = DomainNameConverter.FqdnToNetbios(model.Login.Domain);
                }

                // The user is built from the normalized values; RememberMe later decides whether
                // the sign-in cookie is persistent.
                var authenticatedUser = new AuthenticatedUser(IsWebCredentials, model.Login.Domain, model.Login.Username, model.Login.Password, model.Login.RememberMe);

                logger.LogInformation("Attempting login for user {DomainLogin}", authenticatedUser.DomainLogin);

                // Validate using application.ini credentials in case of dev environment
                bool isDevMode = env.IsDevelopment()
                    && settings.DevUsername.Equals(authenticatedUser.Username)
                    && settings.DevDomain.Equals(authenticatedUser.Domain)
                    && settings.DevPassword.Equals(authenticatedUser.Password);

                bool isAdmin = false;
                bool isPasswordExpired = false;
                // In dev mode ValidateCredentials is not called, so isAdmin and isPasswordExpired
                // stay false and the admin restriction and expiry redirect do not apply.
                bool isValid = isDevMode || CredentialHelper.ValidateCredentials(authenticatedUser, out isAdmin, out isPasswordExpired);

                authenticatedUser.IsAdmin = isAdmin;
                authenticatedUser.IsPasswordExpired = isPasswordExpired;

                // The admin restriction is read fresh from the ini file on each login and is
                // checked before the validity result, so a denied admin gets the access-denied
                // message instead of the invalid-password one. Only the exact value "yes" blocks.
                if (isAdmin)
                {
                    var ini = new AppControlIni();
                    if ("yes".Equals(ini.Data["Security"]["noweb4admin"]))
                    {
                        logger.LogInformation("Admin cannot connect from the web portal");
                        ModelState.AddModelError("", Lang.Translate("V19", "WebPortalAccessDenied"));
                        return View(nameof(Login), model);
                    }
                }

                // A failed validation adds a translated error and writes a failure audit entry
                // keyed by DomainLogin before the form is shown again.
                if (!isValid)
                {
                    ModelState.AddModelError("", Lang.Translate("V18", "InvalidUsernameOrPassword"));
                    FailureAudit.Write(authenticatedUser.DomainLogin);

                    return View(nameof(Login), model);
                }

                // Set only after validation succeeded (or dev mode matched); code elsewhere can
                // rely on it meaning the password was checked.
                authenticatedUser.IsWindowsCredentialsValidated = true;

                // On a Windows first logon the entered password is stored in the credential store
                // under the formatted identity name, used as both target and user. A failed save
                // is logged but does not stop the login.
                if (model.IsWindowsUserFirstLogon)
                {
                    string formattedDomain = SessionPrelaunchMember.GetFormattedDomainName(User.Identity.Name);
                    logger.LogDebug("Saving credentials for user {DomainName} in secure store...", formattedDomain);

                    if (!WindowsCredential.Add(formattedDomain, formattedDomain, model.Login.Password))
                    {
                        logger.LogError("Failed to save credentials for user {DomainName} in secure store", formattedDomain);
                    }
                }
                else if (SessionPrelaunchSettings.IsEnabled())
                {
                    // Started without awaiting, so the login response is not delayed; exceptions
                    // thrown inside the task are not caught by the surrounding try.
                    _ = Task.Run(() =>
                    {
                        SessionPrelaunchHelper.SaveCredentialsForSessionPrelaunch(authenticatedUser);
                    });
                }

                // Create brute-force control object
                var lockoutController = new LockoutController(authenticatedUser.Username, authenticatedUser.DomainLogin);

                // Lockout is checked after the password was validated, so even a correct password
                // is refused while the account is locked.
                if (lockoutController.IsAccountLocked(true))
                {
                    ModelState.AddModelError("", Lang.Translate("V18", "TooManyFailedAttemptsRetryLater"));

                    return View(nameof(Login), model);
                }

                // Check if 2FA bypass for local network is enabled and user is in its private subnet
                bool isTwoFaBypassForLocalNetwork = settings.TwoFaBypassForLocalNetwork;
                // The bypass needs both the setting and an IpAddressHelper match between the
                // client address and the server's local address; with the setting off, the flag
                // stays false and no addresses are read.
                if (isTwoFaBypassForLocalNetwork)
                {
                    logger.LogDebug("Checking if 2FA bypass for local network is applicable for user {DomainLogin}", authenticatedUser.DomainLogin);

                    var remoteIp = HttpContext.Connection.RemoteIpAddress;
                    var serverIp = HttpContext.Connection.LocalIpAddress;

                    isTwoFaBypassForLocalNetwork = IpAddressHelper.IsInSamePrivateSubnet(remoteIp, serverIp);

                    logger.LogDebug("Remote IP: {RemoteIp}, Server IP: {ServerIp}, IsTwoFABypassForLocalNetwork: {IsTwoFABypassForLocalNetwork}", remoteIp, serverIp, isTwoFaBypassForLocalNetwork);
                }

                // Check if 2FA is enabled and if user must activate or validate its 2FA code
                if (UserContext.HandleTwoFactorAuthentication(authenticatedUser, env.IsDevelopment(), licenseState.IsTwoFaValid, isTwoFaBypassForLocalNetwork, out string resultActionName, out string validationErrorMessage))
                {
                    if (!string.IsNullOrEmpty(validationErrorMessage))
                    {
                        ModelState.AddModelError("", Lang.Translate("V19", validationErrorMessage));
                        return View(nameof(Login), model);
                    }

                    if (!string.IsNullOrEmpty(resultActionName))
                    {
                        // Saved here so the MultiFactorAuth step can load the pending user from
                        // the session; IsAuthenticated is still false at this point.
                        UserContext.Save(HttpContext, authenticatedUser);
                        return RedirectToAction(resultActionName, "MultiFactorAuth");
                    }
                }

                // Only requests without an identity get a cookie sign-in; a Windows-authenticated
                // request keeps its existing identity. The name claims carry DomainLogin, and the
                // cookie persists across browser sessions only when RememberMe was checked.
                if (User.Identity == null || !User.Identity.IsAuthenticated)
                {
                    // Do sign in with Cookies scheme
                    var claims = new List<Claim>
                    {
                        new Claim(ClaimTypes.NameIdentifier, authenticatedUser.DomainLogin),
                        new Claim(ClaimTypes.Name, authenticatedUser.DomainLogin),
                        new Claim(ClaimTypes.Role, "User"),
                        new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/authenticationmethod", "Cookies")
                    };

                    var claimsIdentity = new ClaimsIdentity(claims, "Cookies");
                    var claimsPrincipal = new ClaimsPrincipal(claimsIdentity);

                    await HttpContext.SignInAsync("Cookies", claimsPrincipal, new AuthenticationProperties { IsPersistent = authenticatedUser.RememberMe });

                    logger.LogInformation("User {Domain}\\{Username} signed in successfully.", authenticatedUser.Domain, authenticatedUser.Username);
                }

                // set authentication informations for this session
                authenticatedUser.IsAuthenticated = true;
                // Records how the session was established: the request's own authentication type
                // when the request already carried an identity, otherwise "Cookies".
                authenticatedUser.AuthSource = User.Identity != null && User.Identity.IsAuthenticated ? User.Identity.AuthenticationType : "Cookies";

                // Saved after IsAuthenticated is set, so ServeLoginPage and ResetPassword later
                // see a completed login.
                UserContext.Save(HttpContext, authenticatedUser);

                int nbDays = 0;
                // The helper also sets nbDays. A positive count only queues a TempData banner,
                // e.g. 5 turns "%DAYS%" into "5". Zero or less, including an expired password with
                // no positive count, forces the reset page before home.
                if (PasswordExpirationHelper.DisplayPasswordExpirationAlert(authenticatedUser.Domain, authenticatedUser.Username, out nbDays) || authenticatedUser.IsPasswordExpired)
                {
                    if (nbDays > 0)
                    {
                        TempData["PasswordExpirationAlert"] = Lang.Translate("V18", "YourWindowsPasswordExpiresInDAYSdays").Replace("%DAYS%", nbDays.ToString());
                    }
                    else
                    {
                        return RedirectToAction(nameof(ResetPassword), "Account");
                    }
                }

                return RedirectToAction(nameof(HomeController.Index), "Home");
            }
            catch (Exception e)
            {
                // Login is read null-conditionally so a missing credential block does not throw
                // again while logging.
                logger.LogError(e, "An error occurred during authentication for user {DomainName}\\{Username}", model.Login?.Domain, model.Login?.Username);
                ModelState.AddModelError("", Lang.Translate("V19", "WebPortalUnexpectedError"));

                return View(nameof(Login), model);
            }
        }

        /// <summary>
        /// Password reset.
        /// </summary>
        [HttpGet("ResetPassword")]
        [Authorize]
        public IActionResult ResetPassword()
        {
            logger.LogDebug("Serving ResetPassword page (GET)...");

            // Gated by the registry switches in IsPasswordResetEnabled; when neither is set to
            // "1", users land on the error page.
            if (!IsPasswordResetEnabled())
            {
                logger.LogError("Reset feature is not enabled");
                return RedirectToAction(nameof(HomeController.Error), "Home", new { errorCode = (int)ErrorCodes.WebPortalResetFeatureDisabled });
            }


            // The session must still hold the user saved by the login POST, because the form is
            // pre-filled from it and the POST compares passwords against it.
            if (!UserContext.TryGetAuthenticatedUser(HttpContext, true, out AuthenticatedUser authenticatedUser))
            {
                logger.LogError("Failed to retieve authenticated user from context");
                return RedirectToAction(nameof(HomeController.Error), "Home", new { errorCode = (int)ErrorCode.THE_AUTHENTICATED_USER_COULD_NOT_BE_RETRIEVED_PLEASE_AUTHENTICATE_YOUSELF_AGAIN });
            }

            // The admin restriction is re-read from the ini file here, so a change made after
            // login takes effect without signing in again.
            if (authenticatedUser.IsAdmin)
            {
                // Reload from ini fresh selected value
                var ini = new AppControlIni();
                if ("yes".Equals(ini.Data["Security"]["noweb4admin"]))
                {
                    logger.LogInformation("Admin cannot connect from the web portal");
                    return RedirectToAction(nameof(HomeController.Error), "Home", new { errorCode = (int)ErrorCode.YOU_DO_NOT_HAVE_ACCES_TO_THE_WEB_PORTAL });
                }
            }

            // Domain and username come from the session user and not from the request, so the form
            // always targets the logged-in account.
            var viewModel = new ResetPasswordViewModel
            {
                Domain = authenticatedUser.Domain,
                Username = authenticatedUser.Username,
                Layout = new Layout()
            };

            if (!"Creative".Equals(viewModel.Layout.WebPortalSettings.Theme))
            {
                return RedirectToAction(nameof(HomeController.Error), "Home", new { errorCode = (int)ErrorCode.ANOTHER_THEME_IS_CURRENTLY_USED_BY_THE_WEB_PORTAL });
            }

            return View(viewModel);
        }

        /// <summary>
        /// Handle POST request for Reset Password page.
        /// </summary>
        [HttpPost("ResetPassword")]
        [Authorize]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ResetPassword(ResetPasswordViewModel model)
        {
            try
            {
                logger.LogDebug("Serving ResetPassword page (POST)...");

                if (!ModelState.IsValid)
                {
                    return View(model);
                }

                // Empty domain or username returns the GET result, which rebuilds the form from
                // the session instead of echoing the posted values.
                if (string.IsNullOrEmpty(model.Domain))
                {
                    logger.LogDebug("Failed to reset password because domain name is empty");
                    return ResetPassword();
                }

                if (string.IsNullOrEmpty(model.Username))
                {
                    logger.LogDebug("Failed to reset password because username name is empty");
                    return ResetPassword();
                }

                if (!IsPasswordResetEnabled())
                {
                    logger.LogWarning("Disabled by security checks");
                    ModelState.AddModelError("", Lang.Translate("V18", "DisabledBySecurityChecks"));

                    return View(model);
                }

                if (ContainsInvalidCharacters(model.Username) || ContainsInvalidCharacters(model.Domain))
                {
                    logger.LogWarning("Invalid characters detected in username or domain");
                    ModelState.AddModelError("", Lang.Translate("V18", "DisabledBySecurityChecks"));

                    return View(model);
                }

                if (!UserContext.TryGetAuthenticatedUser(HttpContext, true, out AuthenticatedUser authenticatedUser))
                {
                    logger.LogError("Failed to retieve authenticated user from context");
                    return RedirectToAction(nameof(HomeController.Error), "Home", new { errorCode = (int)ErrorCode.THE_AUTHENTICATED_USER_COULD_NOT_BE_RETRIEVED_PLEASE_AUTHENTICATE_YOUSELF_AGAIN });
                }

                // The old password is compared with the password kept on the session user since
                // login; an empty or different value stops here.
                if (string.IsNullOrEmpty(model.Password) || model.Password != authenticatedUser.Password)
                {
                    logger.LogDebug("Provided password is invalid");
                    ModelState.AddModelError("", Lang.Translate("V18", "ProvidedPasswordIsInvalid"));

                    return View(model);
                }

                if (string.IsNullOrEmpty(model.NewPassword))
                {
                    logger.LogDebug("New password cannot be empty");
                    ModelState.AddModelError("", Lang.Translate("V18", "ErrorNewPasswordFieldIsEmpty"));

                    return View(model);
                }

                // Rejected when the new password equals the stored current one, before the
                // confirmation check.
                if (model.NewPassword == authenticatedUser.Password)
                {
                    logger.LogDebug("New password and old password are identical");
                    ModelState.AddModelError("", Lang.Translate("V18", "ErrorOldPasswordAndNewPasswordAreIdentical"));

                    return View(model);
                }

                if (model.NewPassword != model.NewConfirmedPassword)
                {
                    logger.LogDebug("New password and confirmed password do not match");
                    ModelState.AddModelError("", Lang.Translate("V18", "NewPasswordAndConfirmedPasswordDoNotMatch"));
                    return View(model);
                }

                // The same fresh ini check as the GET action, repeated because the POST can be
                // sent without loading the form first.
                if (authenticatedUser.IsAdmin)
                {
                    // Reload from ini fresh selected value
                    var ini = new AppControlIni();
                    if ("yes".Equals(ini.Data["Security"]["noweb4admin"]))
                    {
                        logger.LogInformation("Admin cannot connect from the web portal");
                        ModelState.AddModelError("", Lang.Translate("V19", "WebPortalAccessDenied"));
                        return View(model);
                    }
                }

                // Lockout is checked last, after the cheaper form checks and just before the
                // password change call.
                var lockoutController = new LockoutController(authenticatedUser.Username, authenticatedUser.DomainLogin);

                if (lockoutController.IsAccountLocked(true))
                {
                    logger.LogDebug("User has been locked out due to too many failed attempts: {DomainLogin}", authenticatedUser.DomainLogin);
                    ModelState.AddModelError("", Lang.Translate("V18", "TooManyFailedAttemptsRetryLater"));

                    return View(model);
                }

                // The change always targets the session user's domain and username; the posted
                // Domain and Username are only checked for emptiness and slashes. The translated
                // error text is followed by the detail from ChangePassword.
                if (!ChangePassword(authenticatedUser.Domain, authenticatedUser.Username, model.Password, model.NewPassword, out string errorMessage))
                {
                    logger.LogDebug("An error occurred while resetting password for {DomainLogin}: {ErrorMessage}", authenticatedUser.DomainLogin, errorMessage);
                    ModelState.AddModelError("", Lang.Translate("V18", "AnErrorOccurredWhileResettingPassword").Replace("%LOGIN%", authenticatedUser.DomainLogin) + errorMessage);

                    return View(model);
                }
            }
            catch (Exception e)
            {
                logger.LogError(e, "An error occurred while resetting password");
                ModelState.AddModelError("", Lang.Translate("V18", "PasswordResetFailed"));

                return View(model);
            }

            // Logout user, so he must login again with its new credentials
            return RedirectToAction(nameof(Logout), "Account");
        }

        [HttpGet("Logout")]
        [AllowAnonymous]
        public async Task<IActionResult> Logout(string redirectUrl)
        {
            try
            {
                logger.LogDebug("Serving Logout page (GET)...");

                // An anonymous visitor has nothing to sign out and goes straight to the site root.
                if (!User.Identity.IsAuthenticated)
                {
                    return Redirect(Url.Content("~/"));
                }

                logger.LogInformation("User {Username} is logging out.", User.Identity?.Name);

                HttpContext.Session.Clear();

                if (UserContext.IsWindowsAuthentication(User.Identity.AuthenticationType))
                {
                    await HttpContext.SignOutAsync("Cookies");
                }
                else if (User.Identity.AuthenticationType == "Cookies")
                {
                    await HttpContext.SignOutAsync("Cookies");
                }
                else if (User.Identity?.AuthenticationType == "saml2")
                {
                    logger.LogDebug("Redirecting to SAML logout endpoint.");
                    return RedirectToAction("SingleLogout", "SamlAuth");
                }

                // With SAML configured, returning to the login page would send the user straight
                // back to SAML through ServeLoginPage, so the logout page is shown instead.
                if (isSamlConfigured && IsLoginPageUrl(redirectUrl))
                {
                    logger.LogDebug("SAML is configured, showing the logout page instead of redirecting to the login page.");
                }
                else
                {
                    // Only local URLs are followed; an empty or external redirectUrl falls through
                    // to the logout view.
                    if (!string.IsNullOrWhiteSpace(redirectUrl) && Url.IsLocalUrl(redirectUrl))
                    {
                        return Redirect(redirectUrl);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors during logout are logged and the logout page is still rendered.
                logger.LogError(e, "An error occurred during logout for user {Username}", User.Identity?.Name);
            }

            var viewModel = new LogoutViewModel();
            if (!"Creative".Equals(viewModel.Layout.WebPortalSettings.Theme))
            {
                return RedirectToAction(nameof(HomeController.Error), "Home", new { errorCode = (int)ErrorCode.ANOTHER_THEME_IS_CURRENTLY_USED_BY_THE_WEB_PORTAL });
            }

            return View("Logout", new LogoutViewModel());
        }

        /// <summary>
        /// Strips the query string and fragment, then compares case-insensitively with the
        /// generated Login URL; with no path base, "/account/login?error=x#top" reduces to
        /// "/account/login" and matches "/Account/Login".
        /// </summary>
        private bool IsLoginPageUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }

            var urlWithoutParameters = url.Split(new[] { '?', '#' })[0];
            
            return urlWithoutParameters.Equals(Url.Action(nameof(Login), "Account"), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Log off of Web Portal.
        /// </summary>
        [HttpPost("Logout")]
        [AllowAnonymous]
        public async Task<IActionResult> Logout()
        {
            logger.LogDebug("Serving Logout page (POST)...");

            if (!User.Identity.IsAuthenticated)
            {
                return Redirect(Url.Content("~/"));
            }

            logger.LogInformation("User {Username} is logging out.", User.Identity?.Name);

            HttpContext.Session.Clear();
            await HttpContext.SignOutAsync("Cookies");

            if (User.Identity?.AuthenticationType == "saml2")
            {
                logger.LogDebug("Redirecting to SAML logout endpoint.");

                return RedirectToAction("SingleLogout", "SamlAuth");
            }

            var viewModel = new LogoutViewModel();
            if (!"Creative".Equals(viewModel.Layout.WebPortalSettings.Theme))
            {
                return RedirectToAction(nameof(HomeController.Error), "Home", new { errorCode = (int)ErrorCode.ANOTHER_THEME_IS_CURRENTLY_USED_BY_THE_WEB_PORTAL });
            }

            return View("Logout", viewModel);
        }

        /// <summary>
        /// 401.2 error handling.
        /// </summary>
        [HttpGet("AccessDenied")]
        [AllowAnonymous]
        public async Task<IActionResult> AccessDenied()
        {
            var viewModel = new AccessDeniedViewModel();

            if (User.Identity != null && User.Identity.IsAuthenticated)
            {
                logger.LogInformation("User {Username} is logging out.", User.Identity?.Name);

                HttpContext.Session.Clear();
                await HttpContext.SignOutAsync("Cookies");
            }

            if (!"Creative".Equals(viewModel.Layout.WebPortalSettings.Theme))
            {
                return RedirectToAction(nameof(HomeController.Error), "Home", new { errorCode = (int)ErrorCode.ANOTHER_THEME_IS_CURRENTLY_USED_BY_THE_WEB_PORTAL });
            }

            return View("AccessDenied", viewModel);
        }

        /// <summary>
        /// 2FA login request.
        /// </summary>
        [HttpPost("LoginRequest")]
        [AllowAnonymous]
        public IActionResult LoginRequest(string domain, string login, string origin)
        {
            logger.LogDebug("Serving LoginRequest page (POST)...");

            if (string.IsNullOrEmpty(login))
            {
                logger.LogDebug("Missing parameter 'l'");

                return Content("ko", "text/plain");
            }

            // This local hides the injected settings field for the rest of the method, so every
            // settings call below goes to TwoFactorSettings.
            var settings = new TwoFactorSettings();

            // 2FA has been disabled, no further action is needs
            if (!settings.IsEnabled())
            {
                logger.LogDebug("2FA is disabled");

                return Content("ok", "text/plain");
            }

            // 2FA feature is not licensed
            if (!env.IsDevelopment() && !licenseState.IsTwoFaValid)
            {
                logger.LogDebug("2FA feature is not licensed");

                return Content("ok", "text/plain");
            }

            var user = new AuthenticatedUser
            {
                Domain = domain,
                Username = login
            };

            logger.LogDebug("Domain Login: {DomainLogin}", user.DomainLogin);

            // Request comes from a specific group that doesn't use 2FA
            var enabledStatus = settings.GetEnabledStatus(user.DomainLogin);
            // Users whose status is AgentGroup or AdminGroup are exempt and always get "ok".
            if (enabledStatus == EnabledStatus.AgentGroup || enabledStatus == EnabledStatus.AdminGroup)
            {
                logger.LogDebug("2FA is disabled for user: {DomainLogin}", user.DomainLogin);

                return Content("ok", "text/plain");
            }

            // User must activate first
            var twoFaSecrets = new TwoFactorSecrets();
            // Checked after the exemptions, so an exempt user never needs to have activated 2FA.
            if (!twoFaSecrets.IsActivated(user.DomainLogin))
            {
                logger.LogDebug("User has not activated 2FA yet: {DomainLogin}", user.DomainLogin);

                return Content("ko", "text/plain");
            }

            // With no origin given, the origin becomes this machine, so isClientsRequest is false;
            // any other name, compared case-insensitively, marks the request as coming from
            // another server.
            if (origin == null)
            {
                origin = Environment.MachineName;
            }

            logger.LogDebug("Origin: {Origin}", origin);

            // Used when 2FA is emitted by an other server than the originating one (eg: Terminal Servers access)
            bool isClientsRequest = !Environment.MachineName.Equals(origin, StringComparison.OrdinalIgnoreCase);

            logger.LogDebug("This request has been sent by an application server. Authentication code must be validated as first logon.");

            // This validity window is passed both to the login-request lookup and to the cache
            // entry, so the code is accepted only within it.
            int validityBeforeFirstSession = settings.GetValidityBeforeFirstSession();

            var authRequest = new LoginRequest(user.DomainLogin);
            // A recent validated login request yields its time and code; registering the code in
            // the cache fails when it was already used, which turns a replayed code into "ko".
            if (authRequest.TryGetLoginRequest(out var lastValidationTime, out var authcode, validityBeforeFirstSession))
            {
                // Check if code has already been used
                if (!AuthorizationCodeCache.Add(new AuthorizationCodeCache(authcode, validityBeforeFirstSession), isClientsRequest))
                {
                    logger.LogDebug("Login Request uses an already used authentication code: {AuthCode}", authcode);
                    return Content("ko", "text/plain");
                }

                logger.LogDebug("User has validated 2FA code at: {ValidationDate}", lastValidationTime.ToString("o"));

                return Content("ok", "text/plain");
            }

            logger.LogDebug("User: {DomainLogin} has not validated 2FA code", user.DomainLogin);

            return Content("ko", "text/plain");
        }

        /// <summary>
        /// Try to change currently logged on user password.
        /// </summary>
        /// <param name="domain">User domain</param>
        /// <param name="username">User name</param>
        /// <param name="oldPassword">Current password</param>
        /// <param name="newPassword">new password</param>
        /// <param name="errorMessage">error message output</param>
        /// <returns>true if password has been changed</returns>
        private static bool ChangePassword(string domain, string username, string oldPassword, string newPassword, out string errorMessage)
        {
            // The native status is first checked against the enum's defined values, so an
            // unrecognized number is reported as is instead of reaching the switch.
            errorMessage = string.Empty;

            uint returnCode = NativeMethods.NetUserChangePassword(domain, username, oldPassword, newPassword);

            if (!Enum.IsDefined(typeof(ResetPasswordReturnCode), (int)returnCode))
            {
                errorMessage = $"Unknown return code: {returnCode}";
                return false;
            }

            var userReturnCode = (ResetPasswordReturnCode)returnCode;
            // Each known status becomes a translated message; defined members without their own
            // case fall to the default text, and the method returns true only for NoError.
            switch (userReturnCode)
            {
                case ResetPasswordReturnCode.NoError:
                    errorMessage = string.Empty;
                    break;
                case ResetPasswordReturnCode.ErrorAccessDenied:
                    errorMessage = Lang.Translate("V18", "ErrorTheUserDoesNotHaveAccessToTheRequestedInformation");
                    break;
                case ResetPasswordReturnCode.ErrorInvalidPassword:
                    errorMessage = Lang.Translate("V18", "ErrorTheUserHasEnteredAnInvalidPassword");
                    break;
                case ResetPasswordReturnCode.ErrorInvalidComputer:
                    errorMessage = Lang.Translate("V18", "ErrorTheComputerNameIsInvalid");
                    break;
                case ResetPasswordReturnCode.ErrorNotPrimary:
                    errorMessage = Lang.Translate("V18", "ErrorTheOperationIsAllowedOnlyOnThePrimaryDomainControllerOfTheDomain");
                    break;
                case ResetPasswordReturnCode.ErrorUserNotFound:
                    errorMessage = Lang.Translate("V18", "ErrorTheUserNameCouldNotBeFound");
                    break;
                case ResetPasswordReturnCode.ErrorPasswordTooShort:
                    errorMessage = Lang.Translate("V18", "ErrorThePasswordDoesntMeetWithTheCurrentPasswordPolicyRequirement");
                    break;
                case ResetPasswordReturnCode.DomainNotFound:
                    errorMessage = Lang.Translate("V18", "ErrorCannotAccessToSpecifiedDomain");
                    break;
                default:
                    errorMessage = $"Unhandled error code: {userReturnCode}";
                    break;
            }
            
            return userReturnCode == ResetPasswordReturnCode.NoError;
        }

        private static bool ContainsInvalidCharacters(string input)
        {
            // Callers check for null or empty first, so input is never null here.
            return input.Contains('\\') || input.Contains('/');
        }

        private static bool IsPasswordResetEnabled()
        {
            // The feature is on when either of two registry values under the same key equals the
            // string "1"; the reset-button value is read first, and the alert value only when that
            // one does not match.
            return "1".Equals((string)RegistryHelper.RegRead(@"Software\RalleTo\JWTS\WebmasterToolkit", "WebPageWindowsPasswordDisplayResetButton", string.Empty)) ||
                "1".Equals((string)RegistryHelper.RegRead(@"Software\RalleTo\JWTS\WebmasterToolkit", "WebPageWindowsPasswordDisplayAlert", string.Empty));
        }
    }
}
