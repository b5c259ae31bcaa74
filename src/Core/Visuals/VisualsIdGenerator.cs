using System;

namespace LORBEREL.Core.Visuals
{
    public enum VisualTimelineElementType
    {
        GridlineForTickmark,
        Milestone,
        Connector
    }

    public enum VisualGridlineElementPart
    {
        TopPanel,
        BottomPanel
    }

    public enum VisualClusterElementPart
    {
        Connector
    }

    public static class VisualsIdGenerator
    {
        /// <summary>
        /// An id built from the element type, the part and the data object's id.
        /// </summary>
        public static string GenerateUniqueId(Guid id, VisualTimelineElementType elementType, Enum part)
        {
            return elementType + "_" + part + "_" + id.ToString("N");
        }
    }
}
