using SymeFen.Core.Logging;

namespace SymeFen.Core.Interfaces
{
    /// <summary>
    /// Defines a write that is responsible for getting log data stored in a platform
    /// </summary>
    public interface IEventLogWriter
    {
        /// <summary>
        /// Deletes the log file from the device
        /// </summary>
        void DeleteLog();

        /// <summary>
        /// Returns the log file path
        /// </summary>
        string LogFilePath { get; }

        /// <summary>
        /// Return the current log file size
        /// </summary>
        long LogFileSize { get; }

        /// <summary>
        /// Read all content from the log file
        /// </summary>
        /// <returns></returns>
        byte[] ReadLogData();

        /// <summary>
        /// Write a log entry to the log
        /// </summary>
        /// <param name="entry">Entry to write</param>
        void WriteEntryToLog(EventLogEntry entry);
    }
}
