/*
 * Checks segment and line geometry and the gridline builder. Moving a segment's first point moves
 * the whole segment and its children, a LineVisual converts to a Segment and to a ConnectorVisual,
 * and the builder makes one named, styled line per date.
 */
using System;
using System.Collections.Generic;
using LORBEREL.Common;
using LORBEREL.Common.Dom;
using LORBEREL.Common.Dom.Styles;
using LORBEREL.Core.Visuals;
using Xunit;

namespace Lorberel.Tests
{
    public class GeometryTests
    {
        /// <summary>
        /// Reaches the protected AddVisualChild so that a segment can be given a child.
        /// </summary>
        private class SegmentWithChild : Segment
        {
            public SegmentWithChild(Visual child)
            {
                AddVisualChild(child);
            }
        }

        [Fact]
        public void MovingASegmentKeepsItsLengthAndDirectionAndCarriesItsChildren()
        {
            var child = new Visual { Position = new Point(1, 1) };
            var segment = new SegmentWithChild(child) { Point1 = new Point(0, 0), Point2 = new Point(3, 4) };
            // The move from (0, 0) to (10, 20) shifts by (10, 20). Point2 goes from (3, 4) to (13,
            // 24), the 3-4-5 length stays 5, and the child goes from (1, 1) to (11, 21).
            segment.Point1 = new Point(10, 20);

            Assert.Equal(new Point(13, 24), segment.Point2);
            Assert.Equal(5, segment.Length);
            Assert.Equal(new Point(11, 21), child.Position);
            // Equality ignores the order of the two points but not a point that differs, and it is
            // false for null and for a visual that is not a segment. Equal segments also hash
            // alike, so the HashSet finds the reversed one.
            Assert.True(segment.Equals(new Segment { Point1 = new Point(13, 24), Point2 = new Point(10, 20) }));
            Assert.False(segment.Equals(new Segment { Point1 = new Point(10, 20), Point2 = new Point(13, 25) }));
            Assert.False(segment.Equals(null));
            Assert.False(segment.Equals(child));
            Assert.Contains(new Segment { Point1 = new Point(13, 24), Point2 = new Point(10, 20) }, new HashSet<Segment> { segment });
        }

        [Fact]
        public void MovingALineMovesItsEndAndItConvertsToASegmentAndAConnector()
        {
            var line = new LineVisual { EndPoint = new Point(10, 0), Thickness = 2 };
            // The start moves from its default to (5, 2), and the end shifts by the same (5, 2),
            // from (10, 0) to (15, 2).
            line.StartPoint = new Point(5, 2);

            Assert.Equal(new Point(15, 2), line.EndPoint);
            // Both explicit conversions keep the line's points and type, and a Thickness of 2
            // becomes a LineWeight of 2f.
            var segment = (Segment)line;
            Assert.Equal(new Point(5, 2), segment.Point1);
            Assert.Equal(new Point(15, 2), segment.Point2);
            Assert.Equal(LineType.Segment, segment.LineType);
            var connector = (ConnectorVisual)line;
            Assert.Equal(2f, connector.LineWeight);
            Assert.Equal(LineType.Segment, connector.LineType);
        }

        [Fact]
        public void GridlinesAreMadeOnePerDateWithTheStyleAndNamedByIndex()
        {
            var style = new GridlinePanelStyle { IsVisible = true };
            style.GridlineStyle.LineWeight = 3;
            style.GridlineStyle.LineColor = new SolidColorBrush(new Color(255, 1, 2, 3));
            var dates = new List<DateTime> { Build.Start, Build.Start.AddDays(7) };
            var builder = new GridlinesPanelBuilder();

            var lines = builder.CreateVisual(dates, style, VisualGridlineElementPart.TopPanel);

            Assert.Equal(2, lines.Count);
            var id = VisualsIdGenerator.GenerateUniqueId(Guid.Empty, VisualTimelineElementType.GridlineForTickmark, VisualGridlineElementPart.TopPanel);
            // Names are the generated gridline id followed by the date's index in the list.
            Assert.Equal(new[] { id + "0", id + "1" }, new[] { lines[0].Name, lines[1].Name });
            Assert.Equal(dates[1], lines[1].DateAsHorizontalPosition);
            Assert.All(lines, line => Assert.Equal(3, line.Thickness));
            Assert.All(lines, line => Assert.Equal(new Color(255, 1, 2, 3), line.ForegroundColor));
            Assert.All(lines, line => Assert.Equal(Visibility.Visible, line.Visibility));

            style.IsVisible = false;
            // A style that is not visible still yields one line per date, each hidden rather than
            // removed, and an empty date list yields no lines.
            Assert.All(builder.CreateVisual(dates, style, VisualGridlineElementPart.TopPanel), line => Assert.Equal(Visibility.Hidden, line.Visibility));
            Assert.Empty(builder.CreateVisual(new List<DateTime>(), style, VisualGridlineElementPart.TopPanel));
        }
    }
}
