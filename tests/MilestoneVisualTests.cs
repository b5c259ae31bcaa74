/*
 * Checks the layout of milestone labels and markers against fixed sizes. A details visual stacks a
 * title and a date, a cluster stacks several details, and a milestone places its marker beside or
 * below its details depending on its shape. Each test builds its visuals through Build and runs
 * Measure before Arrange, because arranged positions and the payload box come from the measured
 * sizes. In the expectations "Title" measures 25 wide, "Date" 20 wide, a text line is 12 high and
 * a marker is 10 wide and high.
 */
using System.Collections.Generic;
using LORBEREL.Common;
using LORBEREL.Common.Dom;
using LORBEREL.Common.Dom.Styles;
using LORBEREL.Core.Visuals;
using Xunit;

namespace Lorberel.Tests
{
    public class MilestoneVisualTests
    {
        /// <summary>
        /// A 500 by 500 room passed to every Measure; the expected sizes in these tests stay far
        /// below it.
        /// </summary>
        private static readonly Size Room = new Size(500, 500);

        /// <summary>
        /// Details for milestone 0 with a spacing of 2 between the two texts, so the stacked height
        /// is 12 + 2 + 12 = 26, which matches the 40 by 26 box the arrange theory uses.
        /// </summary>
        private static MilestoneDetailsVisual Details(bool dateAbove, HorizontalAlignment alignment)
        {
            var details = Build.Details(Build.Milestone(0), "Title", "Date");
            details.Spacing = 2;
            details.ShowDateAboveTitle = dateAbove;
            details.HorizontalContentAlignment = alignment;
            return details;
        }

        /// <summary>
        /// The width is that of the wider text, 25 for the title, and the height adds both lines
        /// and the spacing. Once the date is Gone the spacing goes with it, so the height drops to
        /// the title's 12 rather than 14.
        /// </summary>
        [Fact]
        public void DetailsStackTitleAndDateWithSpacingUnlessOneIsGone()
        {
            var details = Details(false, HorizontalAlignment.Left);
            details.Measure(Room);
            Assert.Equal(25, details.DesiredSize.Width);
            Assert.Equal(12 + 2 + 12, details.DesiredSize.Height);

            details.DateTextElement.Visibility = Visibility.Gone;
            details.Measure(Room);
            Assert.Equal(12, details.DesiredSize.Height);
        }

        /// <summary>
        /// Arranged into 40 by 26, right alignment gives 40 - 25 = 15 for the title and 40 - 20 =
        /// 20 for the date, and centring halves those to 7.5 and 10. The lower text starts at 12 +
        /// 2 = 14, and dateAbove swaps which text takes that row.
        /// </summary>
        [Theory]
        [InlineData(HorizontalAlignment.Left, false, 0, 0, 0, 14)]
        [InlineData(HorizontalAlignment.Right, false, 15, 0, 20, 14)]
        [InlineData(HorizontalAlignment.Center, false, 7.5, 0, 10, 14)]
        [InlineData(HorizontalAlignment.Left, true, 0, 14, 0, 0)]
        public void DetailsArrangeTheirTextsInOrderAndAlignment(HorizontalAlignment alignment, bool dateAbove, double titleX, double titleY, double dateX, double dateY)
        {
            var details = Details(dateAbove, alignment);
            // The position is set before Measure and Arrange, and the text positions asserted
            // below include this offset of (100, 50), so they are in the parent's frame rather
            // than relative to the details.
            details.Position = new Point(100, 50);
            details.Measure(Room);
            details.Arrange(new Size(40, 26));

            Assert.Equal(new Point(100 + titleX, 50 + titleY), details.TitleTextElement.Position);
            Assert.Equal(new Point(100 + dateX, 50 + dateY), details.DateTextElement.Position);
        }

        /// <summary>
        /// The cluster is as wide as its widest member, 55 for "Much longer", and as high as both
        /// members stacked, 2 × 24, each member counting two lines with no spacing. Arrange places
        /// the first member at the cluster's own position and the second 24 below it, at y 7 + 24 =
        /// 31.
        /// </summary>
        [Fact]
        public void ClusteredDetailsStackTheirLabelsFromTheirPosition()
        {
            var first = Build.Details(Build.Milestone(0), "Short", "D");
            var second = Build.Details(Build.Milestone(1), "Much longer", "D");
            var cluster = new ClusteredMilestoneDetails(new List<MilestoneDetailsVisual> { first, second });

            cluster.Measure(Room);
            // The position is set between Measure and Arrange, and the members take theirs from
            // it, as the expected (5, 7) shows.
            cluster.Position = new Point(5, 7);
            cluster.Arrange(cluster.DesiredSize);

            Assert.Equal(new Size(55, 48), cluster.DesiredSize);
            Assert.Equal(new Point(5, 7), first.Position);
            Assert.Equal(new Point(5, 31), second.Position);
        }

