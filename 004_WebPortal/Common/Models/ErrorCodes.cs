/*
 * Numbers the portal's error conditions from 1405 upward; each unvalued member is the previous
 * plus one, so WebPortalAccessDenied is 1412.
 */
namespace WebPortal.Common.Models
{
    public enum ErrorCodes
    {
        ConnectionFail = 1405,
        SamlAuthError,
        SamlAuthNotConfigured,
        SamlAuthenticationError,
        SamlAuthenticationUserNotFound,
        InvalidSettings,
        SettingsSerialization,
        WebPortalAccessDenied,
        WebPortalResetFeatureDisabled,
        WebPortal2FANotLicensed,
        WebPortalAllowOnlyExternalAuthentication,
    }
}
