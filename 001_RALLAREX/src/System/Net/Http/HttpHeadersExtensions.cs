/*
 * Replaces every existing value of a header with a single new one, whereas Add alone would append
 * another value.
 */
using System.Net.Http.Headers;

namespace System.Net.Http
{
    public static class HttpHeadersExtensions
    {
        public static void AddOrUpdate(this HttpHeaders headers, string name, string value)
        {
            if (headers.Contains(name))
            {
                headers.Remove(name);
            }
            // Add validates the header name, so a name that does not belong in this header
            // collection throws.
            headers.Add(name, value);
        }
    }
}
