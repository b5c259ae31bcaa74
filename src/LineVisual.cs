/*
 * Models a straight line whose start is the visual's Position and whose end is stored separately.
 * The end point moves with the start, and the line can be converted to a segment or a connector.
 */
using LORBEREL.Common;
using LORBEREL.Common.Dom;
using LORBEREL.Core;

namespace LORBEREL.Core.Visuals
{
    public class LineVisual : Visual
    {
        private Point endPoint;
        private double thickness;

        public LineVisual()
        {
        }

        /// <summary>
        /// Start point - it is represented as Visual's postion.
        /// </summary>
        public Point StartPoint
        {
            get { return Position; }
            set { Position = value; }
        }

        public Point EndPoint
        {
            get { return endPoint; }
            set { endPoint = value; }
        }

        public double Thickness
        {
            get { return thickness; }
            set { thickness = value; }
        }

        /// <summary>
        /// The end point is shifted by the same delta as the start, so length and direction are
        /// kept: moving the start from (0,0) to (3,2) turns an end of (10,5) into (13,7).
        /// </summary>
        protected override void HandlePositionChanged(Point oldPosition)
        {
            var deltaX = Position.X - oldPosition.X;
            var deltaY = Position.Y - oldPosition.Y;

            this.EndPoint = new Point(this.EndPoint.X + deltaX, this.EndPoint.Y + deltaY);
        }

        public static explicit operator Segment(LineVisual visual)
        {
            return new Segment
            {
                Point1 = new Point(visual.StartPoint.X, visual.StartPoint.Y),
                Point2 = new Point(visual.EndPoint.X, visual.EndPoint.Y),
                LineType = LineType.Segment
            };
        }

        /// <summary>
        /// Only the thickness, narrowed to float, is carried over; no points are copied.
        /// </summary>
        public static explicit operator ConnectorVisual(LineVisual visual)
        {
            return new ConnectorVisual
            {
                LineWeight = (float)visual.Thickness,
                LineType = LineType.Segment
            };
        }
    }
}
