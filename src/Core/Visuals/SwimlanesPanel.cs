/*
 * Lays out swimlanes in three levels: the panel stacks swimlanes downward, each swimlane stacks
 * its rows from its top, and each row places its tasks by date on one shared baseline. Measure
 * hands the panel's MarkerRectangle and ScaleTransformation to every row before the rows measure,
 * since a row passes them on to its tasks' MeasureByDate. Arrange reads the DesiredSize that
 * Measure left, so Measure has to run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORBEREL.Common;

namespace LORBEREL.Core.Visuals
{
    public enum SwimlaneItemType
    {
        Task
    }

    /// <summary>
    /// Swimlanes stacked downward, each as high as its header or its rows, whichever is higher.
    /// </summary>
    public class SwimlanesPanel : PanelBase<SwimlaneVisual>
    {
        public SwimlanesPanel(IConnectorLayoutParameters connectorLayoutParameters)
            : base(connectorLayoutParameters)
        {
        }

        public List<SwimlaneVisual> Items
        {
            get { return _items; }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (var swimlane in _items)
            {
                foreach (var row in swimlane.ItemsPanel)
                {
                    // Set before swimlane.Measure, because the rows' measure reads them to place
                    // each task by its dates.
                    row.MarkerRectangle = MarkerRectangle;
                    row.ScaleTransformation = ScaleTransformation;
                }

                swimlane.Measure(availableSize);
            }

            return new Size(availableSize.Width, _items.Sum(swimlane => swimlane.DesiredSize.Height));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var top = Position.Y;
            foreach (var swimlane in _items)
            {
                swimlane.Arrange(new Size(finalSize.Width, swimlane.DesiredSize.Height));
                swimlane.Position = new Point(Position.X, top);
                // Each swimlane starts where the previous one's arranged height ends. Example:
                // from a Position.Y of 100, heights 40 and 25 give tops of 100 and 140 and a
                // result height of 65.
                top += swimlane.Size.Height;
            }

            return new Size(finalSize.Width, top - Position.Y);
        }
    }

    /// <summary>
    /// A swimlane: its header text on the left and its rows of tasks.
    /// </summary>
    public class SwimlaneVisual : Visual
    {
        private TextVisual _headerText;

        public SwimlaneVisual()
        {
            ItemsPanel = new PanelBase<SwimlaneRowVisual>(null);
            AddVisualChild(ItemsPanel);
        }

        public TextVisual HeaderText
        {
            get { return _headerText; }
            set { SetVisualChild(ref _headerText, value); }
        }

        public PanelBase<SwimlaneRowVisual> ItemsPanel { get; }

        protected override Size MeasureOverride(Size availableSize)
        {
            // HeaderText must be set before the swimlane is measured or arranged.
            HeaderText.Measure(availableSize);
            var rowsHeight = 0d;
            foreach (var row in ItemsPanel)
            {
                row.Measure(availableSize);
                rowsHeight += row.DesiredSize.Height;
            }

            // Example: rows of 30 and 20 and a header of 18 with top and bottom margins of 4 give
            // max(50, 26) = 50.
            return new Size(availableSize.Width, Math.Max(rowsHeight, HeaderText.Margin.Top + HeaderText.DesiredSize.Height + HeaderText.Margin.Bottom));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            HeaderText.Arrange(HeaderText.DesiredSize);
            // The header sits at its left and top margins from the swimlane's corner, while the
            // rows also start at the swimlane's top and left.
            HeaderText.Position = new Point(Position.X + HeaderText.Margin.Left, Position.Y + HeaderText.Margin.Top);
            var top = Position.Y;
            foreach (var row in ItemsPanel)
            {
                row.Arrange(new Size(finalSize.Width, row.DesiredSize.Height));
                row.Position = new Point(Position.X, top);
                top += row.Size.Height;
            }

            // ItemsPanel is arranged to the rows' total height; its Position is not set here.
            ItemsPanel.Arrange(new Size(finalSize.Width, top - Position.Y));
            return new Size(finalSize.Width, Math.Max(top - Position.Y, HeaderText.Margin.Top + HeaderText.Size.Height + HeaderText.Margin.Bottom));
        }
    }

    /// <summary>
    /// A row of a swimlane: its tasks placed by their dates, as high as its highest task.
    /// </summary>
    public class SwimlaneRowVisual : PanelBase<SwimlaneItemVisual>
    {
        public SwimlaneRowVisual()
            : base(null)
        {
        }

        public List<SwimlaneItemVisual> Items
        {
            get { return _items; }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (var item in _items)
            {
                item.Task.LegacyTask.MeasureByDate(MarkerRectangle, ScaleTransformation, availableSize);
            }

            // DefaultIfEmpty gives a row with no items a desired height of 0.
            return new Size(availableSize.Width, _items.Select(item => item.Task.LegacyTask.DesiredSize.Height).DefaultIfEmpty().Max());
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var heightBelowBaseline = 0d;
            foreach (var item in _items)
            {
                var task = item.Task.LegacyTask;
                // The bar, its task wrapper and the item are arranged to one size, the bar's own.
                task.Arrange(task.DesiredSize);
                item.Task.Arrange(task.Size);
                item.Arrange(task.Size);
                // The depth below the baseline is the deepest bar plus the room it takes below
                // itself.
                heightBelowBaseline = Math.Max(heightBelowBaseline, task.Size.Height + task.HeightBelow);
            }

            // The bars of the row share one baseline, below the row's largest HeightAbove.
            var baseline = _items.Select(item => item.Task.LegacyTask.HeightAbove).DefaultIfEmpty().Max();
            // Only the item is positioned: X at its bar's Left, the start date's X, and Y at the
            // baseline measured from the row's top.
            _items.ForEach(item => item.Position = new Point(item.Task.LegacyTask.Left, Position.Y + baseline));
            // Example: HeightAbove 10 and 0, bar heights 8 and 12 and HeightBelow 5 and 0 give a
            // baseline of 10, a depth of max(13, 12) = 13 and a row height of 23, which can differ
            // from the measured height.
            return new Size(finalSize.Width, baseline + heightBelowBaseline);
        }
    }

    /// <summary>
    /// An item in a swimlane row.
    /// </summary>
    public class SwimlaneItemVisual : Visual
    {
        private SwimlaneTaskVisual _task;

        public SwimlaneItemType VisualType { get; set; }

        public Guid Id { get; set; }

        public SwimlaneTaskVisual Task
        {
            get { return _task; }
            set { SetVisualChild(ref _task, value); }
        }
    }

    /// <summary>
    /// A task shown in a swimlane, through the task visual it holds.
    /// </summary>
    public class SwimlaneTaskVisual : Visual
    {
        private TaskVisual _legacyTask;

        public TaskVisual LegacyTask
        {
            get { return _legacyTask; }
            set { SetVisualChild(ref _legacyTask, value); }
        }
    }
}
