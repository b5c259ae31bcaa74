using System;
using System.Collections.Generic;
using LORBEREL.Common;
using LORBEREL.Common.Dom.Styles;

namespace LORBEREL.Core.Visuals
{
    /// <summary>
    /// Base of every visual element: a two-pass layout where Measure asks for a desired size and
    /// Arrange gives the final size. Positions are set by the parent after Arrange; moving a
    /// visual moves its visual children by the same amount.
    /// </summary>
    public class Visual
    {
        private readonly List<Visual> _visualChildren = new List<Visual>();
        private Point _position;

        public Visual()
        {
        }

        public Point Position
        {
            get
            {
                return _position;
            }

            set
            {
                if (_position.Equals(value))
                {
                    return;
                }

                var oldPosition = _position;
                _position = value;
                HandlePositionChanged(oldPosition);
            }
        }

        public Size Size { get; set; }

        public Size DesiredSize { get; private set; }

        public double DesiredHeight
        {
            get { return DesiredSize.Height; }
        }

        public Thickness Margin { get; set; }

        public Thickness Padding { get; set; }

        public Visibility Visibility { get; set; }

        public string Name { get; set; }

        public Color ForegroundColor { get; set; }

        public SolidColorBrush Background { get; set; }

        public HorizontalAlignment HorizontalContentAlignment { get; set; }

        public double MinWidth { get; set; }

        public double MaxWidth { get; set; } = double.PositiveInfinity;

        public double MaxHeight { get; set; } = double.PositiveInfinity;

        public VisualOrigin VisualOrigin { get; set; }

        public LayoutTransformTypes Transform { get; set; }

        public double Bottom
        {
            get { return GetBottom(); }
        }

        public IReadOnlyList<Visual> VisualChildren
        {
            get { return _visualChildren; }
        }

        public double GetBottom()
        {
            return Position.Y + Size.Height;
        }

        /// <summary>
        /// Sets DesiredSize from MeasureOverride, kept within MinWidth, MaxWidth and MaxHeight. A
        /// collapsed visual desires no space.
        /// </summary>
        public void Measure(Size availableSize)
        {
            DesiredSize = Visibility == Visibility.Collapsed ? new Size(0, 0) : Clamp(MeasureOverride(availableSize));
        }

        /// <summary>
        /// Sets Size from ArrangeOverride, kept within MinWidth, MaxWidth and MaxHeight.
        /// </summary>
        public void Arrange(Size finalSize)
        {
            Size = Visibility == Visibility.Collapsed ? new Size(0, 0) : Clamp(ArrangeOverride(finalSize));
        }

        protected virtual Size MeasureOverride(Size availableSize)
        {
            return availableSize;
        }

        protected virtual Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }

        /// <summary>
        /// Moves every visual child by the distance this visual has moved.
        /// </summary>
        protected virtual void HandlePositionChanged(Point oldPosition)
        {
            var deltaX = Position.X - oldPosition.X;
            var deltaY = Position.Y - oldPosition.Y;
            foreach (var child in _visualChildren)
            {
                child.Position = new Point(child.Position.X + deltaX, child.Position.Y + deltaY);
            }
        }

        protected void AddVisualChild(Visual child)
        {
            if (child != null)
            {
                _visualChildren.Add(child);
            }
        }

        protected void ClearVisualChildren()
        {
            _visualChildren.Clear();
        }

        /// <summary>
        /// Replaces the child held in the field by the new value.
        /// </summary>
        protected void SetVisualChild<T>(ref T field, T value) where T : Visual
        {
            if (field != null)
            {
                _visualChildren.Remove(field);
            }

            field = value;
            AddVisualChild(value);
        }

        private Size Clamp(Size size)
        {
            return new Size(Math.Min(Math.Max(size.Width, MinWidth), MaxWidth), Math.Min(size.Height, MaxHeight));
        }
    }

    /// <summary>
    /// A visual that shows a data object.
    /// </summary>
    public class DataBoundVisual<T> : Visual
    {
        public T DataContext { get; set; }

        /// <summary>
        /// X of the data's date, set by the panel before it measures the visual.
        /// </summary>
        public double Left { get; set; }
    }

    public class ShapeVisual : Visual
    {
        public ShapeTypes ShapeType { get; set; }
    }

    public class ElapsedTimeVisual : ShapeVisual
    {
        public bool FillParentHeight { get; set; }
    }

    public class TimebandScaleVisual : Visual
    {
    }
}
