/*
 * Lays out milestone visuals in MilestonePanel and MilestoneOnTaskPanel and checks where they
 * land. The tests cover stacked labels that do not overlap, markers on the band at their date's x,
 * mirroring by flow direction, space kept for pole-less markers and custom positions, clusters,
 * and positions on a task. Panel prepares and fills a panel, and Layout then measures and arranges
 * it; positions are only meaningful after Arrange.
 */
using System;
using System.Linq;
using LORBEREL.Common;
using LORBEREL.Common.Dom;
using LORBEREL.Core.Visuals;
using Xunit;

namespace Lorberel.Tests
{
    public class MilestonePanelTests
    {
        private static readonly Size Room = new Size(500, 500);

        private static T Panel<T>(T panel, VerticalFlow flow, params MilestoneVisual[] milestones) where T : PanelBase<MilestoneVisual>
        {
            panel.VerticalFlow = flow;
            panel.ScaleTransformation = Build.Scale();
            panel.MarkerRectangle = new Rectangle(new Point(0, 0), Room);
            foreach (var milestone in milestones)
            {
                panel.AddItem(milestone);
            }

            return panel;
        }

        private static MilestonePanel Layout(VerticalFlow flow, params MilestoneVisual[] milestones)
        {
            var panel = Panel(new MilestonePanel(null), flow, milestones);
            panel.Measure(Room);
            panel.Arrange(Room);
            return panel;
        }

        [Fact]
        public void MilestonesArePlacedByDateWithoutOverlappingLabelsAndMarkersOnTheBand()
        {
            var first = Build.MilestoneVisual<MilestoneVisual>(10, "Title");
            var second = Build.MilestoneVisual<MilestoneVisual>(11, "Title");
            var panel = Layout(VerticalFlow.Ascending, first, second);

            Assert.Equal(68, panel.Size.Height);
            // Days 10 and 11 lie at x 50 and 55, and the 25-wide titles centred on them start at
            // 37.5 and 42.5. Those spans overlap, so the second label block sits above the first
            // at y 0 and the first starts 24 lower.
            Assert.Equal(new Point(37.5, 24), first.Position);
            Assert.Equal(new Point(42.5, 0), second.Position);
            Assert.Equal(68, first.Marker.Position.Y + first.Marker.Size.Height);
            // The marker's bottom is on the band at 68, and its centre is on the date's x at 50.
            Assert.Equal(50, first.Marker.Position.X + first.Marker.Size.Width / 2);
            // The indexer finds a milestone by its data Id and returns null for an unknown Id.
            Assert.Same(second, panel[second.DataContext.Id]);
            Assert.Null(panel[Guid.NewGuid()]);
        }

        [Fact]
        public void TheBottomPanelIsMirroredSoItsMarkersAreAtTheBand()
        {
            var first = Build.MilestoneVisual<MilestoneVisual>(10, "Title");
            var second = Build.MilestoneVisual<MilestoneVisual>(11, "Title");
            var panel = Layout(VerticalFlow.Descending, first, second);

            Assert.Equal(0, first.Marker.Position.Y);
            // The title's y is the ascending y mirrored: 68 minus its top at 24 and its 12 height
            // gives 32.
            Assert.Equal(new Point(37.5, 68 - 24 - 12), first.Details.TitleTextElement.Position);
            Assert.Equal(68 - 34, second.Position.Y);
        }

        [Fact]
        public void MarkersWithoutPoleReserveTheirSpace()
        {
            var withPole = Build.MilestoneVisual<MilestoneVisual>(49, "Title");
            var withoutPole = Build.MilestoneVisual<MilestoneVisual>(50, "Title", hasPole: false);
            // The pole-less marker becomes 10 wide and 30 high.
            withoutPole.Marker.MaxHeight = 30;
            var panel = Layout(VerticalFlow.Up, withPole, withoutPole);

            // The pole-less milestone is at the top, and the poled one's 54-high block ends at the
            // 78 bottom.
            Assert.Equal(78, panel.Size.Height);
            Assert.Equal(78 - 54, withPole.Position.Y);
            Assert.Equal(0, withoutPole.Position.Y);
        }

        [Fact]
        public void ACustomPositionKeepsItsTopAndALabelListedBeforeItKeepsClear()
        {
            var auto = Build.MilestoneVisual<MilestoneVisual>(50, "Auto");
            var custom = Build.MilestoneVisual<MilestoneVisual>(50, "Fixed");
            custom.DataContext.Position.IsCustom = true;
            custom.DataContext.Position.CustomOffset = 0.1;
            // Both milestones are on day 50. The custom one keeps its place at 24 below the top,
            // and the label listed before it moves up to 0.
            var panel = Layout(VerticalFlow.Up, auto, custom);

            Assert.Equal(74, panel.Size.Height);
            Assert.Equal(74 - 50, custom.Position.Y);
            Assert.Equal(0, auto.Position.Y);
        }

