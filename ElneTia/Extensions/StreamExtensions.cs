/*
 * Reads a stream as lines, naive comma-split rows, a byte array of bounded length, all bytes or a
 * single string.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ElneTia.Extensions {
    public static class StreamExtensions {

        /// <summary>
        /// Splits on every comma with no handling of quotes, so a quoted field that contains a
        /// comma becomes several cells.
        /// </summary>
        public static IEnumerable<string[]> AsCsv( this Stream stream ) {
            return stream.AsLines().Select( l => l.Split( ',' ) );
        }

        /// <summary>
        /// Lazy: the reader is created on first enumeration. Disposing the StreamReader at the end
        /// also closes the stream, so the result can be enumerated only once.
        /// </summary>
        public static IEnumerable<string> AsLines( this Stream stream ) {
            using ( StreamReader reader = new StreamReader( stream ) ) {
                string line;
                while ( ( line = reader.ReadLine() ) != null ) {
                    yield return line;
                }
            }
        }

        /// <summary>
        /// Makes one Read call, which may return fewer bytes than asked for even before the end.
        /// The array is trimmed to the count actually read, so asking for 100 with 40 available
        /// gives 40 bytes.
        /// </summary>
        public static byte[] Read( this Stream stream, int length ) {
            byte[] buffer = new byte[length];
            int readCount = stream.Read( buffer, 0, buffer.Length );
            if ( readCount < buffer.Length ) {
                System.Array.Resize( ref buffer, readCount );
            }
            return buffer;
        }

        /// <summary>
        /// Copies in 16 KB chunks until Read returns 0. The source stream is left open.
        /// </summary>
        public static byte[] ReadAllBytes( this Stream stream ) {
            using ( MemoryStream memoryStream = new MemoryStream() ) {
                byte[] buffer = new byte[0x4000];
                int bytesRead;
                while ( ( bytesRead = stream.Read( buffer, 0, buffer.Length ) ) > 0 ) {
                    memoryStream.Write( buffer, 0, bytesRead );
                }
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Closes the stream along with the reader.
        /// </summary>
        public static string ReadToEnd( this Stream stream ) {
            using ( StreamReader reader = new StreamReader( stream ) ) {
                return reader.ReadToEnd();
            }
        }

    }
}
