using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORBEREL.Common;
using LORBEREL.Core.ArrangeStrategy;
using LORBEREL.Core.Impa.ScaleTransformation;

namespace LORBEREL.Core.Visuals
{
    /// <summary>
    /// A panel of items laid out against the timeband: dates map to X through ScaleTransformation
    /// within MarkerRectangle, and VerticalFlow says which way the panel grows from the band.
    /// </summary>
    public class PanelBase<T> : Visual, IEnumerable<T> where T : Visual
    {
        protected List<T> _items = new List<T>();

        public PanelBase(IConnectorLayoutParameters connectorLayoutParameters, IArrangeStrategy arrangeStrategy = null)
        {
        }

        public Rectangle MarkerRectangle { get; set; }

        public IScaleTransformation ScaleTransformation { get; set; }

        public VerticalFlow VerticalFlow { get; set; }

        /// <summary>
        /// Adds an item to the panel and makes it a visual child.
        /// </summary>
        public void AddItem(T item)
        {
            _items.Add(item);
            AddVisualChild(item);
        }

        /// <summary>
        /// A panel with nothing in it desires no height; any other desires the room it is offered.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            return VisualChildren.Count == 0 ? new Size(availableSize.Width, 0) : base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Mirrors every visual in the panel, children included, upside down within the given
        /// height from the panel's top.
        /// </summary>
        public void FlipVertical(double height)
        {
            var visuals = new List<Visual>();
            CollectDescendants(this, visuals);
            var mirroredTops = visuals.Select(visual => 2 * Position.Y + height - visual.Position.Y - visual.Size.Height).ToList();

            // Parents come before their children, so each child is set after its parent moved it.
            for (var index = 0; index < visuals.Count; index++)
            {
                visuals[index].Position = new Point(visuals[index].Position.X, mirroredTops[index]);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private static void CollectDescendants(Visual visual, List<Visual> visuals)
        {
            foreach (var child in visual.VisualChildren)
            {
                visuals.Add(child);
                CollectDescendants(child, visuals);
            }
        }
    }
}
