/*
 * Immutable image dimensions made of a logical width and height plus an integer scale; ActualWidth
 * and ActualHeight multiply by the scale. Two sizes are equal only when all three fields match. A
 * size prints as "WxH", with an "@Nx" suffix only when the scale exceeds 1, and the one-argument
 * Parse reads that form back. ToParameters wraps the size together with a file extension.
 */
using System;

namespace ElneTia.Shared.Services.Services
{
    public struct ImageSize : IEquatable<ImageSize>
    {
        /// <summary>
        /// Only width and height are validated and must be positive; the scale is stored as given.
        /// </summary>
        public ImageSize(int width, int height, int scale = 1)
        {
            if (width <= 0)
            {
                throw new ArgumentException("Width must be positive", "width");
            }
            if (height <= 0)
            {
                throw new ArgumentException("Height must be positive", "height");
            }

            Width = width;
            Height = height;
            Scale = scale;
        }

        public readonly int Height; // always the logical height passed in via ctor
        public readonly int Width; // always the logical width passed in via ctor
        public readonly int Scale; // defaults to 1

        /// <summary>
        /// For example, 100x50 at scale 2 has an actual size of 200x100.
        /// </summary>
        public int ActualHeight => Height * Scale;
        public int ActualWidth => Width * Scale;

        /// <summary>
        /// Returns a new value with the same logical size; this instance is unchanged.
        /// </summary>
        public ImageSize AtScale(int scale)
        {
            return new ImageSize(Width, Height, scale);
        }

        private static readonly string FullName = typeof (ImageSize).FullName;

        #region Equality implementation

        public bool Equals(ImageSize other)
        {
            return Width == other.Width && Height == other.Height && Scale == other.Scale;
        }

        public override bool Equals(object obj)
        {
            return obj is ImageSize && Equals((ImageSize) obj);
        }

        /// <summary>
        /// Hashes the ToString text XORed with the type name's hash; sizes that are equal print the
        /// same text, so they hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode() ^ FullName.GetHashCode();
        }

        #endregion

        public ImageParameters ToParameters(string extension = "png")
        {
            return new ImageParameters(this, extension);
        }

        public override string ToString()
        {
            // A null suffix formats as empty, so scale 1 prints "100x50" and scale 2 prints
            // "100x50@2x".
            var scaleSuffix = Scale > 1 ? string.Format("@{0}x", Scale) : null;

            return string.Format("{0}x{1}{2}", Width, Height, scaleSuffix);
        }

        /// <summary>
        /// Accepts only "WxH", ignoring case, and takes the scale from the argument; input such as
        /// "100x50@2" fails because its height does not parse. A non-positive width or height
        /// throws from the constructor.
        /// </summary>
        public static ImageSize Parse(string s, int scale)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                throw new ArgumentNullException("s");
            }
            s = s.ToLowerInvariant();
            var parts = s.Split('x');
            if (parts.Length != 2)
            {
                throw new FormatException("\"" + s +
                                          "\" is not a valid string representation of an ImageSize");
            }
            int width;
            if (!int.TryParse(parts[0], out width))
            {
                throw new FormatException("\"" + s +
                                          "\" is not a valid string representation of an ImageSize");
            }
            int height;
            if (!int.TryParse(parts[1], out height))
            {
                throw new FormatException("\"" + s +
                                          "\" is not a valid string representation of an ImageSize");
            }

            return new ImageSize(width, height, scale);
        }

        /// <summary>
        /// Accepts "WxH", "WxH@N" and "WxH@Nx", which is the form ToString produces.
        /// </summary>
        public static ImageSize Parse(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                throw new ArgumentNullException("s");
            }
            s = s.ToLowerInvariant();
            // Drops one trailing x, so "100x50@2x" becomes "100x50@2" before splitting.
            if (s.EndsWith("x"))
            {
                s = s.Substring(0, s.Length - 1);
            }
            var sizes = s.Split('x');
            if (sizes.Length != 2)
            {
                throw new FormatException("\"" + s +
                                          "\" is not a valid string representation of an ImageSize");
            }
            int width;
            if (!int.TryParse(sizes[0], out width))
            {
                throw new FormatException("\"" + s +
                                          "\" is not a valid string representation of an ImageSize");
            }
            // Splits the height part on '@': one piece means scale 1, two pieces give an explicit
            // scale, and more is an error. For example, "50@2" gives height 50 and scale 2.
            var scales = sizes[1].Split('@');
            if (scales.Length > 2)
            {
                throw new FormatException("\"" + s +
                                          "\" is not a valid string representation of an ImageSize");
            }
            int height;
            if (!int.TryParse(scales[0], out height))
            {
                throw new FormatException("\"" + s +
                                          "\" is not a valid string representation of an ImageSize");
            }
            if (scales.Length == 1)
            {
                return new ImageSize(width, height);
            }
            int scale;
            if (!int.TryParse(scales[1], out scale))
            {
                throw new FormatException("\"" + s +
                                          "\" is not a valid string representation of an ImageSize");
            }

            return new ImageSize(width, height, scale);
        }
    }
}
