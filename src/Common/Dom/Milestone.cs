using System;
using LORBEREL.Common.Dom.Styles;

namespace LORBEREL.Common.Dom
{
    /// <summary>
    /// A milestone of the timeline document.
    /// </summary>
    public class Milestone
    {
        public Guid Id { get; set; }

        public DateTime Date { get; set; }

        public bool HasPole { get; set; }

        public MilestoneStyle Style { get; set; } = new MilestoneStyle();

        public MilestonePosition Position { get; set; } = new MilestonePosition();

        public bool IsRightFlag { get; set; }

        public bool IsLeftFlag { get; set; }

        public bool IsVoid { get; set; }
    }

    public class MilestoneStyle
    {
        public MilestoneOnTaskPosition PositionOnTask { get; set; }

        public MilestoneShapes Shape { get; set; }

        public LineStyle ConnectorStyle { get; set; } = new LineStyle();

        public bool IsBelowTimeband { get; set; }
    }

    /// <summary>
    /// Where a milestone's label stands: placed automatically, or at a custom height.
    /// </summary>
    public class MilestonePosition
    {
        public bool IsCustom { get; set; }

        /// <summary>
        /// The custom height as a fraction of the panel height.
        /// </summary>
        public double CustomOffset { get; set; }

        public double GetAbsoluteOffset(double height)
        {
            return this.CustomOffset * height;
        }
    }

    /// <summary>
    /// A task of the timeline document.
    /// </summary>
    public class TaskDataObject
    {
        public Guid Id { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }
    }
}
