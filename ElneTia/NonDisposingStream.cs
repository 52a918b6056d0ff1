/*
 * Wraps a stream and makes disposing the wrapper leave the wrapped stream open.
 */
using System.IO;

namespace ElneTia
{
    public class NonDisposingStream
        : StreamWrapper
    {
        public NonDisposingStream(Stream stream)
            : base(stream)
        {
        }

        protected override void Dispose(bool disposing)
        {
            // Do nothing.
        }
    }
}
