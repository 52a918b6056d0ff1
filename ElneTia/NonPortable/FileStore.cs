/*
 * Stores files under FileHelpers.Root, with one folder per container and one file per name, and
 * resolves each id to a path through PathOf, which creates the folder first. Plain writes open,
 * write and close the file in one call. The append methods instead keep a StreamWriter per id in
 * _openStreams, under its lock, until Close, Delete, Move or Dispose releases it. FileContext
 * binds one id to these methods so a caller can work on a single file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ElneTia.Interfaces;
using ElneTia.NonPortable.Extensions;

namespace ElneTia.NonPortable
{
    /// <summary>
    /// IFileStore over the data folder (FileHelpers.Root): a container is a sub-folder, a name a file in it.
    /// Streams left open by the append methods stay open until Close or Dispose.
    /// </summary>
    public class FileStore : IFileStore
    {
        /// <summary>
        /// Keyed by IFileId.Id, and each writer holds its file open for appending until it is
        /// removed here.
        /// </summary>
        private readonly Dictionary<string, StreamWriter> _openStreams = new Dictionary<string, StreamWriter>();

        /// <summary>
        /// Creating the folder here lets a write go to a container that doesn't exist yet, but
        /// reads, lengths and dates through PathOf create it too.
        /// </summary>
        private static string PathOf(IFileId fileId)
        {
            var path = fileId.ToPath();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        public void Close(IFileId fileId)
        {
            lock (_openStreams)
            {
                // An id with no open writer is ignored, so Close may be called for any file.
                if (_openStreams.TryGetValue(fileId.Id, out var writer))
                {
                    writer.Dispose();
                    _openStreams.Remove(fileId.Id);
                }
            }
        }

        public void Copy(IFileId source, IFileId destination, bool overwrite) => File.Copy(PathOf(source), PathOf(destination), overwrite);

        public void Delete(IFileId fileId)
        {
            // Closing first releases this store's own handle on the file before it is deleted.
            Close(fileId);
            File.Delete(PathOf(fileId));
        }

        public void Move(IFileId source, IFileId destination)
        {
            // Only the source's writer is closed, and PathOf makes the destination folder before
            // the move.
            Close(source);
            File.Move(PathOf(source), PathOf(destination));
        }

        /// <summary>
        /// Uses ToPath rather than PathOf, so checking for a file doesn't create its container
        /// folder.
        /// </summary>
        public bool FileExists(IFileId fileId) => File.Exists(fileId.ToPath());

        public IFileId[] GetFiles(string container, string searchPattern = null)
        {
            var folder = Path.Combine(FileHelpers.Root, container);
            // A missing container yields an empty array and a null pattern matches every file, and
            // the returned ids carry bare file names.
            if (!Directory.Exists(folder))
            {
                return new IFileId[0];
            }
            return Directory.GetFiles(folder, searchPattern ?? "*")
                .Select(path => (IFileId)new FileId(container, Path.GetFileName(path)))
                .ToArray();
        }

        public long GetLength(IFileId fileId) => new FileInfo(PathOf(fileId)).Length;

        public DateTime GetLastUpdated(IFileId fileId) => File.GetLastWriteTimeUtc(PathOf(fileId));

        public async Task<string> WriteAsync(IFileId fileId, Stream contents, bool skipBackup = true)
        {
            // File.Create truncates an existing file, so the stream replaces its contents.
            using (var file = File.Create(PathOf(fileId)))
            {
                await contents.CopyToAsync(file);
            }
            return fileId.Id;
        }

        public string Write(IFileId fileId, string contents, bool skipBackup = true)
        {
            File.WriteAllText(PathOf(fileId), contents);
            return fileId.Id;
        }

        public async Task<string> WriteAsync(IFileId fileId, string contents, bool skipBackup = true)
        {
            await File.WriteAllTextAsync(PathOf(fileId), contents);
            return fileId.Id;
        }

        public string Write(IFileId fileId, byte[] contents, bool skipBackup = true)
        {
            File.WriteAllBytes(PathOf(fileId), contents);
            return fileId.Id;
        }

        public async Task<string> WriteAsync(IFileId fileId, byte[] contents, bool skipBackup = true)
        {
            await File.WriteAllBytesAsync(PathOf(fileId), contents);
            return fileId.Id;
        }

        public string WriteGZip(IFileId fileId, string contents, bool skipBackup = true)
        {
            // The using blocks dispose the GZipStream before the file, so the compressed trailer
            // is written before the file closes.
            using (var file = File.Create(PathOf(fileId)))
            using (var zip = new GZipStream(file, CompressionMode.Compress))
            {
                var bytes = Encoding.UTF8.GetBytes(contents);
                zip.Write(bytes, 0, bytes.Length);
            }
            return fileId.Id;
        }

        public string AppendAndLeaveStreamOpen(IFileId fileId, string content, bool skipBackup = true)
        {
            lock (_openStreams)
            {
                if (!_openStreams.TryGetValue(fileId.Id, out var writer))
                {
                    // FileMode.Append creates a missing file, FileShare.ReadWrite lets ReadStream
                    // open the file while this writer holds it, and AutoFlush puts each write into
                    // the file at once.
                    writer = new StreamWriter(new FileStream(PathOf(fileId), FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) {AutoFlush = true};
                    _openStreams[fileId.Id] = writer;
                }
                writer.Write(content);
            }
            return fileId.Id;
        }

        /// <summary>
        /// Runs synchronously and wraps the result in a completed task.
        /// </summary>
        public Task<string> AppendAndLeaveStreamOpenAsync(IFileId fileId, string content, bool skipBackup = true) =>
            Task.FromResult(AppendAndLeaveStreamOpen(fileId, content, skipBackup));

        public string AppendLineAndLeaveStreamOpen(IFileId fileId, string content, bool skipBackup = true) =>
            AppendAndLeaveStreamOpen(fileId, content + Environment.NewLine, skipBackup);

        public Task<string> AppendLineAndLeaveStreamOpenAsync(IFileId fileId, string content, bool skipBackup = true) =>
            Task.FromResult(AppendLineAndLeaveStreamOpen(fileId, content, skipBackup));

        public string ReadString(IFileId fileId) => Encoding.UTF8.GetString(ReadArray(fileId));

        public byte[] ReadArray(IFileId fileId)
        {
            using (var stream = ReadStream(fileId))
            using (var bytes = new MemoryStream())
            {
                // Reads through ReadStream, so the same sharing applies and the whole file is
                // buffered in memory.
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        /// <summary>
        /// Shares read and write access, so a file still held by an append writer can be read.
        /// </summary>
        public Stream ReadStream(IFileId fileId) => new FileStream(PathOf(fileId), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

        /// <summary>
        /// Splits on CRLF or LF, and a trailing newline leaves an empty last entry, so a, LF, b, LF
        /// gives "a", "b" and "".
        /// </summary>
        public string[] ReadLines(IFileId fileId) => ReadString(fileId).Split(new[] {"\r\n", "\n"}, StringSplitOptions.None);

        public void Invoke(IFileId fileId, Action<IFileContext> action) => action(new FileContext(this, fileId));

        public T Invoke<T>(IFileId fileId, Func<IFileContext, T> func) => func(new FileContext(this, fileId));

        public void Dispose()
        {
            // Closes every writer still open, but the store can keep appending afterwards because
            // each append opens a new writer when its id is missing.
            lock (_openStreams)
            {
                foreach (var writer in _openStreams.Values)
                {
                    writer.Dispose();
                }
                _openStreams.Clear();
            }
        }

        /// <summary>
        /// Each call forwards to the store with the bound id, so it shares the store's open writers
        /// and its folder creation.
        /// </summary>
        private class FileContext : IFileContext
        {
            private readonly FileStore _store;

            public FileContext(FileStore store, IFileId fileId)
            {
                _store = store;
                FileId = fileId;
            }

            public bool Exists => _store.FileExists(FileId);
            public IFileId FileId { get; }
            public long Length => _store.GetLength(FileId);
            public void Delete() => _store.Delete(FileId);
            public byte[] ReadArray() => _store.ReadArray(FileId);
            public string[] ReadLines() => _store.ReadLines(FileId);
            public Stream ReadStream() => _store.ReadStream(FileId);
            public string ReadString() => _store.ReadString(FileId);
            public string Write(byte[] contents, bool skipBackup = true) => _store.Write(FileId, contents, skipBackup);
            public string Write(string contents, bool skipBackup = true) => _store.Write(FileId, contents, skipBackup);
        }
    }
}
