using System;

namespace LORBEREL.Core.Visuals
{
    /// <summary>
    /// A line whose horizontal place is given by a date.
    /// </summary>
    public class GridlineVisual : LineVisual
    {
        /// <summary>
        /// Holds a date, not a coordinate. Another step has to map it to an X value before drawing.
        /// </summary>
        private DateTime dateAsHorizontalPosition;

        public GridlineVisual()
        {
        }

        /// <summary>
        /// Gets/ Sets the date to be used.
        /// </summary>
        public DateTime DateAsHorizontalPosition
        {
            get { return dateAsHorizontalPosition; }
            set { dateAsHorizontalPosition = value; }
        }
    }
}
