using System;
using System.Net;

namespace SymeFen.Core
{
    /// <summary>
    /// A failed API call. A call that got no response at all has the status code (HttpStatusCode)(-1)
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException()
        {
        }

        public ApiException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public HttpStatusCode StatusCode { get; set; }

        public ApiError ApiError { get; set; }
    }
}
