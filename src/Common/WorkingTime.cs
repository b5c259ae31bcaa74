using System;
using LORBEREL.Common.Dom;

namespace LORBEREL.Common
{
    public static class WorkingDaysManager
    {
        /// <summary>
        /// True when the day, named as in <see cref="DayOfWeek"/>, is one of the working days flags.
        /// </summary>
        public static bool DayIsWorkingDay(int workingDays, string dayName)
        {
            var day = Enum.Parse<WorkingDays>(dayName);
            return ((WorkingDays)workingDays & day) == day;
        }
    }

    public static class DateTimeRangeHelper
    {
        /// <summary>
        /// The working hours of the given date: its date at the start time until its date at the end time.
        /// </summary>
        public static DateTimeRange GetWorkingHoursForSpecificDate(DateTime date, TimeConfiguration timeConfiguration)
        {
            return new DateTimeRange
            {
                Start = date.Date + timeConfiguration.WorkdayStart,
                End = date.Date + timeConfiguration.WorkdayEnd
            };
        }
    }
}