        /// <summary>
        /// A Vertical shape puts the 10 wide marker beside the 25 by 24 details, while the default
        /// shape stacks the marker's 10 under them.
        /// </summary>
        [Fact]
        public void MilestoneIsMeasuredSideBySideOrStackedByShape()
        {
            var vertical = Build.MilestoneVisual<MilestoneVisual>(0, "Title", shape: MilestoneShapes.Vertical);
            vertical.Measure(Room);
            Assert.Equal(new Size(25 + 10, 24), vertical.DesiredSize);

            var stacked = Build.MilestoneVisual<MilestoneVisual>(0, "Title");
            stacked.Left = 100;
            stacked.Measure(Room);
            Assert.Equal(new Size(25, 24 + 10), stacked.DesiredSize);

            // With Left cut to 10 the width falls to 10 and the texts wrap. The expected height
            // counts three title lines and two date lines of 12 each, plus the 10 high marker
            // below.
            stacked.Left = 10;
            stacked.Measure(Room);
            Assert.Equal(new Size(10, 12 * 3 + 12 * 2 + 10), stacked.DesiredSize);

            var markerLeft = Build.MilestoneVisual<MilestoneVisual>(0, "Title", shape: MilestoneShapes.MarkerLeft);
            markerLeft.Left = 300;
            // The marker's horizontal margins of 1 each add 2 to the side-by-side width, giving 25
            // + 10 + 2.
            markerLeft.Marker.Margin = new Thickness(1, 0, 1, 0);
            markerLeft.Measure(Room);
            Assert.Equal(25 + 10 + 2, markerLeft.DesiredSize.Width);
        }

        /// <summary>
        /// The ball marker is centred vertically against the 24 high details, at (24 - 10) / 2 = 7,
        /// and the details start right of the 10 wide marker. A flag puts the marker after the 25
        /// wide details instead. The default shape, arranged into 25 by 60, centres the marker
        /// horizontally at (25 - 10) / 2 = 7.5 and pushes it to the bottom, at 60 - 10 = 50.
        /// </summary>
        [Fact]
        public void MilestoneArrangesBallFlagAndOtherShapes()
        {
            var ball = Build.MilestoneVisual<MilestoneVisual>(0, "Title", ShapeTypes.Ball, MilestoneShapes.Vertical);
            ball.DataContext.Style.ConnectorStyle.LineWeight = 2;
            ball.Measure(Room);
            ball.Arrange(ball.DesiredSize);
            Assert.Equal(new Point(1, 7), ball.Marker.Position);
            Assert.Equal(new Point(10, 0), ball.Details.Position);
            Assert.Equal(new Size(35, 24), ball.Size);

            var flag = Build.MilestoneVisual<MilestoneVisual>(0, "Title", ShapeTypes.FlagVerticallyAligned, MilestoneShapes.Flag);
            flag.Measure(Room);
            flag.Arrange(flag.DesiredSize);
            Assert.Equal(new Point(25, 7), flag.Marker.Position);
            Assert.Equal(new Point(0, 0), flag.Details.Position);

            var other = Build.MilestoneVisual<MilestoneVisual>(0, "Title");
            other.Left = 100;
            other.Measure(Room);
            other.Arrange(new Size(25, 60));
            Assert.Equal(new Point(0, 0), other.Details.Position);
            Assert.Equal(new Point(7.5, 50), other.Marker.Position);
        }

        /// <summary>
        /// With the connector line weight at 2, the expected flag payload carries an extra 1 over
        /// 25 + 10. The ball with the default weight gives 35, and the stacked milestone's payload
        /// is the details alone, 25 by 24, without the 10 of the marker counted in its desired
        /// height of 34.
        /// </summary>
        [Fact]
        public void PayloadBoxAndFlagTitleTopFollowTheShape()
        {
            var flag = Build.MilestoneVisual<MilestoneVisual>(0, "Title", ShapeTypes.FlagVerticallyAligned, MilestoneShapes.Flag);
            flag.DataContext.Style.ConnectorStyle.LineWeight = 2;
            flag.Measure(Room);
            flag.Arrange(flag.DesiredSize);
            Assert.Equal(new Size(25 + 10 + 1, 24), flag.GetPayloadBoundingBox());
            // The title top is 7 above the marker position passed in, the same 7 that centres the
            // marker on the 24 high details.
            Assert.Equal(100 - 7, flag.CalcFlagMilestoneTitleTopPositionFromMarkerPosition(100));

            // Setting IsBelowTimeband changes the result without a new Measure, so the calculation
            // reads the style on each call.
            flag.DataContext.Style.IsBelowTimeband = true;
            Assert.Equal(100 + 5 + 12 - 12, flag.CalcFlagMilestoneTitleTopPositionFromMarkerPosition(100));

            var ballAbove = Build.MilestoneVisual<MilestoneVisual>(0, "Title", ShapeTypes.BallAbove, MilestoneShapes.Vertical);
            ballAbove.Measure(Room);
            Assert.Equal(new Size(35, 24), ballAbove.GetPayloadBoundingBox());
            var stacked = Build.MilestoneVisual<MilestoneVisual>(0, "Title");
            stacked.Left = 100;
            stacked.Measure(Room);
            Assert.Equal(new Size(25, 24), stacked.GetPayloadBoundingBox());
        }
    }
}
