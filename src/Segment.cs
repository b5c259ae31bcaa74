using System;
using LORBEREL.Common;
using LORBEREL.Common.Dom;

namespace LORBEREL.Core.Visuals
{
    /// <summary>
    /// The segment starts in Point1 and ends in Point2
    /// </summary>
    public class Segment : Visual
    {
        private Point _point2;
        private LineType _lineType;

        public Segment()
        {
        }

        public Point Point1
        {
            get
            {
                return Position;
            }
            set
            {
                Position = value;
            }
        }

        public Point Point2
        {
            get
            {
                return _point2;
            }
            set
            {
                _point2 = value;
            }
        }

        /// <summary>
        /// Updates the second point the same way the position has changed, so that the length of the segment is kept the same 
        /// </summary>
        protected override void HandlePositionChanged(Point oldPosition)
        {
            // Point2 and all children move by the same delta as Point1, which keeps the segment's
            // length and direction.
            double relativePositionX = Point1.X - oldPosition.X;
            double relativePositionY = Point1.Y - oldPosition.Y;
            this.Point2 = new Point(this.Point2.X + relativePositionX, this.Point2.Y + relativePositionY);
            foreach (var item in VisualChildren)
            {
                var childPosition = item.Position;
                item.Position = new Point(childPosition.X + relativePositionX, childPosition.Y + relativePositionY);
            }
        }

        public override string ToString()
        {
            return "Point1 = (" + Point1.X + ", " + Point1.Y + "); Point2 = (" + Point2.X + ", " + Point2.Y + ")";
        }

        /// <summary>
        /// Equality ignores direction, so a segment equals its reverse. Null or any other type is
        /// not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Segment segment &&
                ((Point1.Equals(segment.Point1) &&
                 Point2.Equals(segment.Point2)) ||
                (Point2.Equals(segment.Point1) &&
                 Point1.Equals(segment.Point2))))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches Equals: a segment and its reverse get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Point1.GetHashCode() ^ Point2.GetHashCode();
        }

        /// <summary>
        /// returns the euclidian distance between the two points
        /// </summary>
        public double Length => Math.Sqrt(Math.Pow(Math.Abs(Point1.X - Point2.X), 2) +
                                          Math.Pow(Math.Abs(Point1.Y - Point2.Y), 2));

        /// <summary>
        /// A 0.001 tolerance absorbs rounding from the layout math.
        /// </summary>
        public bool IsVertical => Math.Abs(Point1.X - Point2.X) < 0.001;

        public bool IsHorizontal => Math.Abs(Point1.Y - Point2.Y) < 0.001;

        public double Top => Math.Min(Point1.Y, Point2.Y);

        public double Left => Math.Min(Point1.X, Point2.X);

        public double Height => Math.Abs(Point2.Y - Point1.Y);

        public double Width => Math.Abs(Point2.X - Point1.X);

        public LineType LineType
        {
            get { return _lineType; }
            set { _lineType = value; }
        }
    }
}
