/*
 * Stacks a list of milestone detail visuals in one column. The constructor registers each one as a
 * visual child. Measuring sizes the column to the widest child and the sum of all child heights,
 * and arranging places the children top to bottom, starting at this visual's own Position.
 */
using System.Collections.Generic;
using System.Linq;
using LORBEREL.Common;
using LORBEREL.Common.Dom;

namespace LORBEREL.Core.Visuals
{
    /// <summary>
    /// Detail visual for cluster visuals
    /// </summary>
    /// <remarks>
    /// Hot spot is reverted to position (top-left corner is the (0;0) point.
    /// </remarks>
    public class ClusteredMilestoneDetails : DataBoundVisual<IList<Milestone>>
    {
        private readonly List<MilestoneDetailsVisual> milestonesList;

        public ClusteredMilestoneDetails(List<MilestoneDetailsVisual> milestoneList)
        {
            milestonesList = milestoneList;
            foreach (var milestoneDetailsVisual in milestoneList)
            {
                AddVisualChild(milestoneDetailsVisual);
            }
        }

        /// <summary>
        /// Gets if cluster visual - the detail is collection of a list of milestone visuals.
        /// </summary>
        public List<MilestoneDetailsVisual> MilestonesList
        {
            get { return milestonesList; }
        }

        protected override LORBEREL.Common.Size MeasureOverride(LORBEREL.Common.Size availableSize)
        {
            foreach (var m in this.MilestonesList)
            {
                m.Measure(availableSize);
            }

            // Max throws on an empty list, so at least one milestone visual is needed. For
            // example, children of 80x20 and 120x30 give a column 120 wide and 50 high.
            var maxMilestoneWidth = this.MilestonesList.Max(m => m.DesiredSize.Width);
            var heightForMilestones = this.MilestonesList.Sum(m => m.DesiredSize.Height);

            return base.MeasureOverride(new LORBEREL.Common.Size(maxMilestoneWidth, heightForMilestones));
        }

        protected override LORBEREL.Common.Size ArrangeOverride(LORBEREL.Common.Size finalSize)
        {
            var verticalOffset = this.Position.X;
            var horizontalOffset = this.Position.Y;
            
            foreach (var m in this.MilestonesList)
            {
                // Each child is arranged at its own desired size. x stays at this visual's
                // Position.X while y grows by the child's Size.Height, so from Position (10,5)
                // heights of 20 and 30 put the children at y 5 and 25.
                m.Arrange(m.DesiredSize);
                m.Position = new Point(verticalOffset, horizontalOffset);
                horizontalOffset += m.Size.Height;
            }

            return base.ArrangeOverride(finalSize);
        }
    }
}
