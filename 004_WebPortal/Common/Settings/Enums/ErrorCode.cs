namespace WebPortal.Common.Settings
{
    /// <summary>The error page's codes; each equals the ErrorCodes value of the same meaning.</summary>
    public enum ErrorCode
    {
        THE_AUTHENTICATED_USER_COULD_NOT_BE_RETRIEVED_PLEASE_AUTHENTICATE_YOUSELF_AGAIN = 1409,
        ANOTHER_THEME_IS_CURRENTLY_USED_BY_THE_WEB_PORTAL = 1410,
        FAILED_TO_RETRIEVE_DATA_FOR_THE_SELECTED_APPLICATION = 1411,
        YOU_DO_NOT_HAVE_ACCES_TO_THE_WEB_PORTAL = 1412,
    }
}

namespace WebPortal.Common.Settings.Enums
{
    public enum UpdateStatus
    {
        UP_TO_DATE,
        UPDATE_REQUIRED,
        MINIMUM_VERSION_REQUIRED,
    }
}
