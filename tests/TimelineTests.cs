/*
 * Checks the TimelineVisual layout: milestone, task and swimlane panels stacked above and below a
 * timeband, gridlines, connectors, placement of the today marker, and task lookup by id. Timeline
 * builds a bare timeline around a band from TimebandTests.Band placed at y 200 and gives each
 * panel a default scale. The tests then add items, and Layout runs Measure and Arrange. Expected x
 * values follow the scale at 35 + 4.3 per day, and the band's span from 200 to 230 separates the
 * top panels from the bottom ones.
 */
using System;
using System.Linq;
using LORBEREL.Common;
using LORBEREL.Common.Dom;
using LORBEREL.Core.Visuals;
using LORBEREL.Core.Visuals.Connectors;
using Xunit;

namespace Lorberel.Tests
{
    public class TimelineTests
    {
        /// <summary>
        /// A 500 x 500 timeline whose 30 high band stands at y 200, today at day 50. The marker
        /// rectangle starts at x 35 and is 430 wide, so day d is at x 35 + 4.3 d.
        /// </summary>
        private static TimelineVisual Timeline(Parameters parameters = null)
        {
            // Parameters default to a fresh instance. The document gives Lane a place to add
            // swimlanes, and the gradient shape is what the panel test positions.
            var timeline = new TimelineVisual(parameters ?? new Parameters()) { DataContext = new TimelineDocument(), ElapsedTimeGradient = new ShapeVisual() };
            // Band returns a band that is already arranged, and it is then moved to y 200, so the
            // band edges in these tests are at 200 and 230.
            timeline.Timeband = TimebandTests.Band(Build.Start.AddDays(50));
            timeline.Timeband.Position = new Point(0, 200);
            // Each panel gets a default scale from Build.Scale, the same kind the band uses, so a
            // date maps to the same x in the panels and the band. The cast to dynamic sets
            // ScaleTransformation on each panel type in one loop, resolved at run time.
            foreach (var panel in new Visual[] { timeline.TopMilestonePanel, timeline.BottomMilestonePanel, timeline.TopTaskPanel, timeline.BottomTaskPanel, timeline.TopSwimlanesPanel, timeline.BottomSwimlanesPanel, timeline.TopGridlinesPanel, timeline.BottomGridlinesPanel })
            {
                ((dynamic)panel).ScaleTransformation = Build.Scale();
            }

            return timeline;
        }

        /// <summary>
        /// Measure must come before Arrange. Tests add every item before calling this, since
        /// nothing lays the timeline out again afterwards.
        /// </summary>
        private static TimelineVisual Layout(TimelineVisual timeline)
        {
            timeline.Measure(new Size(500, 500));
            timeline.Arrange(new Size(500, 500));
            return timeline;
        }

        /// <summary>
        /// Dates are days from Build.Start, and a new Guid per task keeps lookup by id unambiguous.
        /// MaxHeight 10 fixes the bar height that later expectations rely on, such as the on-task
        /// marker ending 5 below the bar top. Passing an existing visual, such as a
        /// TaskVisualExtended, fills that visual instead of a new TaskVisual.
        /// </summary>
        private static TaskVisual Task(int start, int end, TaskVisual task = null)
        {
            task = task ?? new TaskVisual();
            task.DataContext = new TaskDataObject { Id = Guid.NewGuid(), Start = Build.Start.AddDays(start), End = Build.Start.AddDays(end) };
            task.MaxHeight = 10;
            return task;
        }

        /// <summary>
        /// Each call adds one Swimlane to the document alongside the visual and puts the task into
        /// a single row, as an item whose Id is the task's id.
        /// </summary>
        private static SwimlaneVisual Lane(TimelineVisual timeline, TaskVisual task)
        {
            timeline.DataContext.Swimlanes.Add(new Swimlane());
            var row = new SwimlaneRowVisual();
            row.AddItem(new SwimlaneItemVisual { VisualType = SwimlaneItemType.Task, Id = task.DataContext.Id, Task = new SwimlaneTaskVisual { LegacyTask = task } });
            var lane = new SwimlaneVisual { HeaderText = Build.Text("Lane") };
            lane.ItemsPanel.AddItem(row);
            return lane;
        }

