/*
 * View models for the portal's pages. Every page model derives from LayoutViewModel, which creates
 * a Layout holding the read-only portal settings and the JavaScript settings used by the shared
 * layout; each page class adds its own fields. LoginData and ResetPasswordViewModel mark fields
 * Required for model validation, and ErrorViewModel turns a numeric error code into a translated
 * message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using WebPortal.Common.Helpers;
using WebPortal.Common.Models;
using Langs = Api;
using JsSettings = Api.SettingsJs;

namespace WebPortal.ViewModels
{
    public class LoginData
    {
        public string Domain { get; set; }

        /// <summary>
        /// Only Username is required; Domain and Password may be missing and the model still
        /// validates.
        /// </summary>
        [Required]
        public string Username { get; set; }
        public string Password { get; set; }
        public bool RememberMe { get; set; }
    }

    public class AccessDeniedViewModel : LayoutViewModel
    {
        public AccessDeniedViewModel() : base()
        {
        }
    }

    public class ChooseViewModel : LayoutViewModel
    {
        /// <summary>
        /// Model binding sets only public properties, so this internal value is left for server
        /// code to set.
        /// </summary>
        internal string ReceiveBy { get; set; }

        public ChooseViewModel() : base()
        {
        }
    }

    public class ErrorViewModel : LayoutViewModel
    {
        public string RequestId { get; set; }
        public int ErrorCode { get; set; }

        /// <summary>
        /// True for any non-empty id, including one made only of whitespace.
        /// </summary>
        public bool ShowRequestId => !string.IsNullOrEmpty(RequestId);

        /// <summary>
        /// Codes 400, 404 and 500 get fixed messages, and 400's message is not translated. The
        /// other cases compare against ErrorCodes values, and any remaining code falls back to the
        /// generic unexpected-error text. Example: ErrorCode 404 gives the 'WebPortalPageNotFound'
        /// translation from section V19. A switch expression rejects duplicate constant cases at
        /// compile time, so those enum values must differ from 400, 404, 500 and from each other.
        /// </summary>
        public string GetErrorMessage()
        {
            var errorMessage = ErrorCode switch
            {
                400 => "Bad request",
                404 => Langs.Lang.Translate("V19", "WebPortalPageNotFound"),
                500 => Langs.Lang.Translate("V19", "WebPortalUnexpectedError"),
                (int)ErrorCodes.ConnectionFail => Langs.Lang.Translate("V19", "SamlAuthRequiresInternetConnection"),
                (int)ErrorCodes.SamlAuthError => Langs.Lang.Translate("V19", "SamlAuthInvalidRequest"),
                (int)ErrorCodes.SamlAuthNotConfigured => Langs.Lang.Translate("V19", "SamlAuthNotConfigured"),
                (int)ErrorCodes.SamlAuthenticationError => Langs.Lang.Translate("V19", "SamlAuthUnexpectedError"),
                (int)ErrorCodes.SamlAuthenticationUserNotFound => Langs.Lang.Translate("V19", "AuthenticatedUserNotFound"),
                (int)ErrorCodes.InvalidSettings => Langs.Lang.Translate("V18", "PleaseCheckCreativeTheme"),
                (int)ErrorCodes.SettingsSerialization => Langs.Lang.Translate("V19", "HomeSerializationError"),
                (int)ErrorCodes.WebPortalAccessDenied => Langs.Lang.Translate("V19", "WebPortalAccessDenied"),
                (int)ErrorCodes.WebPortalResetFeatureDisabled => Langs.Lang.Translate("V19", "ResetFeatureDisabled"),
                (int)ErrorCodes.WebPortal2FANotLicensed => Langs.Lang.Translate("V19", "2FANotLicensed"),
                (int)ErrorCodes.WebPortalAllowOnlyExternalAuthentication => Langs.Lang.Translate("V19", "AllowOnlyExternalAuthentication"),
                _ => Langs.Lang.Translate("V19", "WebPortalUnexpectedError")
            };

            return errorMessage;
        }

        public ErrorViewModel() : base()
        {
        }
    }

    public class GenerateQRCodeViewModel : LayoutViewModel
    {
        public string QrCode { get; set; }
        public string UploadUrl { get; set; }

        public GenerateQRCodeViewModel() : base()
        {
        }
    }

	public class IndexViewModel : LayoutViewModel
	{
		public string SelectedCategory { get; set; }
		/// <summary>
		/// Both lists start empty, so a view can enumerate them before anything is assigned.
		/// </summary>
		public List<Models.ApplicationCategory> Categories { get; set; } = new();
		public List<ApplicationAssignment> AllApplications { get; set; } = new();
		public string UserDisplayName { get; set; } = "";
		public bool ShowRemoteAppPluginDownload { get; set; }
		public Models.LaunchRequest AutoLaunchRequest { get; set; }
		public bool DoesLaunchAllApplications { get; set; }
		public bool NoServerAvailable { get; set; }
		public bool AllowOnlyExternalAuthentication { get; set; }

		public IndexViewModel() : base()
		{
		}
	}

    public class Layout
    {
        /// <summary>
        /// Being internal keeps both settings objects out of model binding. Each Layout starts with
        /// its own new default instances.
        /// </summary>
        internal ReadOnlyWebPortalSettings WebPortalSettings { get; set; } = new ReadOnlyWebPortalSettings();
        internal JsSettings JsSettings { get; set; } = new JsSettings();

        public Layout()
        {
        }
    }

    public class LayoutViewModel
    {
        /// <summary>
        /// Each view model gets its own Layout when it is constructed.
        /// </summary>
        public Layout Layout { get; set; } = new Layout();

        public LayoutViewModel()
        {
        }
    }

    public class LoadingViewModel : LayoutViewModel
    {
        public LoadingViewModel() : base()
        {
        }
    }

    public class LoginViewModel : LayoutViewModel
    {
        public LoginData Login { get; set; } = new LoginData();
        /// <summary>
        /// BindNever stops request data from setting this flag; only server code can set it.
        /// </summary>
        [BindNever]
        public bool IsWindowsUserFirstLogon { get; set; }

        public bool IsPreview { get; set; }

        public LoginViewModel() : base()
        {
        }
    }

    public class LogoutViewModel : LayoutViewModel
    {
        public LogoutViewModel() : base()
        {
        }
    }

    public class ResetPasswordViewModel : LayoutViewModel
    {
        [Required]
        public string Domain { get; set; }

        [Required]
        public string Username { get; set; }

        [Required]
        public string Password { get; set; }

        [Required]
        public string NewPassword { get; set; }

        [Required]
        public string NewConfirmedPassword { get; set; }

        public ResetPasswordViewModel() : base()
        {
        }
    }

    public class ShareFileViewModel : LayoutViewModel
    {
        public Guid SecureSessionId { get; set; }

        public ShareFileViewModel() : base()
        {
        }
    }

    public class ValidateViewModel : LayoutViewModel
    {
        public string DomainLogin { get; set; }
        public string TwoFaCode { get; set; }
        public string SelectedChannel { get; set; }
        public string Secret { get; set; }
        public string QrCodeData { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }

        public ValidateViewModel() : base()
        {
        }
    }
}
