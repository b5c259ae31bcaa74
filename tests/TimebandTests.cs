/*
 * Checks how a timeband lays out its end caps, scale container, scale, elapsed section and today
 * marker, and how working hours and working days bend the date scale. Band builds every band the
 * same way and measures and arranges it into 500 by 500 before returning, so each test only reads
 * positions and sizes. There are two scales: the default one from Build, and a working-hour scale
 * over the week from Monday, in which hours outside 8 to 16 and weekend days take no width.
 * TimelineTests reuses Band for its timelines.
 */
using System;
using System.Collections.Generic;
using LORBEREL.Common;
using LORBEREL.Common.Dom;
using LORBEREL.Common.Dom.Styles;
using LORBEREL.Core.Impa.ScaleTransformation.Implementation.General;
using LORBEREL.Core.Visuals;
using Xunit;

namespace Lorberel.Tests
{
    public class TimebandTests
    {
        // Monday 5 January 2026; the working-hour scale runs a week of 8 to 16 on weekdays: 40 hours.
        private static readonly DateTime Monday = new DateTime(2026, 1, 5);
        /// <summary>
        /// Working hours from 8 to 16 give 8 hours per working day, and five such days give the 40
        /// hours the office scale expectations divide by.
        /// </summary>
        private static readonly TimeConfiguration OfficeHours = new TimeConfiguration { WorkdayStart = TimeSpan.FromHours(8), WorkdayEnd = TimeSpan.FromHours(16) };
        /// <summary>
        /// Saturday and Sunday are left out, which is why Monday plus five days, a Saturday, counts
        /// as outside the working days.
        /// </summary>
        private const WorkingDays Weekdays = WorkingDays.Monday | WorkingDays.Tuesday | WorkingDays.Wednesday | WorkingDays.Thursday | WorkingDays.Friday;

        /// <summary>
        /// A 500 wide band 30 high: caps of 20 at 0 and 480, the container at 25 with 450 width,
        /// and a scale area of 440 from 35.
        /// </summary>
        internal static TimebandVisual Band(DateTime today, ShapeTypes elapsedShape = ShapeTypes.Rectangle, bool fillHeight = true, bool officeScale = false, bool markerAbove = false)
        {
            // The office scale covers exactly Monday to the next Monday, so the whole scale width
            // stands for the 40 working hours of that week; otherwise the range comes from
            // Build.Scale.
            var range = officeScale ? new DateTimeRange { Start = Monday, End = Monday.AddDays(7) } : Build.Scale().DateRange;
            // The container's margin of 5 and padding of 10 set where the scale and the elapsed
            // section start. Without the office scale, WorkdayEnd is 24 and every day counts, so
            // the default case skips no working time.
            var band = new TimebandVisual
            {
                Size = new Size(0, 30),
                MaxHeight = 30,
                LeftEndCaps = Build.Text("2026"),
                RightEndCaps = Build.Text("2027"),
                ScaleContainer = new ShapeVisual { Margin = new Thickness(5, 0, 5, 0), Padding = new Thickness(10, 2, 10, 2) },
                Scales = new List<TimebandScaleVisual> { new TimebandScaleVisual() },
                ElapsedTime = new ElapsedTimeVisual { ShapeType = elapsedShape, FillParentHeight = fillHeight, MaxHeight = 26 },
                TodayMarkerElement = new ShapeVisual(),
                TodayTextElement = Build.Text("Today"),
                ScaleTransformation = officeScale ? new WorkingHourScaleTransformation(range, OfficeHours, Weekdays) : Build.Scale(),
                Range = range,
                Today = today,
                WorkingHours = officeScale ? OfficeHours : new TimeConfiguration { WorkdayEnd = TimeSpan.FromHours(24) },
                WorkingDays = officeScale ? Weekdays : Build.AllDays,
                TodayMarkerAboveTimeband = markerAbove
            };
            // Measure comes before Arrange, and the tests assert only after both, since positions
            // are set by Arrange.
            band.Measure(new Size(500, 500));
            band.Arrange(new Size(500, 500));
            return band;
        }

