/*
 * Implements the file store over per-application isolated storage. FullPath returns its input
 * unchanged, so every path is relative to the store root. Whole-file reads go through
 * TryReadFileCommon, which returns false for a missing file. Writes go through WriteFileCommon,
 * which creates or truncates the file while holding a static monitor lock shared by all instances.
 * The Open methods hand back raw streams that the caller must dispose, and GetFilesIn and every
 * async method throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading.Tasks;
using SymeFen.Core;
using SymeFen.Core.Interfaces;

namespace SymeFen
{
    public class FileStore : IFileStore
    {
        public Stream OpenRead(string path)
        {
            var fileName = FullPath(path);
            var app = IsolatedStorageFile.GetUserStoreForApplication();
            if(!app.FileExists(fileName))
            {
                // A missing file gives null rather than an exception, so callers must check for
                // null.
                return null;
            }
            return new IsolatedStorageFileStream(fileName, FileMode.Open, FileAccess.Read, app);
        }

        public Stream OpenWrite(string path)
        {
            var fileName = FullPath(path);
            var app = IsolatedStorageFile.GetUserStoreForApplication();
            if (!app.FileExists(fileName))
            {
                // Also returns null for a missing file. Because FileMode.Open does not truncate,
                // bytes past the end of what the caller writes remain in the file.
                return null;
            }
            return new IsolatedStorageFileStream(fileName, FileMode.Open, FileAccess.Write, app);
        }

        public Stream OpenWriteAppend(string path)
        {
            var fileName = FullPath(path);
            var app = IsolatedStorageFile.GetUserStoreForApplication();
            if (!app.FileExists(fileName))
            {
                // A missing file is created, and an existing one is opened with the position at
                // its end.
                return new IsolatedStorageFileStream(fileName, FileMode.CreateNew, FileAccess.Write, app);
            }
            return new IsolatedStorageFileStream(fileName, FileMode.Append, FileAccess.Write, app);
        }

        public bool Exists(string path)
        {
            var fileName = FullPath(path);
            using (var fileStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return fileStore.FileExists(fileName);
            }
        }

        #region IFileStore methods

        public bool FolderExists(string folderPath)
        {
            using (IsolatedStorageFile fileStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return fileStore.DirectoryExists(folderPath);
            }
        }

        public string PathCombine(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        public void EnsureFolderExists(string folderPath)
        {
            // Null or empty paths are ignored, since they name the store root.
            if (string.IsNullOrEmpty(folderPath))
            {
                return;
            }

            string fullFolderPath = FullPath(folderPath);
            using (IsolatedStorageFile fileStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!fileStore.DirectoryExists(fullFolderPath))
                    fileStore.CreateDirectory(fullFolderPath);
            }
        }

        public IEnumerable<string> GetFilesIn(string folderPath)
        {
            throw new NotSupportedException();
        }

        public void DeleteFile(string filePath)
        {
            string fullFilePath = FullPath(filePath);
            using (IsolatedStorageFile fileStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                fileStore.DeleteFile(fullFilePath);
            }
        }

        public void DeleteFolder(string folderPath, bool recursive)
        {
            using (IsolatedStorageFile fileStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (recursive)
                {
                    foreach (var file in fileStore.GetFileNames(Path.Combine(folderPath, "*")))
                        fileStore.DeleteFile(Path.Combine(folderPath, file));
                    foreach (var folder in fileStore.GetDirectoryNames(Path.Combine(folderPath, "*")))
                        DeleteFolder(Path.Combine(folderPath, folder), true);
                }
                fileStore.DeleteDirectory(folderPath);
            }
        }

        /// <summary>
        /// When the file is missing, the result is false and contents is null.
        /// </summary>
        public bool TryReadTextFile(string path, out string contents)
        {
            // Initialize string to return
            string textContents = null;

            // Try to read file contents
            bool readSucceeded = TryReadFileCommon(path, (s) =>
            {
                using (StreamReader sr = new StreamReader(s))
                {
                    textContents = sr.ReadToEnd();
                    sr.Close();
                    sr.Dispose();

                    return true;
                }
            });

            contents = textContents;

            return readSucceeded;
        }

        public bool TryReadBinaryFile(string path, out byte[] contents)
        {
            // Initialize result array
            byte[] fileContent = null;

            bool readSucceeded = TryReadFileCommon(path, (s) =>
            {
                using (var br = new BinaryReader(s))
                {
                    // Prepare array to read data into
                    var data = new byte[s.Length];

                    // Read data then return false if it failed
                    var didRead = br.Read(data, 0, data.Length) == data.Length;
                    // A single Read must return the whole file; a short read makes the method
                    // return false with contents left null.
                    if (!didRead)
                        return false;

                    // Save result and return success
                    fileContent = data;
                    return true;
                }
            });

            contents = fileContent;

            return readSucceeded;
        }

        /// <summary>
        /// The delegate gets an open read stream, and its return value becomes the result. The
        /// stream is closed after it returns, so the delegate must not keep it.
        /// </summary>
        public bool TryReadBinaryFile(string path, Func<Stream, bool> readMethod)
        {
            return TryReadFileCommon(path, (s) =>
            {
                return readMethod(s);
            });
        }

        public void WriteFile(string path, string contents)
        {
            WriteFileCommon(path, (s) =>
            {
                // Writes with StreamWriter's default UTF-8 encoding into a file that
                // WriteFileCommon has already truncated.
                using (StreamWriter sw = new StreamWriter(s))
                {
                    sw.Write(contents);
                    sw.Flush();
                    sw.Close();
                }
            });
        }

        public void WriteFile(string path, IEnumerable<byte> contents)
        {
            WriteFileCommon(path, (s) =>
            {
                using (var bw = new BinaryWriter(s))
                {
                    // The sequence is copied to an array first, so a lazy enumerable is evaluated
                    // exactly once here.
                    bw.Write(contents.ToArray());
                    bw.Flush();
                }
            });
        }

        public void WriteFile(string path, Action<Stream> writeMethod)
        {
            WriteFileCommon(path, (s) =>
            {
                // The delegate gets a fresh, empty read-write stream, and the write lock is held
                // until it returns.
                writeMethod(s);
            });
        }

        public bool TryMove(string from, string to, bool deleteExistingTo)
        {
            try
            {
                var fromFull = FullPath(from);
                var toFull = FullPath(to);
                using (var fs = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Returns false without touching anything when the source file is missing. If
                    // the destination exists, it is deleted only when deleteExistingTo is true,
                    // otherwise the method returns false.
                    if (!fs.FileExists(fromFull))
                        return false;

                    if (fs.FileExists(toFull))
                    {
                        if (deleteExistingTo)
                        {
                            fs.DeleteFile(toFull);
                        }
                        else
                        {
                            return false;
                        }
                    }

                    fs.MoveFile(fromFull, toFull);
                    return true;
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // A thread abort is rethrown, while every other failure during the move is
                // reported as false.
                throw;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string NativePath(string path)
        {
            // Returns the path unchanged, because FullPath does no mapping.
            return FullPath(path);
        }

        public Task<bool> TryReadBinaryFileAsync(string path, Func<Stream, Task<bool>> readMethod)
        {
            throw new NotSupportedException();
        }

        public Task WriteFileAsync(string path, string contents)
        {
            throw new NotSupportedException();
        }

        public Task WriteFileAsync(string path, byte[] contents)
        {
            throw new NotSupportedException();
        }

        public Task WriteFileAsync(string path, IEnumerable<byte> contents)
        {
            throw new NotSupportedException();
        }

        public Task WriteFileAsync(string path, Func<Stream, Task> writeMethod)
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// These fields are static, so every FileStore instance shares one lock and one count, and
        /// writes from different instances are serialized. Monitor is reentrant, so the same thread
        /// can nest writes.
        /// </summary>
        static internal object m_SyncRoot = new object();
        static internal int m_referenceCount = 0;

        /// <summary>
        /// Locks this context during a write. Other tasks wait until it is unlocked.
        /// </summary>
        protected internal void LockContext()
        {
            // The count rises before Enter, so it also includes writers still waiting for the
            // lock.
            System.Threading.Interlocked.Increment(ref m_referenceCount);
            System.Threading.Monitor.Enter(m_SyncRoot);
        }

        /// <summary>
        /// Unlocks this context after an incidence of a task. This allows other tasks to use this context.
        /// </summary>
        protected internal void UnlockContext()
        {
            System.Threading.Interlocked.Decrement(ref m_referenceCount);
            System.Threading.Monitor.Exit(m_SyncRoot);
        }

        /// <summary>
        /// Determines whether this instance is locked.
        /// </summary>
        protected internal bool IsLocked
        {
            // True while any writer holds or waits for the lock. Reads do not take this lock.
            get
            {
                return (m_referenceCount > 0);
            }
        }

        protected string FullPath(string path)
        {
            // TryReadFileCommon, FolderExists and DeleteFolder use the raw path instead. This
            // matches the other methods only as long as FullPath returns its input unchanged.
            return path;
        }

        private void WriteFileCommon(string path, Action<Stream> streamAction)
        {
            // Get full path
            string fullPath = FullPath(path);

            try
            {
                // Lock during write, and open a write stream
                LockContext();
                using (IsolatedStorageFile fileStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // FileMode.Create makes a new file or truncates an existing one, so every
                    // write replaces the whole file. ReadWrite access lets a write delegate read
                    // back what it has written.
                    using (IsolatedStorageFileStream fileStoreStream = new IsolatedStorageFileStream(fullPath, FileMode.Create, FileAccess.ReadWrite, fileStore))
                    {
                        streamAction(fileStoreStream);

                        fileStoreStream.Close();
                    }
                }
            }
            finally
            {
                UnlockContext();
            }
        }

        private bool TryReadFileCommon(string path, Func<Stream, bool> streamAction)
        {
            // Setup to record contents
            var ret = false;

            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!userStore.FileExists(path))
                {
                    // A missing file returns false before the stream action is ever called.
                    return false;
                }

                using (IsolatedStorageFileStream isfs = new IsolatedStorageFileStream(path, FileMode.Open, FileAccess.Read, userStore))
                {
                    // The action's result becomes the method's result, and an exception from the
                    // action propagates after the stream and store are disposed.
                    ret = streamAction(isfs);

                    isfs.Close();
                    isfs.Dispose();
                }

                return ret;
            }
        }
    }
}
