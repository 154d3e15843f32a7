using System;
using System.Net;

namespace Api
{
    /// <summary>
    /// WebClient subclass whose only change is applying a per-request timeout; the content type and
    /// encoding are fixed to UTF-8 JSON at construction.
    /// </summary>
    public class ApiWebClient : WebClient
    {
        /// <summary>
        /// Represents the length of time in milliseconds until a web request times out.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// The default constructor sets the client timeout to 5 seconds.
        /// </summary>
        public ApiWebClient() : this(5000) { }

        /// <summary>
        /// This constructor sets the specified client timeout and content-type headers.
        /// </summary>
        /// <param name="timeout">The desired timeout in milliseconds for the web request.</param>
        public ApiWebClient(int timeout) {
            Timeout = timeout;
            Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
            Encoding = System.Text.Encoding.UTF8;
        }

        /// <summary>
        /// WebClient has no timeout property of its own, so it is applied here on each request it
        /// creates; a null request is passed through untouched.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address) {
            var request = base.GetWebRequest(address);
            if (request != null) request.Timeout = Timeout;
            return request;
        }

    }
}