        /// <summary>
        /// The caps are 20 wide at either end and centred vertically at (30 - 12) / 2 = 9. The
        /// container starts at 20 + 5 = 25 and spans 500 - 2 × 20 - 2 × 5 = 450. The scale is inset
        /// by the padding: it starts at 25 + 10 = 35 and 2 down, and is 450 - 20 = 430 wide and 30
        /// - 4 = 26 high.
        /// </summary>
        [Fact]
        public void EndCapsContainerAndScalesAreLaidOutAcrossTheBand()
        {
            var band = Band(Build.Start.AddDays(50));

            Assert.Equal(new Size(500, 30), band.DesiredSize);
            Assert.Equal(new Point(0, 9), band.LeftEndCaps.Position);
            Assert.Equal(new Point(480, 9), band.RightEndCaps.Position);
            Assert.Equal(new Point(25, 0), band.ScaleContainer.Position);
            Assert.Equal(new Size(450, 30), band.ScaleContainer.Size);
            Assert.Equal(new Point(35, 2), band.Scales[0].Position);
            Assert.Equal(new Size(430, 26), band.Scales[0].Size);
        }

        /// <summary>
        /// In every case the elapsed section starts at the container's x of 25, so its width
        /// includes the 10 of padding before the scale. Rectangles fill the 26 height at y 0, while
        /// the other shapes change the height and y, for example a house at day 50 keeps 26 but
        /// sits 4 lower.
        /// </summary>
        [Theory]
        [InlineData(ShapeTypes.Rectangle, 50, 230, 26, 0)]
        [InlineData(ShapeTypes.Rectangle, 5, 37, 26, 0)]
        [InlineData(ShapeTypes.House, 50, 230, 26, 4)]
        [InlineData(ShapeTypes.Triangle, 3, 23.2, 16, 14)]
        [InlineData(ShapeTypes.House, 5, 32, 26 / 1.325, 30 - 26 / 1.325)]
        public void TheElapsedSectionFillsTheContainerToToday(ShapeTypes shape, int day, double width, double height, double y)
        {
            var elapsed = Band(Build.Start.AddDays(day), shape).ElapsedTime;

            Assert.Equal(width, elapsed.Size.Width, 3);
            Assert.Equal(height, elapsed.Size.Height, 3);
            Assert.Equal(25, elapsed.Position.X);
            Assert.Equal(y, elapsed.Position.Y, 3);
        }

        /// <summary>
        /// Without FillParentHeight the section is a fifth of the band, 30 / 5 = 6 high, and sits
        /// on the marker's side: at y 0 when the marker is above and at 30 - 6 = 24 when it is
        /// below. It starts at the scale's 35 rather than 25, so it is 10 narrower than the 230 a
        /// filling section reaches at day 50.
        /// </summary>
        [Theory]
        [InlineData(false, 24)]
        [InlineData(true, 0)]
        public void AnElapsedSectionThatDoesNotFillTheHeightIsAFifthOnTheMarkerSide(bool markerAbove, double y)
        {
            var elapsed = Band(Build.Start.AddDays(50), fillHeight: false, markerAbove: markerAbove).ElapsedTime;

            Assert.Equal(new Size(220, 6), elapsed.Size);
            Assert.Equal(new Point(35, y), elapsed.Position);
        }

        /// <summary>
        /// The marker is 30 / 3.5 wide and centred on x 255, the end of the elapsed section at 25 +
        /// 230. Below the band the marker starts at 30 and its text at 40; above, the marker is at
        /// -10 and the text a further 12 up at -22. The text is centred as well, at 255 - 25 / 2 =
        /// 242.5.
        /// </summary>
        [Theory]
        [InlineData(false, 30, 40)]
        [InlineData(true, -10, -22)]
        public void TheTodayMarkerAndTextStandAtTheEndOfTheElapsedSection(bool markerAbove, double markerY, double textY)
        {
            var band = Band(Build.Start.AddDays(50), markerAbove: markerAbove);

            Assert.Equal(30 / 3.5, band.TodayMarkerElement.Size.Width, 3);
            Assert.Equal(255, band.TodayMarkerElement.Position.X + band.TodayMarkerElement.Size.Width / 2, 3);
            Assert.Equal(markerY, band.TodayMarkerElement.Position.Y, 3);
            Assert.Equal(new Point(242.5, textY), band.TodayTextElement.Position);
            Assert.Equal(Visibility.Visible, band.TodayMarkerElement.Visibility);
        }