        /// <summary>
        /// The top milestone panel is 44 high and ends at the band top of 200, and the bottom one
        /// starts at the band bottom of 230; task panels stack beyond them and swimlanes beyond
        /// those. The day 20 task sits at 35 + 86. Gridlines at day 50, x 250, run from the band
        /// outward to the far edge of the swimlanes, and the gradient covers the top side at x 25,
        /// from the top task panel down to the band.
        /// </summary>
        [Fact]
        public void PanelsStackOutwardFromTheBandAndGridlinesRunAcrossThem()
        {
            var timeline = Timeline();
            timeline.TopMilestonePanel.AddItem(Build.MilestoneVisual<MilestoneVisual>(10, "Top"));
            timeline.BottomMilestonePanel.AddItem(Build.MilestoneVisual<MilestoneVisual>(80, "Bottom"));
            timeline.TopTaskPanel.AddItem(Task(20, 40));
            timeline.BottomTaskPanel.AddItem(Task(20, 40));
            timeline.TopSwimlanesPanel.AddItem(Lane(timeline, Task(0, 10)));
            var laneTask = (TaskVisualExtended)Task(5, 90, new TaskVisualExtended(null));
            var onLaneTask = Build.MilestoneVisual<MilestoneOnTaskVisual>(50, "On lane");
            laneTask.TopRelatedMilestonesPanel.AddItem(onLaneTask);
            timeline.BottomSwimlanesPanel.AddItem(Lane(timeline, laneTask));
            timeline.TopGridlinesPanel.AddItem(new GridlineVisual { DateAsHorizontalPosition = Build.Start.AddDays(50) });
            timeline.BottomGridlinesPanel.AddItem(new GridlineVisual { DateAsHorizontalPosition = Build.Start.AddDays(50) });
            Layout(timeline);

            Assert.Equal(new Point(35, 200 - 44), timeline.TopMilestonePanel.Position);
            Assert.Equal(new Point(35, 230), timeline.BottomMilestonePanel.Position);
            Assert.Equal(timeline.TopMilestonePanel.Position.Y, timeline.TopTaskPanel.Bottom);
            Assert.Equal(230 + 44, timeline.BottomTaskPanel.Position.Y);
            Assert.Equal(timeline.TopTaskPanel.Position.Y, timeline.TopSwimlanesPanel.Bottom);
            Assert.Equal(timeline.BottomTaskPanel.Bottom, timeline.BottomSwimlanesPanel.Position.Y);
            Assert.Equal(new Point(35 + 4.3 * 20, timeline.TopTaskPanel.Position.Y), timeline.TopTaskPanel.Items[0].Position);

            var top = timeline.TopGridlinesPanel.Single();
            var bottom = timeline.BottomGridlinesPanel.Single();
            Assert.Equal(new[] { new Point(250, timeline.TopSwimlanesPanel.Position.Y), new Point(250, 200) }, new[] { top.StartPoint, top.EndPoint });
            Assert.Equal(new[] { new Point(250, 230), new Point(250, timeline.BottomSwimlanesPanel.Bottom) }, new[] { bottom.StartPoint, bottom.EndPoint });
            Assert.Equal(new Point(25, timeline.TopTaskPanel.Position.Y), timeline.ElapsedTimeGradient.Position);
            Assert.Equal(200 - timeline.TopTaskPanel.Position.Y, timeline.ElapsedTimeGradient.Size.Height);

            // The lane header is 35 wide. The milestone on the lane task is centred on day 50 at x
            // 250, and its marker ends 5 below the top of the 10 high bar, at the bar's middle.
            Assert.Equal(35, timeline.BottomSwimlanesPanel.Items[0].HeaderText.Size.Width);
            Assert.Equal(250, onLaneTask.Position.X + onLaneTask.Size.Width / 2, 3);
            Assert.Equal(laneTask.Position.Y + 5, onLaneTask.Marker.Bottom, 3);
        }

        /// <summary>
        /// The empty top milestone panel has height 0, so the top task panel reaches straight down
        /// to the band top at 200. Below the band, the task panel starts under the today text,
        /// which stands below the band by default, rather than at 230.
        /// </summary>
        [Fact]
        public void EmptyMilestonePanelsTakeNoRoom()
        {
            var timeline = Timeline();
            timeline.TopTaskPanel.AddItem(Task(20, 40));
            timeline.BottomTaskPanel.AddItem(Task(20, 40));
            Layout(timeline);

            Assert.Equal(0, timeline.TopMilestonePanel.Size.Height);
            Assert.Equal(200, timeline.TopTaskPanel.Bottom);
            Assert.Equal(timeline.Timeband.TodayTextElement.Bottom, timeline.BottomTaskPanel.Position.Y);
        }

