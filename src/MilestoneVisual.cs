/*
 * Draws one milestone as a marker shape plus a details visual that holds the title. Measuring
 * measures both parts, re-measures the details with a width limited by the milestone's Left and
 * its shape, then sets the two sizes side by side or stacked. Arranging first arranges both parts
 * at their desired size, then positions them according to the marker's ShapeType. Measure chooses
 * its case from the data's MilestoneShapes value, while arrange and GetPayloadBoundingBox choose
 * from the marker's ShapeTypes value.
 */
using System;

using LORBEREL.Common;
using LORBEREL.Common.Dom;

namespace LORBEREL.Core.Visuals
{
    /// <summary>
    /// Generic base that holds a marker and a details visual of type K. Both setters pass the
    /// backing field by ref to SetVisualChild rather than assigning it directly.
    /// </summary>
    public class BaseMilestoneVisual<T, K> : DataBoundVisual<T> where K : Visual
    {
        private ShapeVisual _marker;
        private K _details;

        private HorizontalAlignment _horizontalAlignment;

        public BaseMilestoneVisual() { }

        /// <summary>
        /// MilestonePanel reads this to put the payload box on the side opposite the marker.
        /// </summary>
        public HorizontalAlignment MarkerHorizontalAlignment
        {
            get
            {
                return _horizontalAlignment;
            }

            set
            {
                _horizontalAlignment = value;
            }
        }
        public K Details
        {
            get
            {
                return _details;
            }
            
            set
            {
                SetVisualChild(ref _details, value);
            }
        }
        public ShapeVisual Marker
        {
            get
            {
                return _marker;
            }

            set
            {
                SetVisualChild(ref _marker, value);
            }
        }
    }

    public class MilestoneVisual : BaseMilestoneVisual<Milestone, MilestoneDetailsVisual>
    {
        //gap is used for making right margin and space for title text between flag marker and title.
        private const int Gap = 5;

        public MilestoneVisual() { }

        protected override Size MeasureOverride(Size availableSize)
        {
            // We measure the details and marker of the milestone independently.
            Details.Measure(availableSize);
            Marker.Measure(availableSize);
            // Details must already be measured here because the helper falls back to
            // Details.DesiredSize.Width and centers on it.
            ChangeMeasureSizeBasedOnTheShapeType(availableSize); //declaring new size based on shapetype
            var desiredSize = new Size { Height = Details.DesiredSize.Height };
            // Vertical, Flag and Star put marker and details side by side: details 80x20 and a
            // marker 12x16 give 92x20.
            if (DataContext.Style.Shape == MilestoneShapes.Vertical || DataContext.Style.Shape == MilestoneShapes.Flag || DataContext.Style.Shape == MilestoneShapes.Star)
            {
                desiredSize.Width = Details.DesiredSize.Width + Marker.DesiredSize.Width;
                desiredSize.Height = Math.Max(Marker.DesiredSize.Height, desiredSize.Height);
            }
            else if (DataContext.Style.Shape == MilestoneShapes.MarkerLeft)
            {// margins are taken into account for the title width.
                var x = Details.DesiredSize.Width + Details.Margin.Left + Details.Margin.Right;
                x = x + Marker.DesiredSize.Width + Marker.Margin.Left + Marker.Margin.Right;
                desiredSize.Width = x;
                desiredSize.Height = Math.Max(Marker.DesiredSize.Height, desiredSize.Height);
            }
            else
            {
                // Any other shape stacks the two parts: width is the wider part and height the
                // sum, so the same parts give 80x36.
                desiredSize.Width = Math.Max(Details.DesiredSize.Width, Marker.DesiredSize.Width);
                desiredSize.Height += Marker.DesiredSize.Height;
            }
            return desiredSize;
        }

