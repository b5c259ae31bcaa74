/*
 * Holds four edge values, line drawing style, gridline panel style and the three connector
 * thickness levels.
 */
namespace LORBEREL.Common.Dom.Styles
{
    /// <summary>
    /// Four edge values; also used as a rectangle's left, top, right and bottom coordinates.
    /// </summary>
    public struct Thickness
    {
        /// <summary>
        /// The order is left, top, right, bottom, so Thickness(4, 0, 4, 0) sets only the horizontal
        /// edges.
        /// </summary>
        public Thickness(double left, double top, double right, double bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

        public double Left { get; }

        public double Top { get; }

        public double Right { get; }

        public double Bottom { get; }
    }

    public class LineStyle
    {
        /// <summary>
        /// A new style draws lines of weight 1.
        /// </summary>
        public double LineWeight { get; set; } = 1;

        /// <summary>
        /// ARGB 255, 0, 0, 0 is opaque black.
        /// </summary>
        public SolidColorBrush LineColor { get; set; } = new SolidColorBrush(new Color(255, 0, 0, 0));

        public LineType LineType { get; set; }
    }

    public class GridlinePanelStyle
    {
        public LineStyle GridlineStyle { get; set; } = new LineStyle();

        public bool IsVisible { get; set; }
    }

    public enum ConnectorThickness
    {
        Thin,
        Medium,
        Thick
    }
}
