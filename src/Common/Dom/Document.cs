/*
 * Holds the document's swimlanes, the working-day times, the working-days flags and the line,
 * task-milestone and shape enums.
 */
using System;
using System.Collections.Generic;

namespace LORBEREL.Common.Dom
{
    public class TimelineDocument
    {
        public List<Swimlane> Swimlanes { get; } = new List<Swimlane>();
    }

    public class Swimlane
    {
        public string Title { get; set; }
    }

    /// <summary>
    /// The working day's start and end time.
    /// </summary>
    public class TimeConfiguration
    {
        /// <summary>
        /// It defaults to TimeSpan.Zero, so a day with only WorkdayEnd set starts at midnight.
        /// </summary>
        public TimeSpan WorkdayStart { get; set; }

        public TimeSpan WorkdayEnd { get; set; }
    }

    /// <summary>
    /// Days combine bitwise: Monday | Friday is 17, and all seven together are 127.
    /// </summary>
    [Flags]
    public enum WorkingDays
    {
        Monday = 1,
        Tuesday = 2,
        Wednesday = 4,
        Thursday = 8,
        Friday = 16,
        Saturday = 32,
        Sunday = 64
    }

    public enum LineType
    {
        Segment,
        Solid
    }

    public enum MilestoneOnTaskPosition
    {
        PolePlaceTop,
        PolePlaceBottom,
        ConnectorCenterPlace
    }

    public enum MilestoneShapes
    {
        Vertical,
        Flag,
        Star,
        MarkerLeft,
        Triangle
    }
}