        /// <summary>
        /// The milestone at day 90, near the bar's end, keeps the 25 by 34 it has on its own, so
        /// its room is not limited by the bar. Both bars share one baseline and end at the band top
        /// of 200, although only one carries a milestone above it.
        /// </summary>
        [Fact]
        public void BarsOfARowShareABaselineAndTheirMilestonesAreMeasuredInTheTimelinesFrame()
        {
            var timeline = Timeline();
            var plain = Task(10, 40);
            var withMilestone = (TaskVisualExtended)Task(60, 95, new TaskVisualExtended(null));
            var nearTheEnd = Build.MilestoneVisual<MilestoneOnTaskVisual>(90, "Title");
            withMilestone.TopRelatedMilestonesPanel.AddItem(nearTheEnd);
            timeline.TopTaskPanel.AddItem(plain);
            timeline.TopTaskPanel.AddItem(withMilestone);
            Layout(timeline);

            Assert.Equal(new Size(25, 34), nearTheEnd.DesiredSize);
            Assert.Equal(withMilestone.Position.Y, plain.Position.Y);
            Assert.Equal(200, plain.Bottom);
        }

        /// <summary>
        /// In a swimlane row the plain bar drops to the same y as the bar that carries a milestone,
        /// and both sit below the lane's own top.
        /// </summary>
        [Fact]
        public void BarsOfASwimlaneRowShareABaseline()
        {
            var timeline = Timeline();
            var withMilestone = (TaskVisualExtended)Task(60, 90, new TaskVisualExtended(null));
            withMilestone.TopRelatedMilestonesPanel.AddItem(Build.MilestoneVisual<MilestoneOnTaskVisual>(70, "On lane"));
            var lane = Lane(timeline, withMilestone);
            var plain = new SwimlaneTaskVisual { LegacyTask = Task(10, 30) };
            lane.ItemsPanel.First().AddItem(new SwimlaneItemVisual { VisualType = SwimlaneItemType.Task, Task = plain });
            timeline.BottomSwimlanesPanel.AddItem(lane);
            Layout(timeline);

            Assert.Equal(withMilestone.Position.Y, plain.Position.Y);
            Assert.True(plain.Position.Y > lane.Position.Y);
        }

        /// <summary>
        /// The top pole runs from below its label down to the band top, and the bottom pole from
        /// the band bottom at 230 to its label. The on-task pole runs from its label to the top of
        /// the bar.
        /// </summary>
        [Fact]
        public void AStackedMilestonesPoleSpansTheGapBetweenItsLabelAndItsMarker()
        {
            var timeline = Timeline();
            var top = Build.MilestoneVisual<MilestoneVisual>(30, "ST");
            var bottom = Build.MilestoneVisual<MilestoneVisual>(80, "SB");
            var task = (TaskVisualExtended)Task(10, 50, new TaskVisualExtended(null));
            var onTask = Build.MilestoneVisual<MilestoneOnTaskVisual>(40, "SO");
            timeline.TopMilestonePanel.AddItem(top);
            timeline.BottomMilestonePanel.AddItem(bottom);
            task.TopRelatedMilestonesPanel.AddItem(onTask);
            timeline.TopTaskPanel.AddItem(task);
            Layout(timeline);

            // Finds the connector to the given element whose x is the marker's x plus 5, the
            // centre of the 10 wide marker. It returns the y where the connector's first segment
            // starts and the y where its last segment ends.
            double[] Ends(ConnectorsPanel panel, MilestoneVisual milestone, ConnectedElement element)
            {
                // Single throws unless exactly one connector matches, so each milestone must have
                // exactly one connector of this kind at its marker centre.
                var segments = panel.Items.Single(connector => connector.ConnectedElement == element && connector.Position.X == milestone.Marker.Position.X + 5).VisibleSegments;
                return new[] { segments.First().Point1.Y, segments.Last().Point2.Y };
            }

            Assert.True(top.Details.Bottom < top.Marker.Position.Y);
            Assert.Equal(new[] { top.Details.Bottom, 200 }, Ends(timeline.TopConnectorsPanel, top, ConnectedElement.Timeband));
            Assert.Equal(new[] { 230, bottom.Details.Position.Y }, Ends(timeline.BottomConnectorsPanel, bottom, ConnectedElement.Timeband));
            Assert.Equal(new[] { onTask.Details.Bottom, task.Position.Y }, Ends(timeline.TopConnectorsPanel, onTask, ConnectedElement.Task));
        }

