// Stand-in for the ITfoxtec.Identity.Saml2.MvcCore package (not served by the package registry):
// the four members the web portal calls, between ASP.NET Core MVC and ITfoxtec.Identity.Saml2.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Specialized;

namespace ITfoxtec.Identity.Saml2.MvcCore
{
    public static class Saml2MvcCoreExtensions
    {
        /// <summary>The browser is sent to the redirect location the binding made.</summary>
        public static IActionResult ToActionResult(this Saml2RedirectBinding binding)
        {
            return new RedirectResult(binding.RedirectLocation.OriginalString);
        }

        /// <summary>The self-posting HTML form the binding made.</summary>
        public static IActionResult ToActionResult(this Saml2PostBinding binding)
        {
            return new ContentResult { Content = binding.PostContent, ContentType = "text/html" };
        }

        /// <summary>
        /// The request as ITfoxtec.Identity.Saml2 reads it: a POST is the POST binding, anything
        /// else the redirect binding. With validate, a request carrying no SAML message is refused.
        /// </summary>
        public static Http.HttpRequest ToGenericHttpRequest(this Microsoft.AspNetCore.Http.HttpRequest request, bool validate = false)
        {
            var query = new NameValueCollection();
            foreach (var item in request.Query)
                query.Add(item.Key, item.Value.ToString());
            var form = new NameValueCollection();
            if (request.HasFormContentType)
                foreach (var item in request.Form)
                    form.Add(item.Key, item.Value.ToString());

            var isPost = Microsoft.AspNetCore.Http.HttpMethods.IsPost(request.Method);
            if (validate && !new[] { "SAMLRequest", "SAMLResponse", "SAMLart" }.Any(name => (isPost ? form : query)[name] != null))
                throw new InvalidOperationException("The request carries no SAML message.");

            return new Http.HttpRequest
            {
                Method = request.Method,
                QueryString = request.QueryString.Value,
                Query = query,
                Form = form,
                Binding = isPost ? new Saml2PostBinding() : new Saml2RedirectBinding()
            };
        }
    }
}

namespace ITfoxtec.Identity.Saml2.MvcCore.Configuration
{
    public static class Saml2ApplicationBuilderExtensions
    {
        /// <summary>
        /// The SAML sign-in ends in the cookie scheme, which UseAuthentication already serves, so
        /// nothing is added to the pipeline.
        /// </summary>
        public static IApplicationBuilder UseSaml2(this IApplicationBuilder app)
        {
            return app;
        }
    }
}
