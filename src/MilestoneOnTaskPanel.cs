/*
 * Lays out milestones that sit on a task bar. Measure places each item horizontally by its date.
 * Arrange first gives TaskHeight to every item, then builds placement records and passes them to
 * ImpaImpl to stack the labels. The records include reserved ones for pole-less milestones from
 * both Items and AdditionalItems. Arrange then turns the resulting tops into positions measured
 * down from the highest one. TaskHeight must be set before arrange, because every record's minimum
 * height and each visual's marker offset derive from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORBEREL.Common;
using LORBEREL.Common.Dom;
using LORBEREL.Core.ArrangeStrategy;
using LORBEREL.Core.Impa;

namespace LORBEREL.Core.Visuals
{
    public class MilestoneOnTaskPanel : PanelBase<MilestoneVisual>
    {

        private ImpaOptions _impaOptions;
        /// <summary>
        /// Milestones not arranged here whose pole-less markers still reserve space in the
        /// placement; null means none.
        /// </summary>
        private List<MilestoneVisual> _additionalItems;
        private double _taskHeight;

        public MilestoneOnTaskPanel(IConnectorLayoutParameters connectorLayoutParameters, IArrangeStrategy arrangeStrategy = null) : base(connectorLayoutParameters, arrangeStrategy)
        {

        }

        public ImpaOptions ImpaOptions
        {
            get { return _impaOptions; }
            set { _impaOptions = value; }
        }

        /// <summary>
        /// Returns the base list itself, so changes made through it change what the panel lays out.
        /// </summary>
        public List<MilestoneVisual> Items => _items;

        public List<MilestoneVisual> AdditionalItems
        {
            get { return _additionalItems; }
            set { _additionalItems = value; }
        }

        public double TaskHeight
        {
            get { return _taskHeight; }
            set { _taskHeight = value; }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double layoutHeight = 0;
            foreach (var item in _items)
            {
                // Left is absolute: the date's offset within the marker rectangle's width, shifted
                // by that rectangle's left edge.
                item.Left = MarkerRectangle.Position.X + ScaleTransformation.DateToSegmentPosition(item.DataContext.Date, MarkerRectangle.Size.Width);
                item.Measure(availableSize);
                layoutHeight = Math.Max(layoutHeight, item.DesiredSize.Height);
            }
            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {

            if (_items.Count == 0) return base.ArrangeOverride(finalSize);

            // Every item must be a MilestoneOnTaskVisual or this cast throws; the value must reach
            // the visuals before their own arrange derives marker offsets from it.
            _items.ForEach(item => ((MilestoneOnTaskVisual)item).TaskHeight = TaskHeight);

            // The placement size, whose height is maxTop, goes to the base arrange instead of
            // finalSize.
            var resultSize = ArrangeMilestonesAboveTheTask(finalSize);

            return base.ArrangeOverride(resultSize);

        }

        private Size ArrangeMilestonesAboveTheTask(Size panelFinalSize)
        {
            double maxTop = 0d;
            // Reserved records come first, then one record per item; the marker rectangle width
            // maps dates to X while the panel width bounds the placement.
            var impaItemDatas = CreateImpaItemDtstaForMilestonesAboveTheTask(MarkerRectangle.Size.Width, panelFinalSize.Height);
            var impaImpl = new ImpaImpl();
            impaImpl.PlaceMilestones(impaItemDatas, panelFinalSize.Width, _impaOptions);
            // maxTop covers reserved records too; the list is never empty here because each item
            // contributes one record.
            maxTop = Math.Max(maxTop, impaItemDatas.Count > 0 ? impaItemDatas.Max(d => d.Top) : 0d);

            foreach (var impaData in impaItemDatas)
            {
                // Inverts tops to distances from the highest point: with maxTop 60, a record
                // placed at 40 becomes 20.
                impaData.Top = maxTop - impaData.Top;
            }

            var tmpDesiredHeight = maxTop;
            var tmpDesiredWidth = DesiredSize.Width;
            var resultSize = new Size(tmpDesiredWidth, tmpDesiredHeight);

            // Pairs visuals with records by milestone Id and drops reserved records, so a
            // pole-less item, which has both kinds, is arranged from its movable record only.
            var milestoneToImpaItemDatas = _items
                .Join(impaItemDatas, visual => visual.DataContext.Id, impaItemData => impaItemData.MilestoneId, (visual, impaItemData) => new { Visual = visual, ImpaData = impaItemData })
                .Where(x => !x.ImpaData.IsReserved)
                .Select(x => new { x.Visual, x.ImpaData });

            foreach (var item in milestoneToImpaItemDatas)
            {
                // Undoes the inversion: with maxTop 60 and stored Top 20, y is 40, so the visual
                // is arranged 40 high at Y 20 and its bottom meets 60.
                var y = maxTop - item.ImpaData.Top;
                var rectangl = new Size(item.Visual.DesiredSize.Width, y);

                item.Visual.Arrange(rectangl);

                double xPosition = item.ImpaData.Left;
                var yPosition = item.ImpaData.Top;
                item.Visual.Position = new Point(xPosition, yPosition);
            }

            // For downward flow the arranged layout is mirrored across the height maxTop.
            if (VerticalFlow == VerticalFlow.Down)
                FlipVertical(maxTop);
            return resultSize;
        }


        /// <summary>
        /// Builds the one movable record for a milestone: its payload box, its X from the date over
        /// the given width, and a minimum bottom that keeps the label clear of the task.
        /// </summary>
        private List<ImpaItemData> CreateImpaItemDataForMilestone(MilestoneVisual milestone, double pbbWidth, double panelFinalHeight)
        {
            var milestonePbb = milestone.GetPayloadBoundingBox();
            var impaItemData = new ImpaItemData
            {
                Pbb = milestonePbb,
                MilestoneXPosition = ScaleTransformation.DateToSegmentPosition(milestone.DataContext.Date, pbbWidth),
                MilestoneId = milestone.DataContext.Id,
                Bottom = 0,
                Visual = milestone,
                MinBottom = GetMilestoneMinBottom(milestone)

            };
            // A left-aligned marker puts the box to the right of the date and vice versa; other
            // alignments keep the record's default position.
            if (milestone.MarkerHorizontalAlignment == HorizontalAlignment.Left)
            {
                impaItemData.Position = PbbPosition.Right;
            }
            if (milestone.MarkerHorizontalAlignment == HorizontalAlignment.Right)
            {
                impaItemData.Position = PbbPosition.Left;
            }

            return new List<ImpaItemData>()
            {
                impaItemData
            };
        }

        /// <summary>
        /// Example with TaskHeight 20 and marker height 12: pole-less top or bottom placement gives
        /// 10 + 12 - 5 = 17, with a pole 10 + 20 - 5 = 25, connector-centre placement max(10, 6) =
        /// 10. Any other position throws.
        /// </summary>
        private double GetMilestoneMinBottom(MilestoneVisual milestone)
        {
            switch (milestone.DataContext.Style.PositionOnTask)
            {
                case MilestoneOnTaskPosition.PolePlaceTop:
                case MilestoneOnTaskPosition.PolePlaceBottom:
                    if (milestone.DataContext.HasPole == false)
                        return (TaskHeight / 2) + milestone.Marker.DesiredHeight - 5d;
                    else
                        return (TaskHeight / 2) + 20d - 5d;
                case MilestoneOnTaskPosition.ConnectorCenterPlace:
                    return Math.Max(TaskHeight / 2, milestone.Marker.DesiredHeight / 2);
                default:
                    throw new Exception("Invalid MilestoneOnTaskPosition");
            }
        }

        /// <summary>
        /// For each non-flag milestone create ImpaItemData and add it to the list of ImpaItemDatas.
        /// </summary>
        private List<ImpaItemData> CreateImpaItemDtstaForMilestonesAboveTheTask(double pbbWidth, double panelFinalHeight)
        {
            // Capacity only; reserved records are added just for pole-less milestones.
            var result = new List<ImpaItemData>(_items.Count * 2 + (_additionalItems?.Count ?? 0));

            var additionalItemData = GetImpaItemDataForAdditionalMilestones(pbbWidth, _items);
            result.AddRange(additionalItemData);

            if (_additionalItems != null)
            {
                additionalItemData = GetImpaItemDataForAdditionalMilestones(pbbWidth, _additionalItems);
                result.AddRange(additionalItemData);
            }

            foreach (var item in _items)
            {
                var itemDataList = CreateImpaItemDataForMilestone(item, pbbWidth, panelFinalHeight);
                result.AddRange(itemDataList);
            }

            return result;
        }

        /// <summary>
        /// For each flag milestone create ImpaItemData and add it to the list
        /// </summary>
        /// <param name="pbbWidth">width of the timeline</param>
        private List<ImpaItemData> GetImpaItemDataForAdditionalMilestones(double pbbWidth, List<MilestoneVisual> items)
        {
            // Fixed records for milestones without a pole: the box is only the marker, centred on
            // the date, with a preset custom Top; milestones with a pole add nothing.
            var flaggedMilestonesData = new List<ImpaItemData>(items.Count); 

            foreach (var additionalItem in items)
            {
                if (!additionalItem.DataContext.HasPole)
                {
                    var itemData = new ImpaItemData
                    {
                        Pbb = additionalItem.Marker.DesiredSize,
                        MilestoneXPosition = ScaleTransformation.DateToSegmentPosition(additionalItem.DataContext.Date, pbbWidth),
                        Position = PbbPosition.Centered,
                        MilestoneId = additionalItem.DataContext.Id,
                        Bottom = 0,
                        TopIsCustom = true,
                        Top = GetMilestoneMinTop(additionalItem),
                        Visual = additionalItem,
                        IsReserved = true
                    };
                    flaggedMilestonesData.Add(itemData);
                }
            }

            return flaggedMilestonesData;
        }

        /// <summary>
        /// Same rule as the pole-less branch of GetMilestoneMinBottom, read from
        /// DesiredSize.Height: TaskHeight 20 and marker 12 give 17, or 10 for connector-centre
        /// placement.
        /// </summary>
        private double GetMilestoneMinTop(MilestoneVisual milestone)
        {
            switch (milestone.DataContext.Style.PositionOnTask)
            {
                case MilestoneOnTaskPosition.PolePlaceTop:
                case MilestoneOnTaskPosition.PolePlaceBottom:
                    return (TaskHeight / 2) + milestone.Marker.DesiredSize.Height - 5d;
                case MilestoneOnTaskPosition.ConnectorCenterPlace:
                    return Math.Max(TaskHeight / 2, milestone.Marker.DesiredSize.Height / 2);
                default:
                    throw new Exception("Invalid MilestoneOnTaskPosition");
            }
        }
    }
}
