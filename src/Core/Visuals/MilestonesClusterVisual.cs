using System;
using System.Collections.Generic;
using LORBEREL.Common;
using LORBEREL.Common.Dom;
using LORBEREL.Common.Dom.Styles;

namespace LORBEREL.Core.Visuals
{
    /// <summary>
    /// Milestones too close to be shown apart: one marker, with the labels stacked above it and
    /// right of its centre, leaving room for the connector stubs that join them to the marker's line.
    /// </summary>
    public class MilestonesClusterVisual : BaseMilestoneVisual<IList<Milestone>, ClusteredMilestoneDetails>
    {
        private const double StubLength = 5;

        public Guid Id { get; set; }

        public Color ConnectorColor { get; set; }

        public ConnectorThickness ConnectorThickness { get; set; }

        /// <summary>
        /// The labels and the marker below them.
        /// </summary>
        public Size GetPayloadBoundingBox()
        {
            return new Size(
                Math.Max(Marker.DesiredSize.Width, Marker.DesiredSize.Width / 2 + StubLength + Details.DesiredSize.Width),
                Details.DesiredSize.Height + Marker.DesiredSize.Height);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            Details.Measure(availableSize);
            Marker.Measure(availableSize);
            return GetPayloadBoundingBox();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Marker.Arrange(Marker.DesiredSize);
            Marker.Position = new Point(Position.X, Position.Y + Details.DesiredSize.Height);
            Details.Position = new Point(Position.X + Marker.DesiredSize.Width / 2 + StubLength, Position.Y);
            Details.Arrange(Details.DesiredSize);
            return DesiredSize;
        }
    }
}
