/*
 * Enums for visibility, alignment, vertical flow, shape types, origin and layout transforms.
 */
namespace LORBEREL.Common
{
    public enum Visibility
    {
        Visible,
        Hidden,
        Collapsed,
        /// <summary>
        /// Gone is an alias with the same value, so Gone == Collapsed is true.
        /// </summary>
        Gone = Collapsed
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right
    }

    /// <summary>
    /// The direction a panel grows away from the timeband.
    /// </summary>
    public enum VerticalFlow
    {
        Up,
        Down,
        /// <summary>
        /// Ascending and Descending are aliases of Up and Down.
        /// </summary>
        Ascending = Up,
        Descending = Down
    }

    public enum ShapeTypes
    {
        Ball,
        BallWithArrow,
        BallAbove,
        FlagVerticallyAligned,
        House,
        Triangle,
        Rectangle
    }

    public enum VisualOrigin
    {
        TopLeftCorner
    }

    public enum LayoutTransformTypes
    {
        None,
        ScaleMirrorX
    }
}
