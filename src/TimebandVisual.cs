/*
 * Lays out a time band as a left end cap, a scale container holding scale visuals, and a right end
 * cap, plus an optional elapsed-time shape and a today marker with its text. Callers set the scale
 * transformation, range, working hours and days, today's date and the child visuals before layout,
 * and the child setters pass each element to SetVisualChild or AddVisualChild. MeasureOverride
 * measures the end caps first, because the scale container gets whatever width they leave, and
 * then measures the scales inside the container's padding. ArrangeOverride places the caps and the
 * container, turns the span from range start to today into a pixel width, and uses that width to
 * size the elapsed shape and centre the today marker. AutoArrangeTodayMarker can later move the
 * marker above or below the band, or hide it.
 */
using LORBEREL.Core.Impa.ScaleTransformation;
using LORBEREL.Core.Impa.ScaleTransformation.Implementation.General;
using LORBEREL.Common;
using LORBEREL.Common.Dom;
using LORBEREL.Common.Dom.Styles;
using System;
using System.Collections.Generic;
using LORBEREL.Core.Impa;

namespace LORBEREL.Core.Visuals
{
    /// <summary>
    /// Visual representation of a Time Band
    /// </summary>
    public class TimebandVisual : ShapeVisual
    {

        #region [Ratios for repositioning elapsed time]
        // These two constants are used for a simple but not complete algorithm
        // to reposition the Middley Timebars' elapsed time viz. elements within
        // the very limited space that they have available.
        // If the elapsed time section size is less than 20px, then the height of
        // the elapsed time section is divided by SmallElapsedTimeRatio. The next adjustment down,
        // less than 30px, also divides it by some ratio between 1 and 2. 
        private const float SmallElapsedTimeRatio = 1.625F; // 13px/8px
        /// <summary>
        /// ArrangeOverride applies these ratios only to House and Triangle elapsed shapes, keyed on
        /// elapsed width: below 20 it uses the small ratio, from 20 to under 30 this one, and at 30
        /// or more it keeps the container height.
        /// </summary>
        private const float MediumElapsedTimeRatio = 1.325F;
        #endregion
        /// <summary>
        /// ArrangeOverride uses this to convert a date range into a pixel width, and IsTodayVisible
        /// reads its DateRange, so it must be set before layout.
        /// </summary>
        private LORBEREL.Core.Impa.ScaleTransformation.IScaleTransformation scaleTransformation;
        /// <summary>
        /// Only Start is read here, as the left end of the elapsed span that ends at Today.
        /// </summary>
        private LORBEREL.Common.DateTimeRange range;
        /// <summary>
        /// Read only by IsTodayVisible, and only when the scale transformation is exactly a
        /// WorkingHourScaleTransformation.
        /// </summary>
        private LORBEREL.Common.Dom.TimeConfiguration workingHours;
        /// <summary>
        /// Cast to int and passed to WorkingDaysManager together with the day-of-week name.
        /// </summary>
        private LORBEREL.Common.Dom.WorkingDays workingDays;
        /// <summary>
        /// Marks the right end of the elapsed span, and so the horizontal centre of the today
        /// marker.
        /// </summary>
        private System.DateTime today;
        private LORBEREL.Common.Rectangle markerRectangle;
        /// <summary>
        /// Picks the side of the container that holds the marker and text, and also the thin
        /// elapsed bar when that bar does not fill the height; AutoArrangeTodayMarker rewrites it.
        /// </summary>
        private bool todayMarkerAboveTimeband;
        private LORBEREL.Core.Visuals.ShapeVisual todayMarkerElement;
        private LORBEREL.Core.Visuals.TextVisual todayTextElement;
        private LORBEREL.Core.Visuals.TextVisual leftEndCaps;
        private LORBEREL.Core.Visuals.TextVisual rightEndCaps;
        private LORBEREL.Core.Visuals.ShapeVisual scaleContainer;
        private LORBEREL.Core.Visuals.TimebandScaleVisual topScaleMarkings;
        /// <summary>
        /// Both layout passes iterate this list, so it must be assigned before Measure or Arrange
        /// runs.
        /// </summary>
        private System.Collections.Generic.List<LORBEREL.Core.Visuals.TimebandScaleVisual> scales;
        /// <summary>
        /// Layout arranges this only when it is an ElapsedTimeVisual that is not Hidden;
        /// MeasureOverride skips it when null.
        /// </summary>
        private LORBEREL.Core.Visuals.ShapeVisual elapsedTime;
        /// <summary>
        /// Constructor
        /// </summary>
        public TimebandVisual() :
            base()
        {

            this.VisualOrigin = LORBEREL.Common.VisualOrigin.TopLeftCorner;
        }

