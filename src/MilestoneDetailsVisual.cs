/*
 * Lays out a milestone's title text and date text as a vertical pair, with ShowDateAboveTitle
 * choosing which comes first. Measuring takes the wider of the two texts as the width and stacks
 * margins, heights and Spacing for the height. Arranging gives each text its desired size, then
 * places the pair left, right or centred according to HorizontalContentAlignment. Both
 * TitleTextElement and DateTextElement are dereferenced in both passes, so each must be set before
 * layout.
 */
using System;
using LORBEREL.Common;
using LORBEREL.Common.Dom;

namespace LORBEREL.Core.Visuals
{
    /// <summary>
    /// Visual representation of detail position for milestone.
    /// </summary>
    /// <remarks>
    /// It is a simple block, that contains at least Title, with a possible date attached to.
    /// </remarks>
    public class MilestoneDetailsVisual : DataBoundVisual<Milestone>
    {
        private bool showDateAboveTitle;
        private TextVisual titleTextElement;
        private TextVisual dateTextElement;
        private double spacing;

        public MilestoneDetailsVisual()
        {
        }

        /// <summary>
        /// Gets/Sets if date text should be displayed above the Title.
        /// </summary>
        public bool ShowDateAboveTitle
        {
            get { return showDateAboveTitle; }
            set { showDateAboveTitle = value; }
        }

        /// <summary>
        /// Spacing between Title and Date, in points.
        /// </summary>
        public double Spacing
        {
            get { return spacing; }
            set { spacing = value; }
        }

        /// <summary>
        /// Gets/Sets the TitleTextElement
        /// </summary>
        public TextVisual TitleTextElement
        {
            get { return titleTextElement; }
            set { this.SetVisualChild(ref titleTextElement, value); }
        }

        /// <summary>
        /// Gets/Sets the DateTextElement.
        /// </summary>
        public TextVisual DateTextElement
        {
            get { return dateTextElement; }
            set { this.SetVisualChild(ref dateTextElement, value); }
        }

        protected override LORBEREL.Common.Size MeasureOverride(LORBEREL.Common.Size availableSize)
        {
            this.TitleTextElement.Measure(availableSize);
            this.DateTextElement.Measure(availableSize);

            // The same top/bottom choice is repeated in ArrangeOverride, so both passes agree on
            // the order.
            var topVisualToMeasure = this.ShowDateAboveTitle ? this.DateTextElement : this.TitleTextElement;
            var bottomVisualToMeasure = this.ShowDateAboveTitle ? this.TitleTextElement : this.DateTextElement;

            // Height is the top element's margin, height and bottom margin, then Spacing, then the
            // same three terms for the bottom element; Spacing is dropped when either text is
            // Gone. Example: a title 14 high with margins 2 and 2, a date 10 high with no margins
            // and a spacing of 4 give 2+14+2+4+10 = 32.
            return
                base.MeasureOverride(
                    new LORBEREL.Common.Size(
                        Math.Max(this.TitleTextElement.DesiredSize.Width, this.DateTextElement.DesiredSize.Width),
                        topVisualToMeasure.Margin.Top + topVisualToMeasure.DesiredSize.Height +
                        topVisualToMeasure.Margin.Bottom + (this.TitleTextElement.Visibility == Visibility.Gone || this.DateTextElement.Visibility == Visibility.Gone ? 0 : this.Spacing) +
                        bottomVisualToMeasure.Margin.Top + bottomVisualToMeasure.DesiredSize.Height +
                        bottomVisualToMeasure.Margin.Bottom)
                    );
        }

        protected override LORBEREL.Common.Size ArrangeOverride(LORBEREL.Common.Size finalSize)
        {
            // Children are arranged at their own desired size, not at finalSize; finalSize is used
            // only to compute horizontal positions.
            this.TitleTextElement.Arrange(this.TitleTextElement.DesiredSize);
            this.DateTextElement.Arrange(this.DateTextElement.DesiredSize);

            var topVisualToArrange = this.ShowDateAboveTitle ? this.DateTextElement : this.TitleTextElement;
            var bottomVisualToArrange = this.ShowDateAboveTitle ? this.TitleTextElement : this.DateTextElement;

            // The three checks are independent; for any other alignment value no branch runs and
            // the children keep their previous positions.
            if (HorizontalContentAlignment == HorizontalAlignment.Center )
            {
                this.ArrangeElementsInTheCenter(finalSize, topVisualToArrange, bottomVisualToArrange);
            }
            if (HorizontalContentAlignment == HorizontalAlignment.Left)
            {
                this.ArrangeElementsLeft(finalSize, topVisualToArrange, bottomVisualToArrange);
            }
            if (HorizontalContentAlignment == HorizontalAlignment.Right)
            {
                this.ArrangeElementsRight(finalSize, topVisualToArrange, bottomVisualToArrange);
            }
            return base.ArrangeOverride(this.DesiredSize);
        }

        /// <summary>
        /// Both elements are right-aligned to finalSize.Width measured from this visual's
        /// Position.X; horizontal padding plays no part here.
        /// </summary>
        private void ArrangeElementsRight(LORBEREL.Common.Size finalSize, Visual topVisualToArrange, Visual bottomVisualToArrange)
        {
            topVisualToArrange.Position = new Point(
                this.Position.X + finalSize.Width - topVisualToArrange.DesiredSize.Width, 
                this.Position.Y + Padding.Top + topVisualToArrange.Margin.Top);

            // The bottom y builds on topVisualToArrange.GetBottom(), so the top element must be
            // positioned first. The top's Margin.Bottom, Spacing and the bottom's Margin.Top are
            // then added.
            bottomVisualToArrange.Position = new Point(
                this.Position.X + finalSize.Width - bottomVisualToArrange.DesiredSize.Width, 
                (bottomVisualToArrange.Margin.Top + topVisualToArrange.GetBottom() + topVisualToArrange.Margin.Bottom + this.Spacing));
        }

        private void ArrangeElementsLeft(LORBEREL.Common.Size finalSize, Visual topVisualToArrange, Visual bottomVisualToArrange)
        {
            // Both elements start at this visual's Position.X, and the top one sits Padding.Top
            // plus its own top margin below Position.Y.
            topVisualToArrange.Position = new Point(this.Position.X, this.Position.Y + Padding.Top + topVisualToArrange.Margin.Top);

            bottomVisualToArrange.Position = new Point(this.Position.X,
                                                       (bottomVisualToArrange.Margin.Top + topVisualToArrange.GetBottom() + topVisualToArrange.Margin.Bottom + this.Spacing));
        }

        private void ArrangeElementsInTheCenter(LORBEREL.Common.Size finalSize, Visual topVisualToArrange, Visual bottomVisualToArrange)
        {
            // Half the difference between left and right padding shifts both elements:
            // Padding.Left 10 and Padding.Right 4 move them 3 to the right of centre.
            var offset = (Padding.Left - Padding.Right)/2;

            // CenterInStableWidth centres the child in finalSize; this visual's Position.X is added,
            // as in the Left and Right layouts.
            topVisualToArrange.Position = new Point(
                this.Position.X + topVisualToArrange.DesiredSize.CenterInStableWidth(finalSize.Width) + offset,
                this.Position.Y + Padding.Top + topVisualToArrange.Margin.Top);

            bottomVisualToArrange.Position = new Point(
                this.Position.X + bottomVisualToArrange.DesiredSize.CenterInStableWidth(finalSize.Width) + offset,
                (topVisualToArrange.GetBottom() + topVisualToArrange.Margin.Bottom + this.Spacing) + bottomVisualToArrange.Margin.Top);
        }
    }
}
