using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using SymeFen.Core.Interfaces;

namespace SymeFen.Core.Logging
{
    /// <summary>
    /// Appends one text line per entry to the log file in isolated storage. When the file grows
    /// past the maximum size, the older half of it is dropped
    /// </summary>
    public class TextEventLogWriter : IEventLogWriter
    {
        private readonly object _syncRoot = new object();
        private readonly long _maxLogSize;

        public TextEventLogWriter(string logPath, long maxLogSize)
        {
            LogFilePath = logPath;
            _maxLogSize = maxLogSize;
        }

        public string LogFilePath { get; }

        public long LogFileSize
        {
            get
            {
                lock (_syncRoot)
                {
                    using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (!store.FileExists(LogFilePath))
                        {
                            return 0;
                        }

                        using (var stream = store.OpenFile(LogFilePath, FileMode.Open, FileAccess.Read))
                        {
                            return stream.Length;
                        }
                    }
                }
            }
        }

        public void DeleteLog()
        {
            lock (_syncRoot)
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (store.FileExists(LogFilePath))
                    {
                        store.DeleteFile(LogFilePath);
                    }
                }
            }
        }

        public byte[] ReadLogData()
        {
            lock (_syncRoot)
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!store.FileExists(LogFilePath))
                    {
                        return new byte[0];
                    }

                    using (var stream = store.OpenFile(LogFilePath, FileMode.Open, FileAccess.Read))
                    using (var data = new MemoryStream())
                    {
                        stream.CopyTo(data);
                        return data.ToArray();
                    }
                }
            }
        }

        public void WriteEntryToLog(EventLogEntry entry)
        {
            var line = string.Format("{0:o}\t{1}\t{2}\t{3}\t{4}{5}",
                entry.TimeGenerated, entry.EventLogEntryType, entry.SessionId, entry.Message, entry.EventData, Environment.NewLine);
            var bytes = Encoding.UTF8.GetBytes(line);

            lock (_syncRoot)
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                using (var stream = store.OpenFile(LogFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    stream.Seek(0, SeekOrigin.End);
                    stream.Write(bytes, 0, bytes.Length);

                    if (stream.Length > _maxLogSize)
                    {
                        // keep the newer half, starting at a whole line
                        var keep = new byte[_maxLogSize / 2];
                        stream.Seek(-keep.Length, SeekOrigin.End);
                        stream.ReadExactly(keep, 0, keep.Length);
                        var start = Array.IndexOf(keep, (byte)'\n') + 1;
                        stream.SetLength(0);
                        stream.Position = 0;
                        stream.Write(keep, start, keep.Length - start);
                    }
                }
            }
        }
    }
}
