/*
 * Exception raised when a password reset fails; it carries a message and an optional translation
 * key, which defaults to null.
 */
namespace WebPortal.Exceptions
{
    namespace WebPortal.Common.Exceptions
    {
        public class PasswordResetException : Exception
        {
            public string TranslationKey { get; }

            public PasswordResetException(string message, string translationKey = null) : base(message)
            {
                TranslationKey = translationKey;
            }
        }
    }
}
