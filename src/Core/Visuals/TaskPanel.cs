/*
 * Places tasks by their dates in rows, so that no two tasks in a row overlap, with the first row
 * nearest the band and later rows stacked away from it in the panel's VerticalFlow.
 */
using System.Collections.Generic;
using System.Linq;
using LORBEREL.Common;

namespace LORBEREL.Core.Visuals
{
    /// <summary>
    /// Tasks placed by their dates; tasks that overlap stand in rows, stacked away from the band.
    /// </summary>
    public class TaskPanel : PanelBase<TaskVisual>
    {
        public TaskPanel(IConnectorLayoutParameters connectorLayoutParameters)
            : base(connectorLayoutParameters)
        {
        }

        public List<TaskVisual> Items
        {
            get { return _items; }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (var task in _items)
            {
                task.MeasureByDate(MarkerRectangle, ScaleTransformation, availableSize);
            }

            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var rows = new List<List<TaskVisual>>();
            foreach (var task in _items.OrderBy(task => task.Left))
            {
                task.Arrange(task.DesiredSize);
                // First fit: taken in order of Left, a task joins the first row where every task
                // ends at or before its Left. Example: tasks spanning 0-50, 30-80 and 60-90 give
                // the rows {0-50, 60-90} and {30-80}.
                var row = rows.FirstOrDefault(tasks => tasks.All(other => other.Left + other.Size.Width <= task.Left));
                if (row == null)
                {
                    row = new List<TaskVisual>();
                    rows.Add(row);
                }

                row.Add(task);
            }

            // The bars of a row share one baseline, below the row's largest HeightAbove.
            var baselines = rows.Select(row => row.Max(task => task.HeightAbove)).ToList();
            // A row is as high as its baseline plus its deepest bar with the room below it.
            var heights = rows.Select((row, index) => baselines[index] + row.Max(task => task.Size.Height + task.HeightBelow)).ToList();
            var height = heights.Sum();
            var distanceFromBand = 0d;
            for (var index = 0; index < rows.Count; index++)
            {
                // Flowing down, rows go top to bottom from the panel's top; otherwise row 0 sits
                // at the bottom and later rows stack above it.
                var rowTop = VerticalFlow == VerticalFlow.Down ? distanceFromBand : height - distanceFromBand - heights[index];
                foreach (var task in rows[index])
                {
                    // Y is the bar's top: the row's top plus the row's baseline.
                    task.Position = new Point(task.Left, Position.Y + rowTop + baselines[index]);
                }

                distanceFromBand += heights[index];
            }

            return new Size(finalSize.Width, height);
        }
    }
}
