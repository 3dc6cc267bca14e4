using System;
using SymeFen.Core.Logging;

namespace SymeFen.Core.Interfaces
{
    public interface ILogManager
    {
        /// <summary>
        /// Writes log information to the device log
        /// </summary>
        IEventLogWriter EventLogWriter { get; }

        /// <summary>
        /// Trace the given log entry
        /// </summary>
        /// <param name="entry">Log entry to record</param>
        void Trace(EventLogEntry entry);

        /// <summary>
        /// Trace the given message string
        /// </summary>
        /// <param name="message">String to record</param>
        void Trace(string message);

        /// <summary>
        /// Trace the given messages string
        /// </summary>
        /// <param name="message">String to record</param>
        /// <param name="values">the values to the given string</param>
        void Trace(string message, params object[] values);

        /// <summary>
        /// Trace the given message string with a specific entry type
        /// </summary>
        /// <param name="message">String to record</param>
        /// <param name="entryType">Type of entry</param>
        void Trace(string message, EventLogEntryType entryType);

        /// <summary>
        /// Trace the given message string with a specific entry type
        /// </summary>
        /// <param name="message">String to record</param>
        /// <param name="entryType">Type of entry</param>
        /// <param name="eventData">Associated data</param>
        void Trace(string message, EventLogEntryType entryType, string eventData);

        /// <summary>
        /// Trace the given message string with a specific entry type and arguments
        /// </summary>
        /// <param name="message">Message to log</param>
        /// <param name="entryType">Type of entry to log</param>
        /// <param name="values">Values to include in the log message</param>
        void Trace(string message, EventLogEntryType entryType, params object[] values);

        /// <summary>
        /// Record a debug trace message
        /// </summary>
        /// <param name="message">Message to record</param>
        void TraceDebug(string message);

        /// <summary>
        /// Record a debug trace message
        /// </summary>
        /// <param name="message">Message to record</param>
        /// <param name="values">Values to fill in the message string with</param>
        void TraceDebug(string message, params object[] values);

        /// <summary>
        /// Record an error using an exception
        /// </summary>
        /// <param name="e">Exception to take the error message from</param>>
        void TraceError(Exception e);

        /// <summary>
        /// Record an error using an exception and an associated string
        /// </summary>
        /// <param name="friendlyString">A descriptive string for the error</param>
        /// <param name="e">Exception to take the particular error message from</param>
        void TraceError(string friendlyString, Exception e);

        /// <summary>
        /// Record an error using an exception and an associated string
        /// </summary>
        /// <param name="friendlyString">A descriptive string for the error</param>
        /// <param name="e">Exception to take the particular error message from</param>
        /// <param name="isUnhandled">If this is an unhandled exception</param>
        void TraceError(string friendlyString, Exception e, bool isUnhandled);

        /// <summary>
        /// Record an error using an exception and an associated string with log values
        /// </summary>
        /// <param name="friendlyString">A descriptive string for the error</param>
        /// <param name="ex">Exception to take the particular error message from</param>
        /// <param name="values">Values to add into the log string</param>
        void TraceError(string friendlyString, Exception ex, params object[] values);
    }
}
