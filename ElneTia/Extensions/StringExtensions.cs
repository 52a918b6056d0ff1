/*
 * String helpers for null-tolerant trimming and cutting, length limiting with an optional suffix,
 * an HTML read-more snippet, comma-separated id parsing, whitespace removal, HTML wrapping, Base64
 * and raw byte conversion.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ElneTia.Extensions {
    public static class StringExtensions {

        /// <summary>
        /// Null or whitespace-only input is returned unchanged.
        /// </summary>
        public static string Capitalize( this string @string ) {
            return !String.IsNullOrWhiteSpace( @string )
                ? Char.ToUpper( @string[0] ) + @string.Substring( 1 )
                : @string;
        }

        /// <summary>
        /// Returns the first length characters, or the whole string when it is shorter. A negative
        /// length makes Remove throw.
        /// </summary>
        public static string Left( this string @string, int length, string defaultValue = null ) {
            return @string == null ? defaultValue : length <= @string.Length ? @string.Remove( length ) : @string;
        }

        public static string ReplaceSqlQuotes( this string @string ) {
            return @string.Replace( "'", "''" );
        }

        /// <summary>
        /// Returns the last length characters, or the whole string when it is shorter.
        /// </summary>
        public static string Right( this string @string, int length, string defaultValue = null ) {
            return @string == null ? defaultValue : length <= @string.Length ? @string.Substring( @string.Length - length ) : @string;
        }

        public static string Safe( this string @string ) {
            return @string ?? String.Empty;
        }

        public static string SafeTrim( this string @string ) {
            return @string.Safe().Trim();
        }

        /// <summary>
        /// Null counts as empty. The cut happens only when the text exceeds maxLength plus the
        /// appender's length. "abcdefghij" with 5 and "..." keeps 5 - 3 = 2 characters and gives
        /// "ab...", while "abcdef" is returned untouched. If the kept part is empty, the appender
        /// is not added.
        /// </summary>
        public static string MaxLength( this string value, int maxLength, string appender = "" ) {
            value = value.Safe();

            if (value.Length > maxLength + appender.Length) {

                int lengthMinusAppender = maxLength - appender.Length;
                lengthMinusAppender = lengthMinusAppender < 0 ? 0 : lengthMinusAppender;

                value = value.Substring( 0, lengthMinusAppender );

                if (!String.IsNullOrEmpty( value )) {
                    value += appender;
                }
            }
            return value;
        }

        /// <summary>
        /// Returns two spans: the text cut to maxLength with a "read more" link, and the full text
        /// hidden with a "read less" link. Text within maxLength is returned as it is.
        /// </summary>
        public static string MaxLengthReadMore( this string value, int maxLength ) {

            if (value.Length <= maxLength) {
                return value;
            }

            string shortDesc = value.MaxLength( maxLength, "" );
            shortDesc =
                $"<span class='read-more-desc'>{shortDesc.TrimEnd()}... <a href='#' class='read-more'>read more</a></span>";
            string fullDesc =
                $"<span class='read-more-desc' style='display:none;'>{@value} <br/><a href='#' class='read-more'>read less</a></span>";

            return shortDesc + fullDesc;
        }

        /// <summary>
        /// Each comma-separated entry is trimmed and parsed. An empty entry, as in "1,,2" or a
        /// trailing comma, makes Int32.Parse throw.
        /// </summary>
        public static int[] ParseIds( this string idsString ) {
            return idsString.Split( ',' ).Select( x => Int32.Parse( x.Trim() ) ).ToArray();
        }

        public static Guid[] ParseGuids( this string idsString ) {
            return idsString.Split( ',' ).Select( x => Guid.Parse( x.Trim() ) ).ToArray();
        }

        public static string RemoveAllWhitespace( this string value ) {
            return !String.IsNullOrEmpty( value ) ? Regex.Replace( value, @"\s+", "" ) : value;
        }

        /// <summary>
        /// Adds one stylesheet link per entry when cssFiles is given.
        /// </summary>
        public static string WrapWithHtml( this string value, string[] cssFiles = null ) {
            return cssFiles != null
                ? $"<html><head>{String.Join( "", cssFiles.Select( x => $"<link rel=\"stylesheet\" href=\"{x}\" type=\"text/css\">" ) )}</head><body>{value}</body></html>"
                : $"<html><body>{value}</body></html>";
        }

        /// <summary>
        /// Encodes the text as UTF-8 before Base64, and Base64Decode reverses it.
        /// </summary>
        public static string Base64Encode( this string plainText ) {
            var plainTextBytes = Encoding.UTF8.GetBytes( plainText );
            return Convert.ToBase64String( plainTextBytes );
        }

        public static string Base64Decode( this string base64EncodedData ) {
            var base64EncodedBytes = Convert.FromBase64String( base64EncodedData );
            return Encoding.UTF8.GetString( base64EncodedBytes, 0, base64EncodedBytes.Length );
        }

        /// <summary>
        /// Copies the raw UTF-16 code units, two bytes per character in memory order, so "A" gives
        /// two bytes.
        /// </summary>
        public static byte[] GetBytes( this string str ) {
            var bytes = new byte[str.Length * sizeof( char )];
            System.Buffer.BlockCopy( str.ToCharArray(), 0, bytes, 0, bytes.Length );
            return bytes;
        }

    }
}
