/*
 * Treats an exception as a known network failure when its lower-cased message contains one of a
 * fixed set of phrases about unresolved hosts, read errors, cancellation, timeouts, dropped
 * connections or being offline. A null exception or a null message counts as unknown.
 */
using System;

namespace RALLAREX.OBRORO.Core.Services.Helpers
{
    public class ExceptionHelper
    {
        public static bool ExceptionIsKnown(Exception e)
        {
            if (e != null && e.Message != null)
            {
                // Lower-casing makes the match ignore case, so a message such as "Failed to
                // connect to host" matches "failed to connect".
                var errorMessage = e.Message.ToLower();

                if (errorMessage.Contains("unable to resolve host") ||
                    errorMessage.Contains("read error") ||
                    errorMessage.Contains("the operation was canceled") ||
                    errorMessage.Contains("unexpected error: timeout") ||
                    errorMessage.Contains("unexpected end of stream") ||
                    errorMessage.Contains("failed to connect") ||
                    errorMessage.Contains("connection closed") ||
                    errorMessage.Contains("socket closed") ||
                    errorMessage.Contains("the internet connection appears to be offline") ||
                    errorMessage.Contains("the request timed out"))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
