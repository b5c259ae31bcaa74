using System;

namespace LORBEREL.Common
{
    /// <summary>
    /// A point in layout coordinates; two points are equal when both coordinates are.
    /// </summary>
    public struct Point : IEquatable<Point>
    {
        private readonly double x;
        private readonly double y;

        public Point(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public double X
        {
            get { return this.x; }
        }

        public double Y
        {
            get { return this.y; }
        }

        public bool Equals(Point other)
        {
            return this.x.Equals(other.x) && this.y.Equals(other.y);
        }

        public override bool Equals(object obj)
        {
            return obj is Point other && this.Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(this.x, this.y);
        }

        public override string ToString()
        {
            return "(" + this.x + ", " + this.y + ")";
        }
    }

    /// <summary>
    /// A width and a height.
    /// </summary>
    public struct Size
    {
        public Size(double width, double height)
        {
            this.Width = width;
            this.Height = height;
        }

        public Size(Size size)
            : this(size.Width, size.Height)
        {
        }

        public double Width { get; set; }

        public double Height { get; set; }

        /// <summary>
        /// The X offset that centres this size in the given width.
        /// </summary>
        public double CenterInStableWidth(double width)
        {
            return (width - this.Width) / 2;
        }

        public override string ToString()
        {
            return this.Width + " x " + this.Height;
        }
    }

    /// <summary>
    /// A rectangle given by its top-left corner and its size.
    /// </summary>
    public struct Rectangle
    {
        public Rectangle(Point position, Size size)
        {
            this.Position = position;
            this.Size = size;
        }

        public Point Position { get; set; }

        public Size Size { get; set; }
    }

    /// <summary>
    /// A span of time from Start to End, both included.
    /// </summary>
    public class DateTimeRange
    {
        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public bool IsInRange(DateTime date)
        {
            return this.Start <= date && date <= this.End;
        }
    }
}