        //get the details measure size(width) based on shapetype
        private void ChangeMeasureSizeBasedOnTheShapeType(Size availableSize)
        {
            double w;
            if (DataContext.Style.Shape == MilestoneShapes.Vertical || DataContext.Style.Shape == MilestoneShapes.Flag || DataContext.Style.Shape == MilestoneShapes.Star)
            {
                // Side-by-side shapes may use only the width right of Left after the marker, the
                // margins and Gap: with 500 available, Left 400, a marker 12 wide and no margins,
                // w is 83.
                w = availableSize.Width - Left - Marker.DesiredSize.Width - Marker.Margin.Left - Marker.Margin.Right - Details.Margin.Left - Details.Margin.Right - Gap;

                // If no width remains once padding is removed, the details keep their
                // first-measure width.
                if (w - Details.Padding.Left - Details.Padding.Right <= 0)//padding just to avoid clipping in UI.
                {
                    w = Details.DesiredSize.Width;
                }

                Details.Measure(new Size(w, availableSize.Height));
                return;
            }

            if (DataContext.Style.Shape == MilestoneShapes.MarkerLeft)
            {
                
                var x = Left;
                // MarkerLeft titles may use only the width left of Left, less the marker, its
                // margins and Gap; a non-positive result keeps the first-measure width.
                w = x - ( Marker.DesiredSize.Width + Marker.Margin.Left + Marker.Margin.Right + Gap);
                if (w <= 0)
                {
                    w = Details.DesiredSize.Width;
                }
                Details.Measure(new Size(w, availableSize.Height));
                return;
            }

            var lvar = Left;
            // Other shapes center the title on Left; y is the room left between the panel's left
            // edge and the title's left half plus Gap.
            var y = lvar - (Details.DesiredSize.Width/2 + Gap);

            if (y < 0)
            {
                // When the title would cross the left edge, it is re-measured to twice the room
                // left of Left: Left 30 and a title 100 wide give 2 * 25 = 50.
                y = Left - Gap;
                Details.Measure(new Size(y * 2, availableSize.Height));
            }
            else
            {
                var rvar = Left;
                var x = rvar + Details.DesiredSize.Width / 2 + Gap;

                // The same applies at the right edge, where the width becomes twice the room right
                // of Left. When neither edge is crossed, the first measure stands.
                if (x >= availableSize.Width)
                {
                    x = availableSize.Width - Left - Gap;
                    Details.Measure(new Size(x * 2, availableSize.Height));
                }
            }


        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Both parts are arranged first so their Size values are set before the positioning
            // helpers read them.
            Details.Arrange(Details.DesiredSize);
            Marker.Arrange(Marker.DesiredSize);

            var size = new Size(0, 0);

            // Ball shapes put the marker left of the details, FlagVerticallyAligned puts it right,
            // and every other shape uses the centered layout.
            switch (Marker.ShapeType)
            {
                case ShapeTypes.Ball:
                case ShapeTypes.BallWithArrow:
                case ShapeTypes.BallAbove:
                    size = ArrangeDetailsforBallAndMachinegun(finalSize);
                    break;

                default:
                    size = ArrangeOverrideNonFlagAboveTimeband(finalSize);
                    break;

                case ShapeTypes.FlagVerticallyAligned:
                    size = ArrangeDetailsForFlag(finalSize);
                    break;
            }
			
			// The base arrange receives the size returned by the chosen helper.
			return base.ArrangeOverride(size);
        }

        protected virtual Size ArrangeOverrideNonFlagAboveTimeband(Size finalSize)
        {
            // Details get their X from CenterInStableWidth against the visual's desired width. The
            // marker is centered in the final width and sits on its bottom: a final height of 60
            // and a marker 16 high put it at Position.Y + 44.
            Details.Position = new Point(Details.DesiredSize.CenterInStableWidth(DesiredSize.Width), Position.Y);
            Marker.Position = new Point(( finalSize.Width - Marker.Size.Width ) / 2, Position.Y + finalSize.Height - Marker.DesiredSize.Height);

            return new Size(DesiredSize);
        }

