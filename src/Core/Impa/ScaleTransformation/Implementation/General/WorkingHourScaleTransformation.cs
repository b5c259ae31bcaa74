using System;
using LORBEREL.Common;
using LORBEREL.Common.Dom;

namespace LORBEREL.Core.Impa.ScaleTransformation.Implementation.General
{
    /// <summary>
    /// A scale on which only working time takes width: the working hours of each working day in
    /// the range. Nights and days off add nothing.
    /// </summary>
    public class WorkingHourScaleTransformation : IScaleTransformation
    {
        private readonly TimeConfiguration _workingHours;
        private readonly WorkingDays _workingDays;

        public WorkingHourScaleTransformation(DateTimeRange dateRange, TimeConfiguration workingHours, WorkingDays workingDays)
        {
            DateRange = dateRange;
            _workingHours = workingHours;
            _workingDays = workingDays;
        }

        public DateTimeRange DateRange { get; }

        public double DateToSegmentPosition(DateTime date, double width)
        {
            var total = GetWorkingTicks(DateRange.Start, DateRange.End);
            return total <= 0 ? 0 : GetWorkingTicks(DateRange.Start, date) / total * width;
        }

        public double DateRangeToSegmentWidth(DateTimeRange range, double width)
        {
            return DateToSegmentPosition(range.End, width) - DateToSegmentPosition(range.Start, width);
        }

        /// <summary>
        /// Working time from one date to another, negative when the second is earlier.
        /// </summary>
        private double GetWorkingTicks(DateTime from, DateTime to)
        {
            if (to < from)
            {
                return -GetWorkingTicks(to, from);
            }

            double ticks = 0;
            for (var day = from.Date; day <= to.Date; day = day.AddDays(1))
            {
                if (!WorkingDaysManager.DayIsWorkingDay((int)_workingDays, day.DayOfWeek.ToString()))
                {
                    continue;
                }

                var hours = DateTimeRangeHelper.GetWorkingHoursForSpecificDate(day, _workingHours);
                var start = hours.Start > from ? hours.Start : from;
                var end = hours.End < to ? hours.End : to;
                if (end > start)
                {
                    ticks += (end - start).Ticks;
                }
            }

            return ticks;
        }
    }
}
