using System;
using LORBEREL.Common;
using LORBEREL.Common.Dom;
using LORBEREL.Core.Impa.ScaleTransformation;

namespace LORBEREL.Core.Visuals
{
    /// <summary>
    /// A task's bar. Like a marker, it fills what it is offered up to its Max sizes: its width
    /// comes from its dates and its height from MaxHeight.
    /// </summary>
    public class TaskVisual : DataBoundVisual<TaskDataObject>
    {
        /// <summary>
        /// The room the task takes above its bar.
        /// </summary>
        internal virtual double HeightAbove
        {
            get { return 0; }
        }

        /// <summary>
        /// The room the task takes below its bar.
        /// </summary>
        internal virtual double HeightBelow
        {
            get { return 0; }
        }

        /// <summary>
        /// Sets Left to the start date's X and measures the bar as wide as its dates and as high
        /// as the room offered.
        /// </summary>
        internal virtual void MeasureByDate(Rectangle markerRectangle, IScaleTransformation scaleTransformation, Size availableSize)
        {
            Left = markerRectangle.Position.X + scaleTransformation.DateToSegmentPosition(DataContext.Start, markerRectangle.Size.Width);
            var dates = new DateTimeRange { Start = DataContext.Start, End = DataContext.End };
            Measure(new Size(scaleTransformation.DateRangeToSegmentWidth(dates, markerRectangle.Size.Width), availableSize.Height));
        }
    }

    /// <summary>
    /// A task bar with the milestones on it: those above the bar and those below it, each in its
    /// own panel across the whole marker rectangle, meeting the bar at its middle.
    /// </summary>
    public class TaskVisualExtended : TaskVisual
    {
        private MilestoneOnTaskPanel _topRelatedMilestonesPanel;
        private MilestoneOnTaskPanel _bottomRelatedMilestonesPanel;

        public TaskVisualExtended(IConnectorLayoutParameters connectorLayoutParameters)
        {
            TopRelatedMilestonesPanel = new MilestoneOnTaskPanel(connectorLayoutParameters) { VerticalFlow = VerticalFlow.Up };
            BottomRelatedMilestonesPanel = new MilestoneOnTaskPanel(connectorLayoutParameters) { VerticalFlow = VerticalFlow.Down };
        }

        public MilestoneOnTaskPanel TopRelatedMilestonesPanel
        {
            get { return _topRelatedMilestonesPanel; }
            set { SetVisualChild(ref _topRelatedMilestonesPanel, value); }
        }

        public MilestoneOnTaskPanel BottomRelatedMilestonesPanel
        {
            get { return _bottomRelatedMilestonesPanel; }
            set { SetVisualChild(ref _bottomRelatedMilestonesPanel, value); }
        }

        internal override double HeightAbove
        {
            get { return Math.Max(0, TopRelatedMilestonesPanel.Size.Height - Size.Height / 2); }
        }

        internal override double HeightBelow
        {
            get { return Math.Max(0, BottomRelatedMilestonesPanel.Size.Height - Size.Height / 2); }
        }

        /// <summary>
        /// The panels set each Left in the timeline's frame, so they are offered the room the
        /// timeline's own milestone panels are.
        /// </summary>
        internal override void MeasureByDate(Rectangle markerRectangle, IScaleTransformation scaleTransformation, Size availableSize)
        {
            foreach (var panel in new[] { TopRelatedMilestonesPanel, BottomRelatedMilestonesPanel })
            {
                panel.MarkerRectangle = new Rectangle(markerRectangle.Position, new Size(markerRectangle.Size.Width, availableSize.Height));
                panel.ScaleTransformation = scaleTransformation;
                panel.Measure(availableSize);
            }

            base.MeasureByDate(markerRectangle, scaleTransformation, availableSize);
        }

        /// <summary>
        /// Lays out the panels for a bar of the final size; the top panel ends and the bottom one
        /// starts at the bar's middle, and both start at the marker rectangle's left.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var x = TopRelatedMilestonesPanel.MarkerRectangle.Position.X - Left + Position.X;
            ArrangeRelatedPanel(TopRelatedMilestonesPanel, finalSize.Height);
            TopRelatedMilestonesPanel.Position = new Point(x, Position.Y + finalSize.Height / 2 - TopRelatedMilestonesPanel.Size.Height);
            ArrangeRelatedPanel(BottomRelatedMilestonesPanel, finalSize.Height);
            BottomRelatedMilestonesPanel.Position = new Point(x, Position.Y + finalSize.Height / 2);
            return base.ArrangeOverride(finalSize);
        }

        private static void ArrangeRelatedPanel(MilestoneOnTaskPanel panel, double taskHeight)
        {
            panel.Position = new Point(0, 0);
            panel.TaskHeight = taskHeight;
            panel.Arrange(new Size(panel.MarkerRectangle.Size.Width, panel.Items.Count == 0 ? 0 : panel.MarkerRectangle.Size.Height));
        }
    }
}