        /// <summary>
        /// Scale transformation
        /// </summary>
        public LORBEREL.Core.Impa.ScaleTransformation.IScaleTransformation ScaleTransformation
        {
            get
            {
                return this.scaleTransformation;
            }

            set
            {
                this.scaleTransformation = value;
            }
        }

        /// <summary>
        /// Range the time band covers
        /// </summary>
        internal LORBEREL.Common.DateTimeRange Range
        {
            get
            {
                return this.range;
            }

            set
            {
                this.range = value;
            }
        }

        /// <summary>
        /// Time configuration of time band for working hours.
        /// </summary>
        internal LORBEREL.Common.Dom.TimeConfiguration WorkingHours
        {
            get
            {
                return this.workingHours;
            }

            set
            {
                this.workingHours = value;
            }
        }

        /// <summary>
        /// Working days of this time band
        /// </summary>
        internal LORBEREL.Common.Dom.WorkingDays WorkingDays
        {
            get
            {
                return this.workingDays;
            }

            set
            {
                this.workingDays = value;
            }
        }

        /// <summary>
        /// Today viz. timeband boundary marker location
        /// </summary>
        internal System.DateTime Today
        {
            get
            {
                return this.today;
            }

            set
            {
                this.today = value;
            }
        }

        /// <summary>
        /// Rectangle of the time band
        /// </summary>
        internal LORBEREL.Common.Rectangle MarkerRectangle
        {
            get
            {
                return this.markerRectangle;
            }

            set
            {
                this.markerRectangle = value;
            }
        }

        /// <summary>
        /// True if today viz. in the timeband's upper half 
        /// </summary>
        internal bool TodayMarkerAboveTimeband
        {
            get
            {
                return this.todayMarkerAboveTimeband;
            }

            set
            {
                this.todayMarkerAboveTimeband = value;
            }
        }

        /// <summary>
        /// Today viz. marker, a visual element of the timeband, representing elapsed time
        /// </summary>
        public LORBEREL.Core.Visuals.ShapeVisual TodayMarkerElement
        {
            get
            {
                return this.todayMarkerElement;
            }

            set
            {
                // Passing the field by reference lets SetVisualChild assign it, so no separate
                // assignment follows.
                this.SetVisualChild(ref this.todayMarkerElement, value);
            }
        }

        /// <summary>
        /// Today viz. string, a visual element of the timeband
        /// </summary>
        public LORBEREL.Core.Visuals.TextVisual TodayTextElement
        {
            get
            {
                return this.todayTextElement;
            }

            set
            {
                this.SetVisualChild(ref this.todayTextElement, value);
            }
        }

        /// <summary>
        /// Left end caps, a time band visual element
        /// </summary>
        public LORBEREL.Core.Visuals.TextVisual LeftEndCaps
        {
            get
            {
                return this.leftEndCaps;
            }

            set
            {
                this.SetVisualChild(ref this.leftEndCaps, value);
            }
        }

        /// <summary>
        /// Right end caps, a time band visual element
        /// </summary>
        public LORBEREL.Core.Visuals.TextVisual RightEndCaps
        {
            get
            {
                return this.rightEndCaps;
            }

            set
            {
                this.SetVisualChild(ref this.rightEndCaps, value);
            }
        }

        /// <summary>
        /// Scale container
        /// </summary>
        public LORBEREL.Core.Visuals.ShapeVisual ScaleContainer
        {
            get
            {
                return this.scaleContainer;
            }

            set
            {
                this.SetVisualChild(ref this.scaleContainer, value);
            }
        }

        /// <summary>
        /// Top scale markings
        /// </summary>
        public LORBEREL.Core.Visuals.TimebandScaleVisual TopScaleMarkings
        {
            get
            {
                return this.topScaleMarkings;
            }

            set
            {
                this.SetVisualChild(ref this.topScaleMarkings, value);
            }
        }