        /// <summary>
        /// A bottom milestone at today's date, day 50, pushes the auto-positioned marker above the
        /// band, to 200 - 10 = 190. Milestones at day 50 on both sides leave no free side, so the
        /// marker is hidden. Without AutoPositionTodayMarker the marker stays below and visible
        /// despite the bottom milestone.
        /// </summary>
        [Fact]
        public void TheTodayMarkerMovesToTheFreeSideOrHidesWhenBothAreTaken()
        {
            var timeline = Timeline();
            timeline.AutoPositionTodayMarker = true;
            timeline.BottomMilestonePanel.AddItem(Build.MilestoneVisual<MilestoneVisual>(50, "Bottom"));
            Layout(timeline);
            Assert.True(timeline.Timeband.TodayMarkerAboveTimeband);
            Assert.Equal(190, timeline.Timeband.TodayMarkerElement.Position.Y, 3);

            timeline = Timeline();
            timeline.AutoPositionTodayMarker = true;
            timeline.BottomMilestonePanel.AddItem(Build.MilestoneVisual<MilestoneVisual>(50, "Bottom"));
            timeline.TopMilestonePanel.AddItem(Build.MilestoneVisual<MilestoneVisual>(50, "Top"));
            Layout(timeline);
            Assert.Equal(Visibility.Hidden, timeline.Timeband.TodayMarkerElement.Visibility);

            timeline = Timeline();
            timeline.BottomMilestonePanel.AddItem(Build.MilestoneVisual<MilestoneVisual>(50, "Bottom"));
            Layout(timeline);
            Assert.False(timeline.Timeband.TodayMarkerAboveTimeband);
            Assert.Equal(Visibility.Visible, timeline.Timeband.TodayMarkerElement.Visibility);
        }

        /// <summary>
        /// The milestones at days 10 and 10.2 stand close together and both drop from weight 3 to
        /// 1, while the flag at day 50 keeps 3. Segment names start with "TimebandConnector_" and
        /// end in their index, counted from 1. The flag's connector at today is cut into 168 to 178
        /// and 190 to 200, which leaves a gap where the today text, 12 high from 178, meets the
        /// marker from 190.
        /// </summary>
        [Fact]
        public void ConnectorsAreThinnedNearEachOtherTrimmedNumberedAndCutAtToday()
        {
            var timeline = Timeline(new Parameters { MinConnectorSegmentLength = 15 });
            foreach (var day in new[] { 10, 10.2, 50 })
            {
                var flag = day == 50;
                var milestone = Build.MilestoneVisual<MilestoneVisual>(0, "Title", flag ? ShapeTypes.FlagVerticallyAligned : ShapeTypes.Ball, flag ? MilestoneShapes.Flag : MilestoneShapes.Vertical);
                milestone.DataContext.Date = Build.Start.AddDays(day);
                milestone.DataContext.Style.ConnectorStyle.LineWeight = 3;
                timeline.TopMilestonePanel.AddItem(milestone);
            }

            // Set before Layout so the marker stands above the band, on the top panel's side,
            // where it cuts the flag's connector.
            timeline.Timeband.TodayMarkerAboveTimeband = true;
            Layout(timeline);

            var connectors = timeline.TopConnectorsPanel.Items;
            Assert.Equal(new[] { 1f, 1f, 3f }, connectors.Select(connector => connector.LineWeight));
            Assert.Equal(new[] { 1, 1, 2 }, connectors.Select(connector => connector.VisibleSegments.Count));
            Assert.All(connectors, connector => Assert.EndsWith("1", connector.VisibleSegments[0].Name));
            Assert.All(connectors.SelectMany(connector => connector.VisibleSegments), segment => Assert.StartsWith("TimebandConnector_", segment.Name));
            Assert.EndsWith("2", connectors[2].VisibleSegments[1].Name);
            // The x of the thinned connector's end is built from the day 10.2 position at 4.3 per
            // day plus the milestone's layout offsets, and its y is the band top.
            Assert.Equal(35 + 4.3 * 10.2 - 17.5 + 1.5 + 5, connectors[1].VisibleSegments[0].Point2.X, 3);
            Assert.Equal(200, connectors[1].VisibleSegments[0].Point2.Y);
            Assert.Equal(new[] { 168, 178, 190, 200d }, connectors[2].VisibleSegments.SelectMany(segment => new[] { segment.Point1.Y, segment.Point2.Y }));
            Assert.Equal(178, timeline.Timeband.TodayTextElement.Position.Y);
        }

