using LORBEREL.Common;

namespace LORBEREL.Core.Visuals
{
    /// <summary>
    /// Holds the gridlines made by GridlinesPanelBuilder: each runs the panel's height at the X of
    /// its date.
    /// </summary>
    public class GridlinesPanel : PanelBase<GridlineVisual>
    {
        public GridlinesPanel(IConnectorLayoutParameters connectorLayoutParameters)
            : base(connectorLayoutParameters)
        {
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (var gridline in _items)
            {
                var x = Position.X + ScaleTransformation.DateToSegmentPosition(gridline.DateAsHorizontalPosition, finalSize.Width);
                gridline.StartPoint = new Point(x, Position.Y);
                gridline.EndPoint = new Point(x, Position.Y + finalSize.Height);
            }

            return finalSize;
        }
    }
}
