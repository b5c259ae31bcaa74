using System;
using LORBEREL.Common;
using LORBEREL.Core.Visuals;

namespace LORBEREL.Core.Impa
{
    /// <summary>
    /// Where a label's box stands against its milestone's X.
    /// </summary>
    public enum PbbPosition
    {
        Centered,
        Left,
        Right
    }

    /// <summary>
    /// One box for label placement. Heights run upward from the band's edge (0).
    /// </summary>
    public class ImpaItemData
    {
        /// <summary>
        /// The payload bounding box: the size of the label with its marker.
        /// </summary>
        public Size Pbb { get; set; }

        public double MilestoneXPosition { get; set; }

        public Guid MilestoneId { get; set; }

        public double Bottom { get; set; }

        /// <summary>
        /// The lowest the box may stand.
        /// </summary>
        public double MinBottom { get; set; }

        public double Top { get; set; }

        /// <summary>
        /// The Top is given and placement keeps it.
        /// </summary>
        public bool TopIsCustom { get; set; }

        /// <summary>
        /// Written by placement.
        /// </summary>
        public double Left { get; set; }

        public PbbPosition Position { get; set; }

        public Visual Visual { get; set; }

        /// <summary>
        /// A fixed obstacle: its box is centred on its X, with its top at Top.
        /// </summary>
        public bool IsReserved { get; set; }

        internal double Right
        {
            get { return Left + Pbb.Width; }
        }
    }

    public class ImpaOptions
    {
        /// <summary>
        /// The space kept between two boxes.
        /// </summary>
        public double Spacing { get; set; }
    }
}
