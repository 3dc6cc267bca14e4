// Stands in for Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes:
// every call appends one line to appcenter.log in the app's data folder instead of sending it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Write("start", string.Join(",", services.Select(s => s.Name)), null);
        }

        static readonly object Gate = new object();

        internal static void Write(string kind, string name, IDictionary<string, string> properties, string extra = null)
        {
            var line = $"{DateTime.UtcNow:O} {kind} {name}";
            if (properties != null) line += " " + JsonSerializer.Serialize(properties);
            if (extra != null) line += " " + extra;
            lock (Gate)
            {
                File.AppendAllText(Path.Combine(Android.Runtime.Phone.DataDirectory, "appcenter.log"), line.Replace("\n", "\\n").Replace("\r", "") + "\n");
            }
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            AppCenter.Write("event", name, properties);
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            var extra = attachments == null || attachments.Length == 0 ? null
                : "attachments: " + string.Join(", ", attachments.Select(a => $"{a.FileName} ({a.Text.Length} chars)"));
            AppCenter.Write("error", $"{exception.GetType().FullName}: {exception.Message}", properties, extra);
        }
    }

    public class ErrorAttachmentLog
    {
        public string Text { get; private set; }
        public string FileName { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName)
        {
            return new ErrorAttachmentLog { Text = text ?? "", FileName = fileName };
        }
    }
}
