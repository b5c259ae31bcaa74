using System;
using LORBEREL.Common;

namespace LORBEREL.Core.Impa.ScaleTransformation
{
    /// <summary>
    /// Maps dates to horizontal positions within a given width.
    /// </summary>
    public interface IScaleTransformation
    {
        DateTimeRange DateRange { get; }

        double DateToSegmentPosition(DateTime date, double width);

        double DateRangeToSegmentWidth(DateTimeRange range, double width);
    }
}
