using System;
using GalaSoft.MvvmLight.Ioc;
using SymeFen.Core.Interfaces;

namespace SymeFen.Core.Logging
{
    /// <summary>
    /// Writes trace entries through the registered IEventLogWriter
    /// </summary>
    public class LogManager : ILogManager
    {
        private IEventLogWriter _eventLogWriter;

        /// <summary>
        /// Identifies this run of the app in every log entry
        /// </summary>
        public static Guid SessionId { get; } = Guid.NewGuid();

        public IEventLogWriter EventLogWriter => _eventLogWriter ?? (_eventLogWriter = SimpleIoc.Default.GetInstance<IEventLogWriter>());

        public void Trace(EventLogEntry entry)
        {
            entry.TimeWritten = DateTime.Now;
            EventLogWriter.WriteEntryToLog(entry);
        }

        public void Trace(string message)
        {
            Trace(message, EventLogEntryType.Information, string.Empty);
        }

        public void Trace(string message, params object[] values)
        {
            Trace(Format(message, values), EventLogEntryType.Information, string.Empty);
        }

        public void Trace(string message, EventLogEntryType entryType)
        {
            Trace(message, entryType, string.Empty);
        }

        public void Trace(string message, EventLogEntryType entryType, string eventData)
        {
            Write(message, entryType, eventData, false);
        }

        public void Trace(string message, EventLogEntryType entryType, params object[] values)
        {
            Trace(Format(message, values), entryType, string.Empty);
        }

        public void TraceDebug(string message)
        {
            Trace(message, EventLogEntryType.Debug, string.Empty);
        }

        public void TraceDebug(string message, params object[] values)
        {
            Trace(Format(message, values), EventLogEntryType.Debug, string.Empty);
        }

        public void TraceError(Exception e)
        {
            TraceError(e.Message, e, false);
        }

        public void TraceError(string friendlyString, Exception e)
        {
            TraceError(friendlyString, e, false);
        }

        public void TraceError(string friendlyString, Exception e, bool isUnhandled)
        {
            Write(friendlyString, EventLogEntryType.Error, e?.ToString(), isUnhandled);
        }

        public void TraceError(string friendlyString, Exception ex, params object[] values)
        {
            TraceError(Format(friendlyString, values), ex, false);
        }

        private void Write(string message, EventLogEntryType entryType, string eventData, bool isUnhandled)
        {
            try
            {
                Trace(new EventLogEntry
                {
                    Message = message ?? string.Empty,
                    EventLogEntryType = entryType,
                    EventData = eventData ?? string.Empty,
                    IsUnhandled = isUnhandled
                });
            }
            catch (Exception)
            {
                // a failing log must not take the app down
            }
        }

        private static string Format(string message, object[] values)
        {
            if (values == null || values.Length == 0)
            {
                return message;
            }

            try
            {
                return string.Format(message, values);
            }
            catch (FormatException)
            {
                return message + " " + string.Join(", ", values);
            }
        }
    }
}