        /// <summary>
        /// Scale markings (and labels)
        /// </summary>
        public System.Collections.Generic.List<LORBEREL.Core.Visuals.TimebandScaleVisual> Scales
        {
            get
            {
                return this.scales;
            }

            set
            {
                this.scales = value;
                // Each element of the new list is added as a visual child; elements of a
                // previously assigned list are not removed here.
                this.scales.ForEach(this.AddVisualChild);
            }
        }

        /// <summary>
        /// Elapsed time section covering the available date range.
        /// </summary>
        public LORBEREL.Core.Visuals.ShapeVisual ElapsedTime
        {
            get
            {
                return this.elapsedTime;
            }

            set
            {
                this.elapsedTime = value;
                // Added as a child on every assignment, without removing the previous elapsed
                // shape.
                this.AddVisualChild(value);
            }
        }

        /// <summary>
        /// Returns the horizontal space a text visual takes, desired width plus left and right
        /// margins, or 0 when Hidden so that a hidden cap leaves its space to the scale container.
        /// Example: desired width 40 with margins 4 and 6 gives 50. It reads DesiredSize, so the
        /// visual must already be measured.
        /// </summary>
        internal double GetHorizontalExtent(LORBEREL.Core.Visuals.TextVisual visual)
        {
            if (visual.Visibility != LORBEREL.Common.Visibility.Hidden)
            {
                LORBEREL.Common.Size desiredSize = visual.DesiredSize;
                return desiredSize.Width + visual.Margin.Left + visual.Margin.Right;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Reports the full available width, and as height the largest of the two caps' desired
        /// heights and the container height. The caps are measured first because
        /// GetScaleContainerSize subtracts their measured extents, and the container is measured
        /// before the elapsed shape and the scales because both are sized from its DesiredSize.
        /// </summary>
        protected override LORBEREL.Common.Size MeasureOverride(LORBEREL.Common.Size availableSize) 
        {
            LORBEREL.Common.Size desiredSize = new LORBEREL.Common.Size(0, 0);
            LeftEndCaps.Measure(availableSize);
            desiredSize.Height = Math.Max(desiredSize.Height, LeftEndCaps.DesiredSize.Height);
            RightEndCaps.Measure(availableSize);
            desiredSize.Height = Math.Max(desiredSize.Height, RightEndCaps.DesiredSize.Height);
            // Width is what the caps and the container margins leave; height comes from this
            // visual's current Size, not from availableSize.
            LORBEREL.Common.Size scaleContainerSize = GetScaleContainerSize(availableSize);
            ScaleContainer.Measure(scaleContainerSize);
            if (ElapsedTime != null)
            {
                // The elapsed shape is limited to the container's desired size.
                ElapsedTime.Measure(ScaleContainer.DesiredSize);
            }

            desiredSize.Height = System.Math.Max(desiredSize.Height, scaleContainerSize.Height);
            // Width is always the full available width, whatever the content needs.
            desiredSize.Width = availableSize.Width;
            if (TodayMarkerElement != null)
            {
                TodayMarkerElement.Measure(availableSize);
            }

            if (TodayTextElement != null)
            {
                TodayTextElement.Measure(availableSize);
            }

            // Removes the container padding on all four sides; for example, desired 500x40 with
            // padding 10/10 left/right and 5/5 top/bottom gives an inner 480x30.
            double innerWidth = ScaleContainer.DesiredSize.Width - ScaleContainer.Padding.Left - ScaleContainer.Padding.Right;
            LORBEREL.Common.Size innerSize = new LORBEREL.Common.Size(innerWidth, ScaleContainer.DesiredSize.Height - ScaleContainer.Padding.Top - ScaleContainer.Padding.Bottom);
            foreach (var scale in Scales)
            {
                // Each scale is capped at the inner area through MaxHeight and MaxWidth, and also
                // receives it as the Measure constraint.
                scale.MaxHeight = innerSize.Height;
                scale.MaxWidth = innerSize.Width;
                scale.Measure(innerSize);
            }

            if (TopScaleMarkings != null)
            {
                // Top markings share the inner width but may use the full available height, since
                // they sit above the container rather than inside it.
                TopScaleMarkings.Measure(new LORBEREL.Common.Size(innerSize.Width, availableSize.Height));
            }

            return desiredSize;
        }

        /// <summary>
        /// Example: available width 600, left cap extent 50, right cap extent 40 and container
        /// margins 5 and 5 give a width of 600 - 50 - 40 - 5 - 5 = 500.
        /// </summary>
        LORBEREL.Common.Size GetScaleContainerSize(LORBEREL.Common.Size availableSize)
        {
            double leftWidth = GetHorizontalExtent(LeftEndCaps);
            double rightWidth = GetHorizontalExtent(RightEndCaps);
            return new LORBEREL.Common.Size(availableSize.Width - leftWidth - rightWidth - ScaleContainer.Margin.Left - ScaleContainer.Margin.Right, this.Size.Height);
        }

        /// <summary>
        /// Places the children relative to this visual's Position, then derives the elapsed width
        /// from the scale transformation and positions the elapsed shape, today marker, text,
        /// scales and top markings from it. ScaleTransformation, Range, the caps, the container,
        /// the today marker and text, and Scales must all be set, and Measure must already have
        /// run.
        /// </summary>
        protected override LORBEREL.Common.Size ArrangeOverride(LORBEREL.Common.Size finalSize) 
        {
            double leftWidth = GetHorizontalExtent(LeftEndCaps);
            double rightWidth = GetHorizontalExtent(RightEndCaps);
            // Same subtraction as GetScaleContainerSize, but from finalSize; this width is what
            // the container is arranged to.
            double scaleWidth = finalSize.Width - rightWidth - leftWidth - ScaleContainer.Margin.Left - ScaleContainer.Margin.Right;
            ScaleContainer.Position = new LORBEREL.Common.Point(
                leftWidth + ScaleContainer.Margin.Left,
                this.Position.Y);
            // The right cap starts after the container's desired width and the margins between
            // them, and it is centred vertically on the container; for example, container height
            // 40 and cap height 20 give a Y offset of 10.
            double rightCapX = ScaleContainer.Position.X + ScaleContainer.DesiredSize.Width + ScaleContainer.Margin.Right + RightEndCaps.Margin.Left;
            RightEndCaps.Position = new LORBEREL.Common.Point(
                rightCapX,
                this.Position.Y + (ScaleContainer.DesiredSize.Height - RightEndCaps.DesiredSize.Height) / 2);
            // Walks back from the container's left edge by both margins and the cap's desired
            // width.
            double leftCapX = ScaleContainer.Position.X - ScaleContainer.Margin.Left - LeftEndCaps.Margin.Right - LeftEndCaps.DesiredSize.Width;
            LeftEndCaps.Position = new LORBEREL.Common.Point(
                leftCapX,
                this.Position.Y + (ScaleContainer.DesiredSize.Height - LeftEndCaps.DesiredSize.Height) / 2
);
            LORBEREL.Common.Size scaleContainerSize = new LORBEREL.Common.Size(
                scaleWidth,
                this.Size.Height);
            // The caps are arranged at their desired size, and the container at the computed width
            // and this visual's height.
            LeftEndCaps.Arrange(LeftEndCaps.DesiredSize);
            RightEndCaps.Arrange(RightEndCaps.DesiredSize);
            ScaleContainer.Arrange(scaleContainerSize);
            // This area is handed to every scale, and its width is the full pixel span used for
            // the date-to-width conversion below.
            LORBEREL.Common.Size scaleAreaSize = new LORBEREL.Common.Size(scaleContainerSize.Width - ScaleContainer.Padding.Right, scaleContainerSize.Height - ScaleContainer.Padding.Top - ScaleContainer.Padding.Bottom);
            // When today is not visible, the marker and text are hidden and the elapsed width
            // becomes 0, but the rest of the layout still runs, so the marker is still positioned
            // at the container's left.
            bool todayVisible = IsTodayVisible();
            if (!todayVisible)
            {
                HideTodayMarker();
            }

            // Pixel width of the span from range start to Today within scaleAreaSize.Width. For a
            // transformation that spreads time evenly, a 30-day range with today on day 15 over
            // 480px gives about 240.
            double elapsedWidth = todayVisible ?
                ScaleTransformation.DateRangeToSegmentWidth(
                    new LORBEREL.Common.DateTimeRange()
                    {
                        Start = this.Range.Start,
                        End = Today
                    }, scaleAreaSize.Width) : 0;
            LORBEREL.Core.Visuals.ElapsedTimeVisual elapsedTimeVisual = this.ElapsedTime as LORBEREL.Core.Visuals.ElapsedTimeVisual;
            if ((elapsedTimeVisual != null) && (elapsedTimeVisual.Visibility != LORBEREL.Common.Visibility.Hidden))
            {
                if (elapsedTimeVisual.FillParentHeight)
                {
                    // The shape starts at the container's left edge rather than inside the
                    // padding, so the left padding is added to reach the today position.
                    double arrangeWidth = elapsedWidth + ScaleContainer.Padding.Left;
                    double arrangeHeight = ScaleContainer.Size.Height;
                    // Narrow House and Triangle shapes get a shorter height: below 20px of elapsed
                    // width the desired height is divided by 1.625 (26 becomes 16), and from 20 to
                    // under 30 it is divided by 1.325.
                    if ((ElapsedTime.ShapeType == LORBEREL.Common.ShapeTypes.House) || (ElapsedTime.ShapeType == LORBEREL.Common.ShapeTypes.Triangle))
                    {
                        if (elapsedWidth < 20)
                        {
                            arrangeHeight = ElapsedTime.DesiredSize.Height / SmallElapsedTimeRatio;
                        }

                        else if (elapsedWidth < 30)
                        {
                            arrangeHeight = ElapsedTime.DesiredSize.Height / MediumElapsedTimeRatio;
                        }
                    }
                    else if (ElapsedTime.ShapeType == LORBEREL.Common.ShapeTypes.Rectangle && elapsedWidth < 37)
                    {
                        // Rectangles narrower than 37 are widened to exactly 37, replacing the
                        // padding-inclusive width; for example, an elapsed width of 10 becomes 37.
                        arrangeWidth = 37;
                    }

                    // Arranged first, so the bottom alignment below can read the Size it was
                    // given.
                    elapsedTimeVisual.Arrange(new LORBEREL.Common.Size(arrangeWidth, arrangeHeight));
                    elapsedTimeVisual.Position = new LORBEREL.Common.Point(
                        ScaleContainer.Position.X,
                        ScaleContainer.Position.Y);
                    if ((ElapsedTime.ShapeType == LORBEREL.Common.ShapeTypes.House) || (ElapsedTime.ShapeType == LORBEREL.Common.ShapeTypes.Triangle))
                    {
                        // Bottom-aligns the shape to the container's desired height; for example,
                        // container 40 and shape 16 put it 24 below the container top.
                        double elapsedY = ScaleContainer.Position.Y + (ScaleContainer.DesiredSize.Height - ElapsedTime.Size.Height);
                        elapsedTimeVisual.Position = new LORBEREL.Common.Point(ScaleContainer.Position.X, elapsedY);
                    }
                }

                else
                {
                    // Thin bar: elapsed width by one fifth of the container height (40 gives 8),
                    // placed inside the left padding on the same side as the today marker.
                    elapsedTimeVisual.Arrange(new LORBEREL.Common.Size(elapsedWidth, this.ScaleContainer.Size.Height / 5));
                    if (this.TodayMarkerAboveTimeband)
                    {
                        elapsedTimeVisual.Position = new LORBEREL.Common.Point(ScaleContainer.Position.X + ScaleContainer.Padding.Left, ScaleContainer.Position.Y);
                    }

                    else
                    {
                        elapsedTimeVisual.Position = new LORBEREL.Common.Point(
                            ScaleContainer.Position.X + ScaleContainer.Padding.Left,
                            ScaleContainer.Position.Y + ScaleContainer.Size.Height - elapsedTimeVisual.Size.Height);
                    }
                }
            }

            if (this.TodayMarkerAboveTimeband)
            {
                // The text is arranged first so that its Size is available for centring it on the
                // marker.
                TodayTextElement.Arrange(TodayTextElement.DesiredSize);
                // The marker is the container height divided by 3.5 wide and by 3 tall (42 gives
                // 12 by 14), centred on the today x position and resting just above the container;
                // the text is centred on it and stacked above it.
                TodayMarkerElement.Size = new LORBEREL.Common.Size(ScaleContainer.Size.Height / 3.5F, ScaleContainer.Size.Height / 3);
                TodayMarkerElement.Position = new LORBEREL.Common.Point(ScaleContainer.Position.X + ScaleContainer.Padding.Left + elapsedWidth - TodayMarkerElement.Size.Width / 2,
                    ScaleContainer.Position.Y - TodayMarkerElement.Size.Height);
                TodayTextElement.Position = new LORBEREL.Common.Point(
                    TodayMarkerElement.Position.X + TodayMarkerElement.Size.Width / 2 - TodayTextElement.Size.Width / 2,
                    TodayMarkerElement.Position.Y - TodayTextElement.Size.Height);
            }

            else
            {
                // Mirror of the branch above: the marker hangs just below the container, and the
                // text sits below the marker.
                TodayTextElement.Arrange(TodayTextElement.DesiredSize);
                TodayMarkerElement.Size = new LORBEREL.Common.Size(this.ScaleContainer.Size.Height / 3.5F, ScaleContainer.Size.Height / 3);
                TodayMarkerElement.Position = new LORBEREL.Common.Point(
                    ScaleContainer.Position.X + ScaleContainer.Padding.Left + elapsedWidth - TodayMarkerElement.Size.Width / 2,
                    ScaleContainer.Position.Y + ScaleContainer.Size.Height);
                TodayTextElement.Position = new LORBEREL.Common.Point(
                    TodayMarkerElement.Position.X + TodayMarkerElement.Size.Width / 2 - TodayTextElement.Size.Width / 2,
                    TodayMarkerElement.Position.Y + TodayMarkerElement.Size.Height);
            }

            // Every scale is placed at the container's padded top-left corner and arranged to the
            // shared scale area.
            foreach (var scale in Scales)
            {
                LORBEREL.Core.Visuals.TimebandScaleVisual scaleVisual = scale;
                scaleVisual.Position = new LORBEREL.Common.Point(
                    ScaleContainer.Padding.Left + ScaleContainer.Position.X,
                    ScaleContainer.Padding.Top + ScaleContainer.Position.Y);
                scale.Arrange(scaleAreaSize);
            }

            if (TopScaleMarkings != null)
            {
                // Placed directly above the container, so that its desired height ends at the
                // container's top edge.
                TopScaleMarkings.Position = new LORBEREL.Common.Point(
                    ScaleContainer.Padding.Left + ScaleContainer.Position.X,
                    this.ScaleContainer.Position.Y - TopScaleMarkings.DesiredSize.Height);
                TopScaleMarkings.Arrange(
                    new LORBEREL.Common.Size(
                        scaleAreaSize.Width,
                        TopScaleMarkings.DesiredSize.Height));
            }

            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// Starts from whether Today lies in the transformation's date range. Only for the exact
        /// WorkingHourScaleTransformation type (GetType equality, so subclasses do not match) is
        /// Today also required to fall within that date's working hours and on a working day; for
        /// example, 10:00 on a Saturday with weekday-only working days gives false.
        /// </summary>
        private bool IsTodayVisible() 
        {
            bool result = this.ScaleTransformation.DateRange.IsInRange(this.Today);
            if (this.ScaleTransformation.GetType() == typeof(WorkingHourScaleTransformation))
            {
                // Working hours are resolved for Today's own date, and Today must lie inclusively
                // between their start and end.
                LORBEREL.Common.DateTimeRange workingHoursRange = DateTimeRangeHelper.GetWorkingHoursForSpecificDate(this.Today, this.WorkingHours);
                if (workingHoursRange.Start <= this.Today &&
                    workingHoursRange.End >= this.Today)
                { }
                else
                {
                    result = false;
                }

                // The day is passed as its DayOfWeek name, such as "Saturday".
                if (!LORBEREL.Common.WorkingDaysManager.DayIsWorkingDay((int)this.WorkingDays, Today.DayOfWeek.ToString()))
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// true moves the marker and text below the container and mirrors the marker with
        /// ScaleMirrorX; false moves them above with no transform; null hides them. Only Y changes,
        /// keeping the X set by ArrangeOverride. Layout must already have run, and ElapsedTime must
        /// be an ElapsedTimeVisual, because its FillParentHeight is read through a cast.
        /// </summary>
        public void AutoArrangeTodayMarker(System.Nullable<bool> positionBelow)
        {
            LORBEREL.Core.Visuals.ShapeVisual marker = TodayMarkerElement;
            LORBEREL.Core.Visuals.TextVisual todayText = TodayTextElement;

            int markerLeft = ((int)(marker.Position.X));
            int markerTop = ((int)(marker.Position.Y));
            int markerRight = ((int)(marker.Position.X + marker.Size.Width));
            int markerBottom = ((int)(marker.Position.Y + marker.Size.Height));
            LORBEREL.Common.Dom.Styles.Thickness markerBounds = new LORBEREL.Common.Dom.Styles.Thickness(
                markerLeft,
                markerTop,
                markerRight,
                markerBottom);
            // A null argument matches neither true nor false, so it falls through to the hide
            // branch.
            if (positionBelow == true)
            {
                TodayMarkerAboveTimeband = false;
                TodayMarkerElement.Transform = LORBEREL.Common.LayoutTransformTypes.ScaleMirrorX;
                TodayMarkerElement.Visibility = LORBEREL.Common.Visibility.Visible;
                todayText.Visibility = LORBEREL.Common.Visibility.Visible;
                // The marker's top is placed at the container's bottom edge, and the text directly
                // beneath the marker.
                TodayMarkerElement.Position = new LORBEREL.Common.Point(TodayMarkerElement.Position.X, this.ScaleContainer.Position.Y + this.ScaleContainer.Size.Height);
                todayText.Position = new LORBEREL.Common.Point(todayText.Position.X, TodayMarkerElement.Position.Y + TodayMarkerElement.Size.Height);
                var elapsedTimeVisual = this.ElapsedTime as LORBEREL.Core.Visuals.ElapsedTimeVisual;
                if (!((LORBEREL.Core.Visuals.ElapsedTimeVisual)(this.ElapsedTime as LORBEREL.Core.Visuals.ElapsedTimeVisual)).FillParentHeight)
                {
                    // A thin elapsed bar follows the marker to the bottom edge; a bar that fills
                    // the height stays where it is.
                    ElapsedTime.Position = new LORBEREL.Common.Point(ElapsedTime.Position.X, this.ScaleContainer.Position.Y + this.ScaleContainer.Size.Height - elapsedTimeVisual.Size.Height);
                }
            }

            else if (positionBelow == false)
            {

                int targetLeft = ((int)(marker.Position.X));
                int targetTop = ((int)(marker.Position.Y - ScaleContainer.Size.Height - marker.Size.Height));
                int targetRight = ((int)(marker.Position.X + marker.Size.Width));
                int targetBottom = ((int)(ScaleContainer.Position.Y));
                LORBEREL.Common.Dom.Styles.Thickness targetBounds = new LORBEREL.Common.Dom.Styles.Thickness(
                    targetLeft,
                    targetTop,
                    targetRight,
                    targetBottom);
                // The flag is updated so that a later ArrangeOverride keeps the marker on this
                // side.
                TodayMarkerAboveTimeband = true;
                TodayMarkerElement.Transform = LORBEREL.Common.LayoutTransformTypes.None;
                todayText.Visibility = LORBEREL.Common.Visibility.Visible;
                TodayMarkerElement.Visibility = LORBEREL.Common.Visibility.Visible;
                TodayMarkerElement.Position = new LORBEREL.Common.Point(TodayMarkerElement.Position.X,
                    this.ScaleContainer.Position.Y - TodayMarkerElement.Size.Height);
                todayText.Position = new LORBEREL.Common.Point(
                    todayText.Position.X,
                    TodayMarkerElement.Position.Y - todayText.Size.Height);
                if (!((LORBEREL.Core.Visuals.ElapsedTimeVisual)(this.ElapsedTime as LORBEREL.Core.Visuals.ElapsedTimeVisual)).FillParentHeight)
                {
                    // The thin bar moves back to the container's top edge, matching the marker
                    // above.
                    ElapsedTime.Position = new LORBEREL.Common.Point(
                        ElapsedTime.Position.X,
                        this.ScaleContainer.Position.Y);
                }
            }

            else
            {
                HideTodayMarker();
            }
        }

        /// <summary>
        /// Hides the marker and text without moving them. ArrangeOverride never makes them visible
        /// again; only AutoArrangeTodayMarker with true or false does.
        /// </summary>
        private void HideTodayMarker() 
        {
            this.TodayTextElement.Visibility = LORBEREL.Common.Visibility.Hidden;
            this.TodayMarkerElement.Visibility = LORBEREL.Common.Visibility.Hidden;
        }
    }
}
