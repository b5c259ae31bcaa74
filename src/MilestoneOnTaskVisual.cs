/*
 * Arranges a milestone sitting on a task: details are centred horizontally at the visual's Y, and
 * the marker is raised from the bottom of the arranged height by an amount derived from
 * TaskHeight, which the panel sets before arranging.
 */
using System;
using LORBEREL.Common;
using LORBEREL.Common.Arrange;
using LORBEREL.Common.Dom;

namespace LORBEREL.Core.Visuals
{
    /// <summary>
    /// Visual for milestones above the task
    /// </summary>
    public class MilestoneOnTaskVisual : MilestoneVisual
    {
        private double _taskHeight;


        public double TaskHeight
        {
            get { return _taskHeight; }
            set { _taskHeight = value; }
        }

        protected override Size ArrangeOverrideNonFlagAboveTimeband(Size finalSize)
        {
            Details.Position = new Point(Details.DesiredSize.GetHorizontalCenterOffset(DesiredSize.Width), Position.Y);
            var localTaskHeight = CalculateLocalTaskHeight();
            Marker.Position = new Point((finalSize.Width - Marker.Size.Width) / 2, Position.Y + finalSize.Height - localTaskHeight);
            return new Size(DesiredSize);
        }

        /// <summary>
        /// TaskHeight 20 and marker 12 give 17 for pole placement and 6 for connector-centre; in an
        /// arranged height of 40 the marker top lands 23 or 34 below Y.
        /// </summary>
        private double CalculateLocalTaskHeight()
        {
            switch (DataContext.Style.PositionOnTask)
            {
                case MilestoneOnTaskPosition.PolePlaceTop:
                case MilestoneOnTaskPosition.PolePlaceBottom:
                    return (TaskHeight / 2) + (Marker.DesiredSize.Height) - 5d;
                case MilestoneOnTaskPosition.ConnectorCenterPlace:
                    return Marker.DesiredSize.Height / 2;
                default:
                    throw new Exception("Invalid MilestoneOnTaskPosition");
            }
        }
    }
}
