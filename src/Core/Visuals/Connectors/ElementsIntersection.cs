/*
 * Cuts vertical connector lines into the pieces that stay visible. CalculateFullSegmentForVertical
 * gives a connector its whole line as the one key of FullSegments. CalculateIntersectionSegment
 * clips a segment to a rectangle, and CalculateNonOverlappingSegments takes hidden pieces off a
 * segment. Both work in a fraction t along the segment, 0 at Point1 and 1 at Point2, and Piece
 * turns a t range back into points with the segment's name, line type and colours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORBEREL.Common;

namespace LORBEREL.Core.Visuals.Connectors
{
    /// <summary>
    /// Where connector segments cross other elements.
    /// </summary>
    public static class ElementsIntersection
    {
        /// <summary>
        /// Sets the connector's whole vertical line, from its position down its height, in the
        /// connector's line type and colours, with no hidden pieces yet.
        /// </summary>
        public static void CalculateFullSegmentForVertical(ConnectorVisual connector)
        {
            var segment = new Segment
            {
                Point1 = connector.Position,
                Point2 = new Point(connector.Position.X, connector.Position.Y + connector.Size.Height),
                LineType = connector.LineType,
                ForegroundColor = connector.ForegroundColor,
                Background = connector.Background
            };
            // A new dictionary replaces any FullSegments set before, so calling this again drops
            // pieces already listed against the old line.
            connector.FullSegments = new Dictionary<Segment, List<Segment>> { { segment, new List<Segment>() } };
        }

        /// <summary>
        /// The piece of the segment inside the rectangle, or null when there is none.
        /// </summary>
        public static Segment CalculateIntersectionSegment(Rectangle rectangle, Segment segment)
        {
            var start = 0d;
            var end = 1d;
            var deltaX = segment.Point2.X - segment.Point1.X;
            var deltaY = segment.Point2.Y - segment.Point1.Y;
            var directions = new[] { -deltaX, deltaX, -deltaY, deltaY };
            // Per edge (left, right, top, bottom), the point at t is on the rectangle's side when
            // t times directions[i] is at most distances[i].
            var distances = new[]
            {
                segment.Point1.X - rectangle.Position.X,
                rectangle.Position.X + rectangle.Size.Width - segment.Point1.X,
                segment.Point1.Y - rectangle.Position.Y,
                rectangle.Position.Y + rectangle.Size.Height - segment.Point1.Y
            };

            // Clips the segment against each edge in turn (Liang-Barsky).
            for (var edge = 0; edge < 4; edge++)
            {
                // Parallel to this edge: the whole segment lies on one side of it, and a negative
                // distance means that side is the outside.
                if (directions[edge] == 0)
                {
                    if (distances[edge] < 0)
                    {
                        return null;
                    }

                    continue;
                }

                var ratio = distances[edge] / directions[edge];
                // A negative direction means the segment enters across this edge at ratio, so
                // start rises; otherwise it leaves there, so end falls. Example: (5,0)-(5,10)
                // against a rectangle at (0,4) of size 10 by 2 gives start 0.4 and end 0.6, which
                // is the piece (5,4)-(5,6).
                if (directions[edge] < 0)
                {
                    start = Math.Max(start, ratio);
                }
                else
                {
                    end = Math.Min(end, ratio);
                }
            }

            return end > start ? Piece(segment, start, end) : null;
        }

        /// <summary>
        /// The segment less the hidden pieces, in order from its first point.
        /// </summary>
        public static List<Segment> CalculateNonOverlappingSegments(Segment segment, List<Segment> hiddenSegments)
        {
            var result = new List<Segment>();
            var lengthSquared = segment.Length * segment.Length;
            if (lengthSquared == 0)
            {
                return result;
            }

            // Each hidden segment becomes the t range of its two ends projected onto this segment,
            // sorted by where it starts; a range may reach below 0 or past 1.
            var hiddenRanges = hiddenSegments
                .Select(hidden => new[] { Project(segment, hidden.Point1, lengthSquared), Project(segment, hidden.Point2, lengthSquared) })
                .Select(ends => new { Start = ends.Min(), End = ends.Max() })
                .OrderBy(range => range.Start);

            var visibleStart = 0d;
            foreach (var hidden in hiddenRanges)
            {
                if (hidden.Start > visibleStart)
                {
                    result.Add(Piece(segment, visibleStart, Math.Min(hidden.Start, 1)));
                }

                // visibleStart only moves forward, so overlapping hidden ranges merge. Example:
                // hidden t ranges 0.2-0.4 and 0.3-0.6 leave the visible pieces 0-0.2 and 0.6-1.
                visibleStart = Math.Max(visibleStart, hidden.End);
                if (visibleStart >= 1)
                {
                    return result;
                }
            }

            result.Add(Piece(segment, visibleStart, 1));
            return result;
        }

        private static double Project(Segment segment, Point point, double lengthSquared)
        {
            // The dot product divided by the squared length is the t of the point's foot on the
            // segment's line.
            return ((point.X - segment.Point1.X) * (segment.Point2.X - segment.Point1.X) +
                    (point.Y - segment.Point1.Y) * (segment.Point2.Y - segment.Point1.Y)) / lengthSquared;
        }

        private static Segment Piece(Segment segment, double start, double end)
        {
            var deltaX = segment.Point2.X - segment.Point1.X;
            var deltaY = segment.Point2.Y - segment.Point1.Y;
            return new Segment
            {
                Point1 = new Point(segment.Point1.X + start * deltaX, segment.Point1.Y + start * deltaY),
                Point2 = new Point(segment.Point1.X + end * deltaX, segment.Point1.Y + end * deltaY),
                Name = segment.Name,
                LineType = segment.LineType,
                ForegroundColor = segment.ForegroundColor,
                Background = segment.Background
            };
        }
    }
}
