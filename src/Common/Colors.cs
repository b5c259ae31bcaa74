/*
 * Holds a colour as alpha, red, green and blue bytes, and a brush that wraps one colour. Explicit
 * operators convert in both directions.
 */
namespace LORBEREL.Common
{
    /// <summary>
    /// An ARGB colour.
    /// </summary>
    public struct Color
    {
        public Color(byte a, byte r, byte g, byte b)
        {
            this.A = a;
            this.R = r;
            this.G = g;
            this.B = b;
        }

        /// <summary>
        /// Copies the four channels through the main constructor.
        /// </summary>
        public Color(Color color)
            : this(color.A, color.R, color.G, color.B)
        {
        }

        public byte A { get; }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        /// <summary>
        /// The brush's Color is the same struct value, so converting back gives equal channels.
        /// </summary>
        public static explicit operator SolidColorBrush(Color color)
        {
            return new SolidColorBrush(color);
        }
    }

    /// <summary>
    /// A brush that paints with one colour.
    /// </summary>
    public class SolidColorBrush
    {
        public SolidColorBrush(Color color)
        {
            this.Color = color;
        }

        public Color Color { get; }

        public static explicit operator Color(SolidColorBrush brush)
        {
            return brush.Color;
        }
    }
}