        /// <summary>
        /// Three todays that hide the marker: a day before the range on the default scale, Tuesday
        /// at 20:00 after the 16:00 end of work, and Saturday at 10:00, which is not among
        /// Weekdays. The last two use the office scale.
        /// </summary>
        public static IEnumerable<object[]> HiddenTodays()
        {
            yield return new object[] { Build.Start.AddDays(-1), false };
            yield return new object[] { Monday.AddDays(1).AddHours(20), true };
            yield return new object[] { Monday.AddDays(5).AddHours(10), true };
        }

        /// <summary>
        /// The marker and the text are both hidden, and the elapsed section keeps the 37 width
        /// asserted for all three cases.
        /// </summary>
        [Theory]
        [MemberData(nameof(HiddenTodays))]
        public void TodayIsHiddenOutsideTheRangeTheWorkingHoursOrTheWorkingDays(DateTime today, bool officeScale)
        {
            var band = Band(today, officeScale: officeScale);

            Assert.Equal(Visibility.Hidden, band.TodayMarkerElement.Visibility);
            Assert.Equal(Visibility.Hidden, band.TodayTextElement.Visibility);
            Assert.Equal(37, band.ElapsedTime.Size.Width);
        }

        /// <summary>
        /// Monday at 16:00 ends 8 of the week's 40 working hours, so the width is 440 × 8 / 40 + 10
        /// = 98 with the padding. Tuesday at 8:00 adds nothing because the night is skipped, and
        /// Tuesday at noon reaches 12 hours, giving 142. The full week maps to the whole 440, and
        /// Friday 16:00 to Monday 8:00 maps to 0.
        /// </summary>
        [Fact]
        public void NightsAndWeekendsAddNoElapsedWidth()
        {
            var mondayEvening = Band(Monday.AddHours(16), officeScale: true).ElapsedTime.Size.Width;
            var tuesdayMorning = Band(Monday.AddDays(1).AddHours(8), officeScale: true).ElapsedTime.Size.Width;
            var tuesdayNoon = Band(Monday.AddDays(1).AddHours(12), officeScale: true).ElapsedTime.Size.Width;
            var fridayEvening = Band(Monday.AddDays(4).AddHours(16), officeScale: true);

            Assert.Equal(440 * 8 / 40 + 10, mondayEvening, 3);
            Assert.Equal(mondayEvening, tuesdayMorning, 3);
            Assert.Equal(440 * 12 / 40 + 10, tuesdayNoon, 3);
            Assert.Equal(440, fridayEvening.ScaleTransformation.DateRangeToSegmentWidth(new DateTimeRange { Start = Monday, End = Monday.AddDays(7) }, 440), 3);
            Assert.Equal(0, fridayEvening.ScaleTransformation.DateRangeToSegmentWidth(new DateTimeRange { Start = Monday.AddDays(4).AddHours(16), End = Monday.AddDays(7).AddHours(8) }, 440), 3);
        }

        /// <summary>
        /// Starting above, AutoArrangeTodayMarker(true) moves the marker below the band and mirrors
        /// it, at 30 with the text at 40, and drops the narrow elapsed section to y 24. False
        /// brings it back above unmirrored, at -10 with the text at -22 and the section at 0. Null
        /// hides both marker and text. Each call repositions at once, with no further Arrange.
        /// </summary>
        [Fact]
        public void AutoArrangeMovesTheMarkerBelowAboveOrHidesIt()
        {
            var band = Band(Build.Start.AddDays(50), fillHeight: false, markerAbove: true);

            band.AutoArrangeTodayMarker(true);
            Assert.False(band.TodayMarkerAboveTimeband);
            Assert.Equal(LayoutTransformTypes.ScaleMirrorX, band.TodayMarkerElement.Transform);
            Assert.Equal(30, band.TodayMarkerElement.Position.Y);
            Assert.Equal(40, band.TodayTextElement.Position.Y);
            Assert.Equal(24, band.ElapsedTime.Position.Y);

            band.AutoArrangeTodayMarker(false);
            Assert.True(band.TodayMarkerAboveTimeband);
            Assert.Equal(LayoutTransformTypes.None, band.TodayMarkerElement.Transform);
            Assert.Equal(-10, band.TodayMarkerElement.Position.Y);
            Assert.Equal(-22, band.TodayTextElement.Position.Y);
            Assert.Equal(0, band.ElapsedTime.Position.Y);

            band.AutoArrangeTodayMarker(null);
            Assert.Equal(Visibility.Hidden, band.TodayMarkerElement.Visibility);
            Assert.Equal(Visibility.Hidden, band.TodayTextElement.Visibility);
        }
    }
}
