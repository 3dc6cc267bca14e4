/*
 * Contract for path-based file storage: checking, listing, moving and deleting files and folders,
 * and reading and writing them. Reads and writes come as raw streams, as callbacks that receive a
 * stream, as whole byte or string contents, and in async forms. The Try-prefixed members return a
 * bool alongside or in place of the content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace SymeFen.Core.Interfaces
{
    public interface IFileStore
    {
        string NativePath(string path);

        void DeleteFile(string filePath);

        void DeleteFolder(string folderPath, bool recursive);

        bool Exists(string path);

        bool FolderExists(string folderPath);

        IEnumerable<string> GetFilesIn(string folderPath);

        bool TryMove(string from, string to, bool deleteExistingTo);

        bool TryReadBinaryFile(string path, out byte[] contents);

        bool TryReadBinaryFile(string path, Func<Stream, bool> readMethod);

        Task<bool> TryReadBinaryFileAsync(string path, Func<Stream, Task<bool>> readMethod);

        bool TryReadTextFile(string path, out string contents);

        void EnsureFolderExists(string folderPath);

        Stream OpenRead(string path);

        Stream OpenWrite(string path);

        Stream OpenWriteAppend(string path);

        void WriteFile(string path, Action<Stream> writeMethod);

        void WriteFile(string path, IEnumerable<byte> contents);

        void WriteFile(string path, string contents);

        Task WriteFileAsync(string path, Func<Stream, Task> writeMethod);

        Task WriteFileAsync(string path, byte[] contents);

        Task WriteFileAsync(string path, IEnumerable<byte> contents);

        Task WriteFileAsync(string path, string contents);

        /// <summary>
        /// Joins two path parts through the store, so callers need no separator of their own.
        /// </summary>
        string PathCombine(string path1, string path2);
    }
}
