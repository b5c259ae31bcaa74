namespace LORBEREL.Common.Arrange
{
    public static class SizeExtensions
    {
        /// <summary>
        /// The X offset that centres the size in the given width.
        /// </summary>
        public static double GetHorizontalCenterOffset(this Size size, double width)
        {
            return size.CenterInStableWidth(width);
        }
    }
}
