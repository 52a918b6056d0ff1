/*
 * A base for decorator streams that forwards every overridden Stream member straight to the
 * wrapped stream. A subclass changes only what it needs, such as disposal.
 */
using System;
using System.IO;

namespace ElneTia
{
    public abstract class StreamWrapper
        : Stream
    {
        protected StreamWrapper(Stream stream)
        {
            // Every forwarding member dereferences Stream, so a null stream is rejected here
            // rather than later.
            if (stream == null)
                throw new ArgumentNullException("stream");

            this.Stream = stream;
        }

        public override bool CanRead => this.Stream.CanRead;

        public override bool CanSeek => this.Stream.CanSeek;

        public override bool CanWrite => this.Stream.CanWrite;

        public override long Length => this.Stream.Length;

        public override long Position
        {
            get => this.Stream.Position;
            set => this.Stream.Position = value;
        }

        protected Stream Stream { get; }

        /// <summary>
        /// Disposes the wrapped stream only on the explicit Dispose path; a finalizer call with
        /// disposing false leaves it alone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                this.Stream.Dispose();
        }

        public override void Flush() => this.Stream.Flush();

        public override int Read(byte[] buffer, int offset, int count) => this.Stream.Read(buffer, offset, count);

        public override long Seek(long offset, SeekOrigin origin) => this.Stream.Seek(offset, origin);

        public override void SetLength(long value) => this.Stream.SetLength(value);

        public override void Write(byte[] buffer, int offset, int count) => this.Stream.Write(buffer, offset, count);
    }
}
