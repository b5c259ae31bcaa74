/*
 * Checks how connectors are built from a laid-out MilestonePanel. The tests cover milestone pole
 * lines that reach the band and are cut where other labels stand, segments cut under a rectangle,
 * and a cluster's line with its label stubs. The layout helpers run Measure and then Arrange
 * before connectors are built, because every expected point comes from arranged positions.
 */
using System.Collections.Generic;
using System.Linq;
using LORBEREL.Common;
using LORBEREL.Common.Dom;
using LORBEREL.Common.Dom.Styles;
using LORBEREL.Core.Visuals;
using LORBEREL.Core.Visuals.Connectors;
using Xunit;

namespace Lorberel.Tests
{
    public class ConnectorTests
    {
        private static readonly Size Room = new Size(500, 500);

        /// <summary>
        /// Flattens segments into their end points in order, so an assertion checks both how many
        /// segments there are and where each one ends.
        /// </summary>
        private static Point[] Ends(IEnumerable<Segment> segments)
        {
            return segments.SelectMany(segment => new[] { segment.Point1, segment.Point2 }).ToArray();
        }

        /// <summary>
        /// Two ball milestones above a band at 68: the later one's label stands higher, so its
        /// line (x 43, from 12) crosses the earlier one's title (y 24 to 36) and date (36 to 48).
        /// </summary>
        private static List<MilestoneVisual> LaidOutBalls()
        {
            var panel = new MilestonePanel(null) { ScaleTransformation = Build.Scale(), MarkerRectangle = new Rectangle(new Point(0, 0), Room) };
            panel.AddItem(Build.MilestoneVisual<MilestoneVisual>(10, "Title", ShapeTypes.Ball, MilestoneShapes.Vertical));
            panel.AddItem(Build.MilestoneVisual<MilestoneVisual>(11, "Title", ShapeTypes.Ball, MilestoneShapes.Vertical));
            panel.Measure(Room);
            panel.Arrange(Room);
            // Items is in the order the milestones were added, so index 0 is the day 10 milestone.
            return panel.Items;
        }

        [Fact]
        public void MilestoneConnectorsRunToTheBandAndAreCutByVisibleLabels()
        {
            var milestones = LaidOutBalls();
            var connectors = ProcessMilestoneConnectors.GetConnectors(milestones, 68, new ConnectorOperationsTopPanel(), new Parameters());

            Assert.Equal(2, connectors.Count);
            // The earlier milestone's line is one piece. The later one's line is split into 12–24
            // and 48–68, with the gap where it passes the earlier title and date.
            Assert.Equal(new[] { new Point(38, 36), new Point(38, 68) }, Ends(connectors[0].VisibleSegments));
            Assert.Equal(new[] { new Point(43, 12), new Point(43, 24), new Point(43, 48), new Point(43, 68) }, Ends(connectors[1].VisibleSegments));
            // Every visible segment carries the name built from the milestone's Id and the band,
            // the same brush instance as its Background, and that brush's colour as its
            // foreground.
            var name = VisualMilestoneConnectorNameGenerator.GenerateSegmentName(milestones[1].DataContext.Id, ConnectedElement.Timeband);
            Assert.All(connectors[1].VisibleSegments, segment => Assert.Equal(name, segment.Name));
            var lineColor = milestones[1].DataContext.Style.ConnectorStyle.LineColor;
            Assert.All(connectors[1].VisibleSegments, segment => Assert.Same(lineColor, segment.Background));
            Assert.All(connectors[1].VisibleSegments, segment => Assert.Equal(lineColor.Color, segment.ForegroundColor));
            // The segments are also the connector's visual children, so moving the connector moves
            // them too.
            Assert.Equal(connectors[1].VisibleSegments, connectors[1].VisualChildren);

            // A hidden date no longer cuts the line, so the gap shrinks to the title's 24–36.
            milestones[0].Details.DateTextElement.Visibility = Visibility.Hidden;
            connectors = ProcessMilestoneConnectors.GetConnectors(milestones, 68, new ConnectorOperationsTopPanel(), new Parameters());
            Assert.Equal(new[] { new Point(43, 12), new Point(43, 24), new Point(43, 36), new Point(43, 68) }, Ends(connectors[1].VisibleSegments));

            // Full segments that are already split, 12–30 and 40–68; the expected result cuts only
            // the first, at 24, and keeps the second whole.
            var split = new ConnectorVisual { FullSegments = new Dictionary<Segment, List<Segment>> { { new Segment { Point1 = new Point(43, 12), Point2 = new Point(43, 30) }, new List<Segment>() }, { new Segment { Point1 = new Point(43, 40), Point2 = new Point(43, 68) }, new List<Segment>() } } };
            ProcessMilestoneConnectors.CalculateIntersectionWithOtherMilestones(split, milestones, milestones[1].DataContext.Id);
            Assert.Equal(new[] { new Point(43, 12), new Point(43, 24), new Point(43, 40), new Point(43, 68) }, Ends(split.VisibleSegments));
        }