        /// <summary>
        /// The milestone on the task and the top milestone share day 50 and x 233. The on-task
        /// connector, listed first, ends at the bar top. The connector to the band is split: one
        /// piece stops at the top label's title, and the next resumes at the bottom of the widened
        /// date and reaches 200.
        /// </summary>
        [Fact]
        public void MilestonesOnATaskAreJoinedToItsBarAndToTheBandCutByTheLabelsBetween()
        {
            var timeline = Timeline();
            var task = (TaskVisualExtended)Task(20, 80, new TaskVisualExtended(null));
            task.TopRelatedMilestonesPanel.AddItem(Build.MilestoneVisual<MilestoneOnTaskVisual>(50, "On task", ShapeTypes.Ball, MilestoneShapes.Vertical));
            timeline.TopTaskPanel.AddItem(task);
            var label = Build.MilestoneVisual<MilestoneVisual>(50, "Top milestone");
            label.Details.DateTextElement.Text = "Wide date here";
            timeline.TopMilestonePanel.AddItem(label);
            Layout(timeline);

            var connectors = timeline.TopConnectorsPanel.Items.Where(connector => connector.Position.X == 233).ToList();
            Assert.Equal(new[] { ConnectedElement.Task, ConnectedElement.Timeband }, connectors.Select(connector => connector.ConnectedElement));
            Assert.Equal(task.Position.Y, connectors[0].VisibleSegments.Last().Point2.Y);
            Assert.Equal(new[] { label.Details.TitleTextElement.Position.Y, 200 }, connectors[1].VisibleSegments.Select(segment => segment.Point2.Y));
            Assert.Equal(label.Details.DateTextElement.Bottom, connectors[1].VisibleSegments[1].Point1.Y);
        }

        /// <summary>
        /// The two bars hold milestones at days 50 and 52, both left-aligned on their markers, so
        /// the band connector of the day 52 milestone crosses the other's label. After its first
        /// start point, the ends are that label's title top, its date bottom and 200, so the line
        /// is broken across the label.
        /// </summary>
        [Fact]
        public void AMilestoneOnATaskIsCutByTheLabelsOfMilestonesOnOtherTasks()
        {
            var timeline = Timeline();
            var inner = (TaskVisualExtended)Task(20, 60, new TaskVisualExtended(null));
            var outer = (TaskVisualExtended)Task(40, 80, new TaskVisualExtended(null));
            var crossed = Build.MilestoneVisual<MilestoneOnTaskVisual>(50, "OT", ShapeTypes.Ball, MilestoneShapes.Vertical);
            var crossing = Build.MilestoneVisual<MilestoneOnTaskVisual>(52, "OU", ShapeTypes.Ball, MilestoneShapes.Vertical);
            crossed.MarkerHorizontalAlignment = crossing.MarkerHorizontalAlignment = HorizontalAlignment.Left;
            inner.TopRelatedMilestonesPanel.AddItem(crossed);
            outer.TopRelatedMilestonesPanel.AddItem(crossing);
            timeline.TopTaskPanel.AddItem(inner);
            timeline.TopTaskPanel.AddItem(outer);
            Layout(timeline);

            // The connector is picked by the prefix of its first segment's name, which is
            // generated from the milestone's id and the band as the connected element.
            var name = VisualMilestoneConnectorNameGenerator.GenerateSegmentName(crossing.DataContext.Id, ConnectedElement.Timeband);
            var pieces = timeline.TopConnectorsPanel.Items.Single(connector => connector.VisibleSegments[0].Name.StartsWith(name)).VisibleSegments;
            var ends = pieces.SelectMany(piece => new[] { piece.Point1.Y, piece.Point2.Y }).Skip(1);
            Assert.Equal(new[] { crossed.Details.TitleTextElement.Position.Y, crossed.Details.DateTextElement.Bottom, 200 }, ends);
        }

        /// <summary>
        /// GetTaskVisualById returns the same visual for bars in the top and bottom task panels but
        /// null for a bar inside a swimlane. GetSwimlaneTaskVisualById finds the swimlane bar,
        /// whose LegacyTask is the original visual, and returns null for a bar in the top panel.
        /// </summary>
        [Fact]
        public void TasksAreFoundByIdTopPanelFirstThenBottomThenSwimlanes()
        {
            var timeline = Timeline();
            var top = Task(0, 10);
            var bottom = Task(0, 10);
            var inLane = Task(0, 10);
            timeline.TopTaskPanel.AddItem(top);
            timeline.BottomTaskPanel.AddItem(bottom);
            timeline.BottomSwimlanesPanel.AddItem(Lane(timeline, inLane));

            Assert.Same(top, timeline.GetTaskVisualById(top.DataContext.Id));
            Assert.Same(bottom, timeline.GetTaskVisualById(bottom.DataContext.Id));
            Assert.Null(timeline.GetTaskVisualById(inLane.DataContext.Id));
            Assert.Same(inLane, timeline.GetSwimlaneTaskVisualById(inLane.DataContext.Id).LegacyTask);
            Assert.Null(timeline.GetSwimlaneTaskVisualById(top.DataContext.Id));
        }
    }
}
