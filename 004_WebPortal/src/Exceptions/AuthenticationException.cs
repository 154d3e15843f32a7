/*
 * Exception raised when authentication fails; it carries a message and an optional translation
 * key, which defaults to null.
 */
namespace WebPortal.Exceptions
{
    namespace WebPortal.Common.Exceptions
    {
        public class AuthenticationException : Exception
        {
            public string TranslationKey { get; }

            public AuthenticationException(string message, string translationKey = null) : base(message)
            {
                TranslationKey = translationKey;
            }
        }
    }
}
