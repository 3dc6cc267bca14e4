/*
 * Sends usage events and error reports to App Center Analytics and Crashes. Every payload is built
 * in two merges: GetProperties combines one primary property with caller metadata, then
 * AddGlobalEventProperties lays that over a copy of the process-wide custom properties, so caller
 * values win. API timing is split across two calls: ApiCallStart returns a running TrackHandle,
 * and ApiCallEnd stops it and reports a coarse duration bucket in an event named after the last
 * URI segment. Navigation, checkpoints, sessions and device registration are also traced through
 * the ILogManager, which is resolved lazily.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AppCenter.Analytics;
using SymeFen.Core.Interfaces;
using Microsoft.AppCenter;
using SymeFen;
using Microsoft.AppCenter.Crashes;
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;
using SymeFen.Core.Logging;

namespace Symefen.Mobile.Analytics
{
    public class AppCenterAnalyticsService : IAnalyticsService
    {
        /// <summary>
        /// Properties added to every event and error, such as the DeviceId set by RegisterDevice.
        /// They persist until ClearCustomEventProperties runs, and SetCustomEventProperty recreates
        /// the dictionary if it is null.
        /// </summary>
        private Dictionary<string, string> _globalEventProperties = new Dictionary<string, string>();

        #region LogManager

        private ILogManager _logManager;
        private ILogManager LogManager
        {
            // The logger is resolved from SimpleIoc on first use, so ILogManager must be
            // registered before the first traced call, not before construction.
            get { return _logManager ?? (_logManager = SimpleIoc.Default.GetInstance<ILogManager>()); }
        }
        #endregion


        public void ApiCallEnd(ITrackHandle id, string uri, string httpMethod, string responseData = null, Dictionary<string, string> metaData = null)
        {
            var endpoint = uri.Split('/').Last();
            // Stop must come before reading Elapsed, because TrackHandle reports zero while its
            // stopwatch is running. The handle must have been started (as ApiCallStart does), or
            // Stop dereferences a null stopwatch.
            id.Stop();
            // The duration goes under the key "Timing", for example 1.7 s becomes "1.5s-2s". A
            // metadata entry with the key "Timing" would replace it.
            var props = GetProperties("Timing", GetTimingRange(id.Elapsed.TotalSeconds), metaData);
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent($"API_{endpoint}", AddGlobalEventProperties(props));
        }

        public void SetCustomEventProperty(string key, string val)
        {
            if (_globalEventProperties == null)
            {
                _globalEventProperties = new Dictionary<string, string>();
            }
            _globalEventProperties[key] = val;
        }

        public void ClearCustomEventProperties()
        {
            _globalEventProperties?.Clear();
        }

        public ITrackHandle ApiCallStart(string uri, string httpMethod, string postData = null, Dictionary<string, string> metaData = null)
        {
            // Only traces the start. The returned handle is already running, and the caller must
            // pass it back to ApiCallEnd for anything to be reported.
            LogManager.Trace($"Api call start to {uri}", EventLogEntryType.ApiAccessStart, string.Empty);
            var handle = new TrackHandle();
            handle.Start();

            return handle;
        }

        public void Checkpoint(string name, Dictionary<string, string> metaData = null)
        {
            // Null metadata serializes to the JSON text "null" in the trace.
            LogManager.Trace($"Checkpoint hit for {name}", EventLogEntryType.Checkpoint, JsonConvert.SerializeObject(metaData));
            // The checkpoint name is both the event name and the "name" property.
            var prps = GetProperties("name", name, metaData);
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(name, AddGlobalEventProperties(prps));
        }
        
        public void NavigatinFromPage(string pageName, Dictionary<string, string> metaData = null)
        {
            LogManager.Trace($"Navigating from page {pageName}", EventLogEntryType.NavigateFromPage, metaData);
            var props = GetProperties("pageName", pageName, metaData);
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("NavigateFromPage", AddGlobalEventProperties(props));
        }

        public void NavigatinToPage(string pageName, Dictionary<string, string> metaData = null)
        {
            LogManager.Trace($"Navigating to page {pageName}", EventLogEntryType.NavigateToPage, metaData);
            var props = GetProperties("pageName", pageName, metaData);
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("NavigateToPage", AddGlobalEventProperties(props));
        }

        public void RegisterDevice()
        {
            // DeviceInfo must already be registered in SimpleIoc, otherwise GetInstance fails
            // here.
            var devInfo = SimpleIoc.Default.GetInstance<DeviceInfo>();
            LogManager.Trace($"RegisterDevice", EventLogEntryType.RegisterDevice, JsonConvert.SerializeObject(devInfo));

            // From here on, every event and error carries the device's unique id under "DeviceId"
            // until the custom properties are cleared.
            SetCustomEventProperty("DeviceId", SimpleIoc.Default.GetInstance<DeviceInfo>().DeviceUniqueId);
        }

        public void StartSession(Action platformCallback)
        {
            LogManager.Trace("Start Session", EventLogEntryType.SessionStart);
            // The platform callback runs synchronously after the trace, and any exception it
            // throws reaches the caller.
            platformCallback();
        }

        public void TrackException(string message, Exception e, Dictionary<string, string> metaData = null)
        {
            // The analytics event is sent first, so the message and stack traces are recorded even
            // if the Crashes report below fails.
            LogExceptionAsEvent(message, e, metaData);
            try
            {
                // Reference loops are skipped, and each member that throws while being read is
                // marked handled. The serializer then omits that member instead of aborting the
                // whole attachment.
                var exceptionJson = JsonConvert.SerializeObject(e, Formatting.None, new JsonSerializerSettings
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    Error = (o, ev) => { ev.ErrorContext.Handled = true; }
                });
                Crashes.TrackError(e, AddGlobalEventProperties(metaData), ErrorAttachmentLog.AttachmentWithText(exceptionJson, "Exception"));
            }
            catch (Exception exce)
            {
                // If building the attachment fails, the serialization failure and the original
                // exception are both reported, without an attachment.
                Crashes.TrackError(exce, AddGlobalEventProperties(metaData));
                Crashes.TrackError(e, AddGlobalEventProperties(metaData));
            }
        }

        private void LogExceptionAsEvent(string message, Exception e, Dictionary<string, string> metaData = null)
        {
            // Uses Add rather than the indexer, so metadata that already contains
            // "ExceptionMessage", "StackTrace" or an "InnerException…" key makes Add throw an
            // ArgumentException.
            var props = GetProperties("CustomMessage", message, metaData);
            props.Add("ExceptionMessage", e.Message);
            props.Add("StackTrace", e.StackTrace);
            var innerException = e.InnerException;
            // Inner exceptions are numbered from zero outward: the direct inner exception is
            // "InnerExceptionMessage0", its inner one "InnerExceptionMessage1", and so on.
            var count = 0;
            while (innerException != null)
            {
                props.Add($"InnerExceptionMessage{count}", innerException.Message);
                props.Add($"InnerStackTrace{count}", innerException.StackTrace);
                innerException = innerException.InnerException;
                count = count + 1;
            }

            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Exception", AddGlobalEventProperties(props));
        }

        private Dictionary<string, string> GetProperties(string propertyName, string propertyValue, Dictionary<string, string> metaData)
        {
            // The primary property goes in first, so a metadata entry with the same key overwrites
            // it.
            var props = new Dictionary<string, string> { { propertyName, propertyValue } };
            if (metaData != null)
            {
                foreach (var item in metaData)
                {
                    props[item.Key] = item.Value;
                }
            }

            return props;
        }
        
        /// <summary>
        /// The tests run from the largest threshold down and the first match wins. Exactly 10 s
        /// falls into "5s-10s" because only the first test is strict, 0.3 s returns ".1s-5s", and
        /// anything under 0.1 s returns "&lt;.1s". The labels are sent exactly as written.
        /// </summary>
        private string GetTimingRange(double seconds)
        {
            if (seconds > 10)
            {
                return ">10s";
            }
            if (seconds >= 5)
            {
                return "5s-10s";
            }
            if (seconds >= 4)
            {
                return "4s-5s";
            }
            if (seconds >= 3)
            {
                return "3s-4s";
            }
            if (seconds >= 2)
            {
                return "2s-3s";
            }
            if (seconds >= 1.5)
            {
                return "1.5s-2s";
            }
            if (seconds >= 1)
            {
                return "1s-1.5s";
            }
            if (seconds >= .5)
            {
                return "0.5s-1ss";
            }
            if (seconds >= 0.1)
            {
                return ".1s-.5s";
            }
            return "<.1s";
        }

        private Dictionary<string, string> AddGlobalEventProperties(Dictionary<string, string> metaData)
        {
            // Copies the globals so per-event metadata never changes the shared dictionary. With
            // globals {DeviceId: A} and metadata {DeviceId: B}, the event carries B.
            var props = new Dictionary<string, string>(_globalEventProperties);
            if(metaData != null)
            {
                foreach (var item in metaData)
                {
                    props[item.Key] = item.Value;
                }
            }
            return props;
        }
    }
}
