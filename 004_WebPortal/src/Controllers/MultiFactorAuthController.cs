/*
 * Runs the second sign-in step for a user whose Windows credentials were already checked in the
 * session. A user without a stored secret first posts Choose, which puts a fresh random secret in
 * the session and sends them on to Validate. The Validate page shows that secret and an otpauth
 * link for the authenticator app. Posting Validate checks the code against the stored or pending
 * secret and counts it for the lockout. It then stores a first-time secret, records the
 * validation, signs in with a cookie if needed and saves the now authenticated user to the
 * session.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using OtpNet;
using System.Security.Claims;
using WebPortal.Common.Authentication;
using WebPortal.Common.Helpers;
using WebPortal.Common.Models;
using WebPortal.Common.Settings;
using WebPortal.Helpers;
using WebPortal.Models;
using WebPortal.ViewModels;
using Lang = Api.Lang;

namespace WebPortal.Controllers
{
    /// <summary>
    /// Second sign-in step of the users 2FA is enabled for (AccountController and the Windows
    /// sign-in send them here with their checked Windows credentials in the session): Choose
    /// enrols an authenticator app, Validate checks its time-based code and signs the user in.
    /// </summary>
    [Route("MultiFactorAuth")]
    public class MultiFactorAuthController : Controller
    {
        /// <summary>
        /// Session key of the Base32 secret offered during enrolment; the secret stays only in the
        /// session until a code made from it is accepted.
        /// </summary>
        private const string NewSecretKey = "TwoFaNewSecret";
        private readonly IWebHostEnvironment env;
        private readonly ILogger<MultiFactorAuthController> logger;
        private readonly CustomSettings settings;

        public MultiFactorAuthController(IWebHostEnvironment env, ILogger<MultiFactorAuthController> logger, IOptions<CustomSettings> settings)
        {
            this.env = env;
            this.logger = logger;
            this.settings = settings.Value;
        }

        [HttpGet("Choose")]
        [AllowAnonymous]
        public IActionResult Choose()
        {
            // Only a user who passed the Windows credential check may enrol; anyone else starts
            // the sign-in over.
            if (!TryGetUser(out _))
            {
                return RedirectToAction(nameof(AccountController.Login), "Account");
            }

            return View(new ChooseViewModel { ReceiveBy = "app" });
        }

        [HttpPost("Choose")]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public IActionResult Choose(string selectedChannel)
        {
            if (!TryGetUser(out var user))
            {
                return RedirectToAction(nameof(AccountController.Login), "Account");
            }

            // Codes are checked for an authenticator app: it gets a new secret to enrol with
            logger.LogInformation("User {DomainLogin} enrols 2FA by {Channel}", user.DomainLogin, selectedChannel);
            // Twenty random bytes make a 160-bit key, which Base32 writes as 32 characters;
            // posting Choose again replaces any pending secret, and codes from the older one stop
            // matching.
            HttpContext.Session.SetString(NewSecretKey, Base32Encoding.ToString(KeyGeneration.GenerateRandomKey(20)));

            return RedirectToAction(nameof(Validate));
        }

        [HttpGet("Validate")]
        [AllowAnonymous]
        public IActionResult Validate()
        {
            if (!TryGetUser(out var user))
            {
                return RedirectToAction(nameof(AccountController.Login), "Account");
            }

            // With neither a stored secret nor a pending one there is nothing to check a code
            // against, so the user is sent to enrol first.
            if (!new TwoFactorSecrets().IsActivated(user.DomainLogin) && HttpContext.Session.GetString(NewSecretKey) == null)
            {
                return RedirectToAction(nameof(Choose));
            }

            return View(NewValidateViewModel(user));
        }

        [HttpPost("Validate")]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Validate(ValidateViewModel model)
        {
            if (!TryGetUser(out var user))
            {
                return RedirectToAction(nameof(AccountController.Login), "Account");
            }

            var secrets = new TwoFactorSecrets();
            bool isActivated = secrets.IsActivated(user.DomainLogin);
            // An activated user's stored secret always takes precedence, so a pending session
            // secret cannot replace it.
            var secret = isActivated ? secrets.GetSecret(user.DomainLogin) : HttpContext.Session.GetString(NewSecretKey);
            var code = model.TwoFaCode?.Trim();

            // With the 30-second steps of Totp, RfcSpecifiedNetworkDelay also accepts the step
            // just before and just after the current one, so a code entered at the end of its step
            // still passes.
            bool isValid = !string.IsNullOrEmpty(secret) && !string.IsNullOrEmpty(code)
                && new Totp(Base32Encoding.ToBytes(secret)).VerifyTotp(code, out _, VerificationWindow.RfcSpecifiedNetworkDelay);
            // In the Development environment only, a configured DevMfaCheatCode equal to the
            // entered code also counts as valid.
            isValid |= env.IsDevelopment() && !string.IsNullOrEmpty(settings.DevMfaCheatCode) && settings.DevMfaCheatCode.Equals(code);

            // A wrong code is a failed sign-in: it counts towards the account lockout
            var lockoutController = new LockoutController(user.Username, user.DomainLogin);
            // The lockout is checked before the result is used: a locked account is refused even
            // with a right code, and a right code on an unlocked account clears its failure count.
            if (lockoutController.IsAccountLocked(isValid))
            {
                ModelState.AddModelError("", Lang.Translate("V18", "TooManyFailedAttemptsRetryLater"));
                return View(NewValidateViewModel(user));
            }

            if (!isValid)
            {
                logger.LogWarning("Invalid 2FA code for user {DomainLogin}", user.DomainLogin);
                FailureAudit.Write(user.DomainLogin);
                ModelState.AddModelError("", Lang.Translate("V19", "TwoFaInvalidCode"));
                return View(NewValidateViewModel(user));
            }

            // A pending secret is written to the secrets file only after its first right code, so
            // an enrolment that is given up midway leaves nothing stored.
            if (!isActivated)
            {
                secrets.Save(user.DomainLogin, secret);
                HttpContext.Session.Remove(NewSecretKey);
            }

            // Other servers ask /Account/LoginRequest whether this validation took place
            new LoginRequest(user.DomainLogin).Save(code);

            if (User.Identity == null || !User.Identity.IsAuthenticated)
            {
                var claims = new List<Claim>
                {
                    new Claim(ClaimTypes.NameIdentifier, user.DomainLogin),
                    new Claim(ClaimTypes.Name, user.DomainLogin),
                    new Claim(ClaimTypes.Role, "User"),
                    new Claim(ClaimTypes.AuthenticationMethod, "Cookies")
                };
                await HttpContext.SignInAsync("Cookies", new ClaimsPrincipal(new ClaimsIdentity(claims, "Cookies")), new AuthenticationProperties { IsPersistent = user.RememberMe });
            }

            logger.LogInformation("User {DomainLogin} validated 2FA and signed in", user.DomainLogin);
            user.TwoFaCode = code;
            user.IsAuthenticated = true;
            // User still holds the principal this request arrived with, so a user signed in just
            // above records "Cookies", while one already signed in records its own scheme.
            user.AuthSource = User.Identity != null && User.Identity.IsAuthenticated ? User.Identity.AuthenticationType : "Cookies";
            // Stores the updated user in the session for the requests that follow.
            UserContext.Save(HttpContext, user);

            return RedirectToAction(nameof(HomeController.Index), "Home");
        }

        /// <summary>The user whose Windows credentials were checked in this session.</summary>
        private bool TryGetUser(out AuthenticatedUser user)
        {
            // A user who is in the session but whose Windows credentials were not checked counts
            // as absent.
            return UserContext.TryGetAuthenticatedUser(HttpContext, false, out user) && user.IsWindowsCredentialsValidated;
        }

        private ValidateViewModel NewValidateViewModel(AuthenticatedUser user)
        {
            var model = new ValidateViewModel { DomainLogin = user.DomainLogin, SelectedChannel = "app" };
            // The secret and its otpauth link are filled in only during enrolment, so an activated
            // user's secret never reaches the page.
            if (!new TwoFactorSecrets().IsActivated(user.DomainLogin))
            {
                model.Secret = HttpContext.Session.GetString(NewSecretKey);
                model.QrCodeData = $"otpauth://totp/{Uri.EscapeDataString(user.DomainLogin)}?secret={model.Secret}&issuer={Uri.EscapeDataString(Api.Product.DisplayName)}";
            }
            return model;
        }
    }
}
