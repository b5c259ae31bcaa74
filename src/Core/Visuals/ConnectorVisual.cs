using System.Collections.Generic;
using LORBEREL.Common.Dom;

namespace LORBEREL.Core.Visuals
{
    /// <summary>
    /// What a connector line joins its milestone to.
    /// </summary>
    public enum ConnectedElement
    {
        Timeband,
        Task
    }

    /// <summary>
    /// A connector line, kept as whole segments and the visible pieces left of them.
    /// </summary>
    public class ConnectorVisual : Visual
    {
        /// <summary>
        /// Each whole segment of the line, with the pieces of it that are hidden.
        /// </summary>
        public Dictionary<Segment, List<Segment>> FullSegments { get; set; }

        public List<Segment> VisibleSegments { get; set; } = new List<Segment>();

        public ConnectedElement ConnectedElement { get; set; }

        public bool IsFlagConnector { get; set; }

        public float LineWeight { get; set; }

        public LineType LineType { get; set; }

        /// <summary>
        /// Makes the visible segments this connector's visual children.
        /// </summary>
        public void SetSegmentsAsVisualChildren()
        {
            ClearVisualChildren();
            foreach (var segment in VisibleSegments)
            {
                AddVisualChild(segment);
            }
        }
    }
}