        private Size ArrangeDetailsforBallAndMachinegun(Size finalSize)
        {
            // The details start after the marker and its margins plus the details' left padding;
            // the marker is shifted right by half the connector line weight.
            Details.Position = new Point(Marker.DesiredSize.Width + Marker.Margin.Left + Marker.Margin.Right + Details.Padding.Left, Position.Y);
            var markerLeftOffset = Marker.Margin.Left + DataContext.Style.ConnectorStyle.LineWeight / 2;// offset by half the connector line weight
            // The taller part keeps its top and the shorter one is centered against it: a marker
            // 30 high and details 20 high put the details at Y 5.
            if (Marker.Size.Height > Details.Size.Height)
            {
                Marker.Position = new Point(markerLeftOffset, Marker.Margin.Top);
                Details.Position = new Point(Details.Position.X, (Marker.Size.Height - Details.Size.Height) / 2);
            }
            else
            {
                Marker.Position = new Point(markerLeftOffset, (Details.Size.Height - Marker.Size.Height) / 2);
            }

            return new Size(DesiredSize.Width, Math.Max(Marker.Size.Height, Details.Size.Height));
        }


        private Size ArrangeDetailsForFlag(Size finalSize)
        {
            var flagTitleLeftMargin = Details.Margin.Left;
            // The flag marker starts after the details' width and both of their margins, plus the
            // marker's left padding.
            var markerLeftOffset = Details.DesiredSize.Width + Details.Margin.Left + Details.Margin.Right + Marker.Padding.Left;

            if (Marker.Size.Height > Details.Size.Height)
            {
                Marker.Position = new Point(markerLeftOffset, Marker.Margin.Top);
                Details.Position = new Point(flagTitleLeftMargin, (Marker.Size.Height - Details.Size.Height) / 2);
            }
            else
            {
                Marker.Position = new Point(markerLeftOffset, (Details.Size.Height - Marker.Size.Height) / 2);
                Details.Position = new Point(flagTitleLeftMargin, Position.Y);
            }
            return new Size(DesiredSize.Width, Math.Max(Marker.Size.Height, Details.Size.Height));
        }

        public virtual Size GetPayloadBoundingBox()
        {
            var width = Details.DesiredSize.Width;
            var height = Details.DesiredSize.Height;

            // Ball shapes add the marker width and take the taller height. A vertically aligned
            // flag also adds the marker margins and half the connector line weight. Other shapes
            // take the wider width and the details height alone.
            if (Marker.ShapeType == ShapeTypes.Ball || Marker.ShapeType == ShapeTypes.BallAbove || Marker.ShapeType == ShapeTypes.BallWithArrow)
            {
                width = width + Marker.DesiredSize.Width;
                height = Math.Max(height, Marker.DesiredSize.Height);
            }
            else if(Marker.ShapeType == ShapeTypes.FlagVerticallyAligned)
            {
                width = width + (Marker.DesiredSize.Width + Marker.Margin.Left + Marker.Margin.Right + DataContext.Style.ConnectorStyle.LineWeight / 2);
                height = Math.Max(height, Marker.DesiredSize.Height);
            }
            else
            {
                width = Math.Max(width, Marker.DesiredSize.Width);
            }
            return new Size(width, height);
        }

        public double CalcFlagMilestoneTitleTopPositionFromMarkerPosition(double flagMarkerTop)
        {
            var payloadbbox = GetPayloadBoundingBox();

            // Below the band, the title's bottom lines up with the bottom of a payload box
            // centered on the marker.
            if (DataContext.Style.IsBelowTimeband)
            {
                return  flagMarkerTop + Marker.Size.Height / 2 + payloadbbox.Height / 2 - Details.TitleTextElement.Size.Height;
            }
            // Above the band, the payload box is centered on the marker, so the title top is
            // raised by half the height difference: a payload 30 high and a marker 20 high give
            // flagMarkerTop - 5.
            var halfHeightDifference = (payloadbbox.Height - Marker.Size.Height) / 2;
            return flagMarkerTop - halfHeightDifference;
        }
    }
}