        [Fact]
        public void AMarkerNearTheEdgeStaysOnItsDate()
        {
            var milestone = Build.MilestoneVisual<MilestoneVisual>(4, "ABCDEFGHIJKLMNOP");
            var panel = Panel(new MilestonePanel(null), VerticalFlow.Up, milestone);
            panel.MarkerRectangle = new Rectangle(new Point(30, 0), Room);
            // Measuring with 560 lets the 16-character title take its full 16 × 5 = 80 width, and
            // the marker centre stays at day 4's x of 20.
            panel.Measure(new Size(560, 500));
            panel.Arrange(Room);

            Assert.Equal(80, milestone.Details.TitleTextElement.Size.Width);
            Assert.Equal(20, milestone.Marker.Position.X + milestone.Marker.Size.Width / 2);
        }

        [Fact]
        public void LabelsKeepClearOfAClusterWhereItIsDrawn()
        {
            var cluster = Build.Cluster(50, 52);
            var beside = Build.MilestoneVisual<MilestoneVisual>(54, "Kilo");
            var panel = Panel(new MilestonePanel(null), VerticalFlow.Up, beside);
            panel.AddCluster(cluster);
            panel.Measure(Room);
            panel.Arrange(Room);

            Assert.Equal(82, panel.Size.Height);
            // The cluster on days 50 and 52 centres at 255, so its titles start at 255 + 5 = 260.
            // The label of the day 54 milestone ends at y 24, which is where the cluster's first
            // title starts.
            Assert.Equal(new Point(260, 24), cluster.Details.MilestonesList[0].TitleTextElement.Position);
            Assert.Equal(24, beside.Details.DateTextElement.Bottom);
        }

        [Fact]
        public void ClustersAreCentredBetweenTheirDatesOnTheBandEdge()
        {
            var cluster = Build.Cluster(20, 30);
            var panel = Panel(new MilestonePanel(null), VerticalFlow.Up);
            panel.AddCluster(cluster);
            panel.Measure(Room);
            panel.Arrange(Room);

            Assert.Equal(58, panel.Size.Height);
            // The cluster centres between x 100 and 150 at 125, so the 10-wide marker starts at
            // 120. Its top at 48 puts its bottom on the band at 58, and the titles start at 125 +
            // 5 = 130, stacked at 0 and 24.
            Assert.Equal(new Point(120, 48), cluster.Marker.Position);
            Assert.Equal(new Point(130, 0), cluster.Details.MilestonesList[0].TitleTextElement.Position);
            Assert.Equal(new Point(130, 24), cluster.Details.MilestonesList[1].TitleTextElement.Position);
        }

        private static MilestoneOnTaskVisual OnTask(int day, MilestoneOnTaskPosition position)
        {
            var milestone = Build.MilestoneVisual<MilestoneOnTaskVisual>(day, "Title");
            milestone.DataContext.Style.PositionOnTask = position;
            return milestone;
        }

        /// <summary>
        /// Both flows give a 49-high panel, and the marker heights differ by flow and by position
        /// on the task.
        /// </summary>
        [Theory]
        [InlineData(VerticalFlow.Up, 34, 44)]
        [InlineData(VerticalFlow.Down, 5, -5)]
        public void MilestonesOnATaskStandAtTheHeightTheirPositionGives(VerticalFlow flow, double poleMarkerY, double centreMarkerY)
        {
            var onPole = OnTask(10, MilestoneOnTaskPosition.PolePlaceTop);
            var onCentre = OnTask(80, MilestoneOnTaskPosition.ConnectorCenterPlace);
            var panel = Panel(new MilestoneOnTaskPanel(null) { TaskHeight = 20 }, flow, onPole, onCentre);
            panel.Measure(Room);
            panel.Arrange(Room);

            Assert.Equal(49, panel.Size.Height);
            Assert.Equal(poleMarkerY, onPole.Marker.Position.Y);
            Assert.Equal(centreMarkerY, onCentre.Marker.Position.Y);
        }

        [Fact]
        public void AnUnknownPositionOnATaskIsRejected()
        {
            // The cast gives a value outside the enum's named members. Measure accepts it and
            // Arrange throws exactly Exception, the only type Assert.Throws accepts here.
            var panel = Panel(new MilestoneOnTaskPanel(null), VerticalFlow.Up, OnTask(10, (MilestoneOnTaskPosition)99));
            panel.Measure(Room);

            Assert.Throws<Exception>(() => panel.Arrange(Room));
        }
    }
}
