/*
 * Base for device log recorders: subclasses pass formatted text lines to Append, which queues them
 * in a dataflow buffer, and a background loop started in the constructor writes them in batches. A
 * batch opens a log file on first use, writes the network type byte before the file's first batch,
 * notifies the recording notifier of each line, appends the lines and rolls over to a new file
 * once the size limit is reached. A semaphore keeps batch writes and StartNew from overlapping,
 * and a lock guards the file switch. Dispose, or the FileStore reporting itself disposed, sets a
 * halt flag that stops queuing and ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using JetBrains.Annotations;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Devices.Studio
{
    public abstract class AbstractDeviceStudioFileRecorder : IDeviceFileRecorder, ILogFileManager
    {
        /// <summary>
        /// Compared with FileStore.GetLength only after a batch is written, so a file can pass this
        /// size by up to one batch before rollover.
        /// </summary>
        private const int MaxLogFileSize = 5000000;
        protected const string Extension = ".log";
        private readonly BufferBlock<string> _block = new BufferBlock<string>();
        private readonly object _sync = new object();
        private readonly SemaphoreSlim _writeGate = new SemaphoreSlim(1, 1);
        private bool _halt;
        /// <summary>
        /// Cleared whenever a new file is started so the next batch writes the network type into
        /// it.
        /// </summary>
        private bool _wroteNetworkType;

        protected AbstractDeviceStudioFileRecorder([NotNull] IFileStore fileStore, [NotNull] IFileLogger logger, IRecordingNotifier notifier)
        {
            FileStore = fileStore ?? throw new ArgumentNullException(nameof(fileStore));
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
            Notifier = notifier ?? throw new ArgumentNullException(nameof(notifier));

            // The async lambda makes StartNew return a task that completes at the first await, so
            // the loop runs unobserved; it polls every 100 ms while the buffer is empty.
            Task.Factory.StartNew(async () =>
            {
                while (_halt == false)
                {
                    await FlushToFile();
                }
            }).DoNotAwait();
        }

        public string CurrentLogFileId { get; private set; }

        protected IFileLogger Logger { get; }

        protected IRecordingNotifier Notifier { get; }

        protected abstract string Container { get; }

        protected abstract string LogType { get; }

        protected abstract NetworkType NetworkType { get; }

        private string CurrentPartition { get; set; }

        private IFileId FileId { get; set; }

        private IFileStore FileStore { get; }

        protected abstract string Prefix { get; }

        ~AbstractDeviceStudioFileRecorder()
        {
            Dispose(false);
        }

        /// <summary>
        /// Hex without separators, e.g. {0x0A, 0xFF} gives "0AFF".
        /// </summary>
        protected virtual string Format(params byte[] content)
        {
            return Bytes.Print(content, 16, string.Empty);
        }

        /// <summary>
        /// Each array printed as joined hex, arrays separated by commas: {{1,2},{3}} gives
        /// "0102,03".
        /// </summary>
        protected virtual string FormatArray(List<byte[]> content)
        {
            return Bytes.Print(content, 16, ",");
        }

        private async Task FlushToFile()
        {
            IList<string> items;
            if (_block.TryReceiveAll(out items) == false)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(100));
                return;
            }

            await _writeGate.WaitAsync();
            try
            {
                lock (_sync)
                {
                    // No file exists until the first batch, so a recorder that never logs creates
                    // none.
                    if (this.FileId == null)
                    {
                        StartNewInternal();
                    }

                    if (_wroteNetworkType == false)
                    {
                        _wroteNetworkType = true;
                        FileStore.AppendLineAndLeaveStreamOpen(this.FileId, Bytes.Print((byte)NetworkType, 16));
                        Logger.WriteLine("Supplemental log opened: " + this.FileId.Id, GetType().Name);
                    }
                }

                var builder = new StringBuilder();
                foreach (var item in items)
                {
                    Notifier.Notify(this.NetworkType, item);
                    builder.AppendLine(item);
                }

                await FileStore.AppendAndLeaveStreamOpenAsync(this.FileId, builder.ToString());
                CheckForMaximumFileSize();
            }
            catch (ObjectDisposedException ode) when (ode.ObjectName == "FileStore")
            {
                _halt = true;
            }
            catch
            {
            }
            finally
            {
                _writeGate.Release();
            }
        }

        protected void Append(string line)
        {
            // After halt, lines are dropped rather than queued.
            if (_halt)
            {
                return;
            }

            _block.SendAsync(line);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing only stops the loop and queuing; the open log stream is not closed here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _halt = true;
            }
        }

        protected virtual byte[] Timestamp()
        {
            // Current UTC ticks as 8 bytes, reversed on big-endian machines so the logged order is
            // little-endian everywhere.
            var ticks = BitConverter.GetBytes(DateTime.UtcNow.Ticks);
            if (BitConverter.IsLittleEndian == false)
                Array.Reverse(ticks);
            return ticks;
        }

        private void CheckForMaximumFileSize()
        {
            if (FileStore.GetLength(FileId) < MaxLogFileSize)
                return;

            StartNewInternal();
        }

        /// <summary>
        /// Also sets CurrentLogFileId. With prefix "ant", ticks 123 and partition "p1" the id is
        /// "ant_123" and the name "ant_123_p1.log".
        /// </summary>
        private string CreateName()
        {
            CurrentLogFileId = $"{Prefix}_{DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture)}";
            var builder = new StringBuilder(CurrentLogFileId);
            if (string.IsNullOrWhiteSpace(CurrentPartition) == false)
                builder.Append('_').Append(CurrentPartition);
            return builder.Append(Extension).ToString();
        }

        public LogFileInfo[] GetCompleteLogs()
        {
            // Lists finished logs of this recorder, leaving out the file currently being written.
            return FileStore.GetFiles(Container)
                            .Where(x => x.Name != FileId?.Name
                                        && x.Name.StartsWith(Prefix) 
                                        && x.Name.EndsWith(Extension))
                            .Select(x =>
                            {
                                var (id, partition) = ParseName(x);
                                return new LogFileInfo(x, id, partition, LogType);
                            })
                            .ToArray();
        }

        /// <summary>
        /// Reverses CreateName: "ant_123_p1.log" loses ".log", then the prefix and its underscore,
        /// and "123_p1" splits at the first underscore into id "123" and partition "p1"; with no
        /// underscore the partition is null.
        /// </summary>
        private (string, string) ParseName(IFileId fileId)
        {
            var name = fileId.Name.Replace(Extension, string.Empty);
            if (name.StartsWith(Prefix))
                name = name.Substring(Prefix.Length + 1);
            var i = name.IndexOf('_');
            var partitionId = i > -1 ? name.Substring(i + 1) : null;
            name = i > -1 ? name.Substring(0, i) : name;
            return (name, partitionId);
        }

        public void StartNew(string partition = null)
        {
            // Waits synchronously for any batch being written, so the switch never happens
            // mid-write.
            _writeGate.Wait();
            try
            {
                this.CurrentPartition = partition;
                StartNewInternal();
            }
            finally
            {
                _writeGate.Release();
            }
        }

        /// <summary>
        /// Callers must hold the write gate. The old and new files are cross-linked with
        /// continuation lines, and the old file is closed even if writing those lines fails.
        /// </summary>
        private void StartNewInternal()
        {
            IFileId previousFileId = this.FileId;
            try
            {
                lock (_sync)
                {
                    this.FileId = new FileId(Container, CreateName());
                    _wroteNetworkType = false;

                    if (previousFileId != null)
                    {
                        FileStore.AppendLineAndLeaveStreamOpen(previousFileId, "Continuing in: " + this.FileId.Id);
                        FileStore.AppendLineAndLeaveStreamOpen(this.FileId, "Continued from: " + previousFileId.Id);
                    }
                }
            }
            finally
            {
                if (previousFileId != null)
                {
                    FileStore.Close(previousFileId);
                    Logger.WriteLine("Supplemental log closed: " + previousFileId.Id, GetType().Name);
                }
            }
        }
    }
}