        [Fact]
        public void ATooShortConnectorIsHiddenNotDroppedAndMilestonesWithoutPoleHaveNone()
        {
            var milestones = LaidOutBalls();
            var connectors = ProcessMilestoneConnectors.GetConnectors(milestones, 68, new ConnectorOperationsTopPanel(), new Parameters { MinConnectorSegmentLength = 30 });

            // The short connector stays in the list but is hidden with no visible segments, so the
            // list index still matches the milestone index.
            Assert.Equal(new[] { Visibility.Hidden, Visibility.Visible }, connectors.Select(connector => connector.Visibility));
            Assert.Empty(connectors[0].VisibleSegments);

            // A milestone without a pole gets no connector at all.
            milestones[0].DataContext.HasPole = false;
            Assert.Single(ProcessMilestoneConnectors.GetConnectors(milestones, 68, new ConnectorOperationsTopPanel(), new Parameters()));
        }

        [Fact]
        public void SegmentsUnderARectangleAreCutAndOthersKept()
        {
            // The rectangle spans x −5 to 5 and y 40 to 60. It cuts 40–60 out of the line at x 0
            // and leaves the line at x 50 alone.
            var crossing = new ConnectorVisual { VisibleSegments = new List<Segment> { new Segment { Point1 = new Point(0, 0), Point2 = new Point(0, 100) } } };
            var apart = new ConnectorVisual { VisibleSegments = new List<Segment> { new Segment { Point1 = new Point(50, 0), Point2 = new Point(50, 10) } } };

            ProcessMilestoneConnectors.UpdateVisibleSegmentsForConnectors(new List<ConnectorVisual> { crossing, apart }, new Rectangle(new Point(-5, 40), new Size(10, 20)));

            Assert.Equal(new[] { new Point(0, 0), new Point(0, 40), new Point(0, 60), new Point(0, 100) }, Ends(crossing.VisibleSegments));
            Assert.Equal(new[] { new Point(50, 0), new Point(50, 10) }, Ends(apart.VisibleSegments));
        }

        private static MilestonesClusterVisual LaidOutCluster()
        {
            // Days 20 and 30 lie at x 100 and 150, so the cluster centres at 125. Thick lines give
            // a LineWeight of 3.
            var cluster = Build.Cluster(20, 30);
            cluster.ConnectorThickness = ConnectorThickness.Thick;
            var panel = new MilestonePanel(null) { ScaleTransformation = Build.Scale(), MarkerRectangle = new Rectangle(new Point(0, 0), Room) };
            panel.AddCluster(cluster);
            panel.Measure(Room);
            panel.Arrange(Room);
            return cluster;
        }

        [Fact]
        public void AClusterGetsALineFromItsFirstTitleToItsMarkerAndAStubPerLabel()
        {
            var cluster = LaidOutCluster();

            var connectors = ProcessMilestoneConnectors.CreateSxmlClusterConnectorsForDetails(cluster, false, new List<ConnectorVisual>(), 2);

            Assert.Equal(3, connectors.Count);
            // The main line runs at x 125 from 6, the middle of the first 12-high title, down to
            // the marker top at 48. Each stub reaches from 125 to the title's left edge at 130, at
            // the title's middle height: 6, and 24 + 6 = 30.
            Assert.Equal(new[] { new Point(125, 6), new Point(125, 48) }, Ends(connectors[0].VisibleSegments));
            Assert.Equal(new[] { new Point(125, 6), new Point(130, 6) }, Ends(connectors[1].VisibleSegments));
            Assert.Equal(new[] { new Point(125, 30), new Point(130, 30) }, Ends(connectors[2].VisibleSegments));
            Assert.All(connectors, connector => Assert.Equal(3f, connector.LineWeight));
            Assert.All(connectors.Skip(1), connector => Assert.Equal(cluster.ConnectorColor, connector.VisibleSegments[0].ForegroundColor));
        }

        [Fact]
        public void AClusterLineOverAnotherConnectorIsDroppedAndItsStubsTakeThatColour()
        {
            var cluster = LaidOutCluster();
            var red = new SolidColorBrush(new Color(255, 255, 0, 0));
            var existing = new ConnectorVisual { Background = red, VisibleSegments = new List<Segment> { new Segment { Point1 = new Point(126, 0), Point2 = new Point(126, 60) } } };

            var connectors = ProcessMilestoneConnectors.CreateSxmlClusterConnectorsForDetails(cluster, false, new List<ConnectorVisual> { existing }, 2);

            // The cluster line is left with no segments, and each stub takes the existing brush
            // instance and its colour.
            Assert.Empty(connectors[0].VisibleSegments);
            Assert.All(connectors.Skip(1), connector => Assert.Same(red, connector.VisibleSegments[0].Background));
            Assert.Equal(red.Color, connectors[1].ForegroundColor);
        }
    }
}
