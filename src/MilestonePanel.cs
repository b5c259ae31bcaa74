/*
 * Lays out a band of milestones and milestone clusters along a time scale. Measuring places each
 * milestone horizontally from its date through ScaleTransformation and measures every child.
 * Arranging turns each milestone, each pole-less marker and each cluster into an ImpaItemData,
 * passes the list to ImpaImpl.PlaceMilestones with the band width, then turns the resulting Top
 * values into top-down positions and applies them. Reserved entries for pole-less markers only
 * take up space and are never applied to a visual. Clusters are added through AddCluster so they
 * sit in the cluster list and are registered as visual children.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LORBEREL.Common;
using LORBEREL.Common.Dom;
using LORBEREL.Core.Impa;
using LORBEREL.Core.ArrangeStrategy;

namespace LORBEREL.Core.Visuals
{
    public class MilestonePanel : PanelBase<MilestoneVisual>
    {
        /// <summary>
        /// Clusters laid out beside the milestone items, filled by AddCluster and read by every
        /// measure and arrange pass.
        /// </summary>
        private readonly List<MilestonesClusterVisual> _milestoneClusters;

        /// <summary>
        /// Passed unchanged to ImpaImpl.PlaceMilestones on every arrange.
        /// </summary>
        private ImpaOptions _impaOptions;
        
        private bool _isPlusEdition;

        public MilestonePanel(IConnectorLayoutParameters connectorLayoutParameters, IArrangeStrategy arrangeStrategy = null)
            : base(connectorLayoutParameters, arrangeStrategy)
        {
            _milestoneClusters = new List<MilestonesClusterVisual>();
        }

        public ImpaOptions ImpaOptions
        {
            set { _impaOptions = value; }
            get { return _impaOptions; }
        }

        public List<MilestonesClusterVisual> MilestoneClusters
        {
            get { return _milestoneClusters; }
        }

        public List<MilestoneVisual> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// Linear search by data context Id; returns null when no item matches.
        /// </summary>
        public MilestoneVisual this[Guid id]
        {
            get { return _items.FirstOrDefault(x => x.DataContext.Id == id); }
        }

        public bool IsPlusEdition
        {
            get { return _isPlusEdition; }
            set { _isPlusEdition = value; }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var maxHeight = 0.0;

            foreach (var visual in _items)
            {
                // Left is the marker rectangle's X plus the date's offset scaled to that
                // rectangle's width. It is set before Measure because MilestoneVisual reads Left
                // to limit its title width.
                visual.Left = MarkerRectangle.Position.X + ScaleTransformation.DateToSegmentPosition(visual.DataContext.Date, MarkerRectangle.Size.Width);
                visual.Measure(availableSize);
                maxHeight = Math.Max(maxHeight, visual.DesiredSize.Height);
            }

            // Clusters are measured here so their DesiredSize is ready when ArrangeOverride
            // arranges them at that size.
            foreach (var visual in MilestoneClusters)
            {
                visual.Measure(availableSize);
                maxHeight = Math.Max(maxHeight, visual.DesiredSize.Height);
            }

            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // With nothing to place, the base arrange runs without any Impa pass.
            if (_items.Count == 0 && MilestoneClusters.Count == 0)
            {
                return base.ArrangeOverride(finalSize);
            }

            var maxHeightAngShapeBottomPole = 0.0;
            
            // Clusters are arranged first so their Size height can seed the band height and be
            // read when they are positioned further down.
            foreach (var visual in MilestoneClusters)
            {
                visual.Arrange(visual.DesiredSize);
                maxHeightAngShapeBottomPole = Math.Max(maxHeightAngShapeBottomPole, visual.Size.Height);
            }

            var impaDataList = ConstructImpaItemDataList(finalSize.Width, finalSize.Height);

            var impa = new ImpaImpl();

            // The Top values read after this call come from the same list objects passed in here.
            impa.PlaceMilestones(impaDataList, finalSize.Width, ImpaOptions);

            // The band height is the larger of the tallest cluster and the largest Top in the
            // list; an empty list contributes zero.
            maxHeightAngShapeBottomPole = Math.Max(maxHeightAngShapeBottomPole, impaDataList.Count == 0 ? 0d : impaDataList.Max(x => x.Top));

            foreach (var impaData in impaDataList)
            {
                // Top values measured up from the band bottom become offsets down from the band
                // top: with a band height of 60, a Top of 40 becomes 20.
                impaData.Top = maxHeightAngShapeBottomPole - impaData.Top;
            }
            var ycoord = maxHeightAngShapeBottomPole;
            var desiredSize = new Size(DesiredSize.Width, ycoord);

            // Visuals are matched to entries by Id, and reserved entries are dropped. A pole-less
            // milestone, which can have both a reserved and a regular entry, is therefore
            // positioned only from its regular one.
            foreach (var visualDataPair in _items.Join(impaDataList, x => x.DataContext.Id, x => x.MilestoneId, (x, y) => new { Visual = x, ImpaData = y }).Where(x => !x.ImpaData.IsReserved))
            {
                // Each milestone is arranged with the height from its placed top down to the band
                // bottom at ycoord.
                var verticalSpace = (ycoord - visualDataPair.ImpaData.Top);

                var size = new Size(visualDataPair.Visual.DesiredSize.Width, verticalSpace);
                visualDataPair.Visual.Arrange(size);

                var flippedY = visualDataPair.ImpaData.Top;
                visualDataPair.Visual.Position = new Point(visualDataPair.ImpaData.Left, flippedY);
            }

            foreach (var visual in MilestoneClusters)
            {
                // Clusters sit on the band bottom: the band's Y plus its height, less the
                // cluster's own height.
                var actualTopForCluster = (Position.Y + ycoord) - visual.Size.Height;
                //instead of calc positionX via impa calculations, we are recalculating it within milestone.
                var milestoneStart = ScaleTransformation.DateToSegmentPosition(visual.DataContext.First().Date, finalSize.Width);
                var milestoneEnd = ScaleTransformation.DateToSegmentPosition(visual.DataContext.Last().Date, finalSize.Width);
                // Centers the marker on the midpoint of the first and last dates: start 100, end
                // 140 and a marker 10 wide give (240 - 10) / 2 = 115. The same formula sets the
                // cluster's ImpaItemData X.
                var clusterXpos = ((milestoneStart + milestoneEnd) - visual.Marker.DesiredSize.Width) / 2;
                visual.Position = new Point(clusterXpos, actualTopForCluster);
            }

            // Flipping runs after every position is set, so it mirrors the finished layout around
            // the band height; only a panel that grows down from the band is mirrored.
            if (VerticalFlow == VerticalFlow.Down)
            {
                FlipVertical(ycoord);
            }

            // The returned size keeps the measured width and takes the band height.
            return base.ArrangeOverride(desiredSize);
        }

        public void AddCluster(MilestonesClusterVisual visual)
        {
            // Both steps are needed: the list feeds measure, arrange and
            // ConstructImpaItemDataList, while AddVisualChild registers the cluster as a child.
            _milestoneClusters.Add(visual);
            AddVisualChild(visual);
        }

        private List<ImpaItemData> ConstructImpaItemDataForMilestone(MilestoneVisual visual, double finalSizeWidth, double finalSizeHeight)
        {
            var pbb = visual.GetPayloadBoundingBox();
            var currentMilestoneXPosition = ScaleTransformation.DateToSegmentPosition(visual.DataContext.Date, finalSizeWidth);
            // Milestones with a pole require at least 20 below the payload; others require only
            // their marker height. Bottom starts at 0, and Top is set here only for a custom
            // position.
            var impaItemData = new ImpaItemData
            {
                Pbb = pbb,
                MilestoneXPosition = currentMilestoneXPosition,
                MilestoneId = visual.DataContext.Id,
                Bottom = 0,
                Visual = visual,
                MinBottom = visual.DataContext.HasPole ? 20 : visual.Marker.DesiredHeight
            };

            if (visual.DataContext.Position.IsCustom)
            {
                // A custom position fixes Top at the offset resolved against the final height plus
                // the details' top padding, and TopIsCustom marks it as fixed.
                impaItemData.Top = visual.DataContext.Position.GetAbsoluteOffset(finalSizeHeight) + visual.Details.Padding.Top;
                impaItemData.TopIsCustom = true;
            }

            // The payload box goes on the side opposite the marker: a left-aligned marker puts it
            // Right and a right-aligned one puts it Left. Other alignments leave Position at its
            // default.
            if (visual.MarkerHorizontalAlignment == HorizontalAlignment.Left)
            {
                impaItemData.Position = PbbPosition.Right;
            }

            if (visual.MarkerHorizontalAlignment == HorizontalAlignment.Right)
            {
                impaItemData.Position = PbbPosition.Left;
            }
                       
            return new List<ImpaItemData> { impaItemData };
        }

        private List<ImpaItemData> ConstructImpaItemDataList(double finalSizeWidth, double finalSizeHeight)
        {
            // Capacity covers up to two entries per milestone, one reserved and one regular, plus
            // one per cluster.
            var impaDataList = new List<ImpaItemData>(_items.Count * 2 + _milestoneClusters.Count);
            //A straight line milestone does not have pbb. Only store its position in the milestone collection.

            var lineVisualList = ConstructImpaDataForLineVisuals(finalSizeWidth);
            // Reserved line entries come first, then one entry per milestone, then one per
            // cluster.
            impaDataList.AddRange(lineVisualList);

            foreach (var visual in _items)
            {
                var impaDataItemForMilestone =
                    ConstructImpaItemDataForMilestone(visual, finalSizeWidth, finalSizeHeight);
                impaDataList.AddRange(impaDataItemForMilestone);
            }

            foreach (var visual in _milestoneClusters)
            {
                var impaItemData = ConstructImpaItemDataForClusterMilestone(visual, finalSizeWidth);

                impaDataList.Add(impaItemData);
            }

            return impaDataList;
        }

        private List<ImpaItemData> ConstructImpaDataForLineVisuals(double finalSizeWidth)
        {
            var impaDataItemList = new List<ImpaItemData>(_items.Count + _milestoneClusters.Count);

            foreach (var milestoneVisual in _items)
            {
                // Only milestones without a pole get a reserved entry.
                if (milestoneVisual.DataContext.HasPole)
                {
                    continue;
                }
                var currentMilestoneXPosition = ScaleTransformation.DateToSegmentPosition(milestoneVisual.DataContext.Date, finalSizeWidth);
                // The reserved box is the marker's size centered on the date, with Top fixed at
                // the marker height, so its area is the marker itself at the band.
                var impaDataItemForStraightLine = new ImpaItemData
                {
                    Pbb = milestoneVisual.Marker.DesiredSize,
                    MilestoneXPosition = currentMilestoneXPosition,
                    Position =  PbbPosition.Centered,
                    MilestoneId = milestoneVisual.DataContext.Id,
                    Bottom = 0,
                    TopIsCustom = true,
                    Top = milestoneVisual.Marker.DesiredHeight,
                    Visual = milestoneVisual,
                    IsReserved = true
                };
                impaDataItemList.Add(impaDataItemForStraightLine);
            }

            // The result of ConsolidateOverlappingReservedAreas replaces the built list before it
            // is returned.
            impaDataItemList = LORBEREL.Core.Impa.ImpaHelper.ConsolidateOverlappingReservedAreas(impaDataItemList);

            return impaDataItemList;
        }

        private ImpaItemData ConstructImpaItemDataForClusterMilestone(MilestonesClusterVisual visual, double finalSizeWidth)
        {
            var pbb = visual.GetPayloadBoundingBox();
            // Uses the same centered X as ArrangeOverride, is keyed by the cluster's own Id, and
            // fixes Top at the payload height.
            var milestoneClusterStart = ScaleTransformation.DateToSegmentPosition(visual.DataContext.First().Date, finalSizeWidth);
            var milestoneClusterEnd = ScaleTransformation.DateToSegmentPosition(visual.DataContext.Last().Date, finalSizeWidth);
            var clusterXpos = ((milestoneClusterStart + milestoneClusterEnd) - visual.Marker.DesiredSize.Width) / 2;
            var impaItemData = new ImpaItemData
            {
                Pbb = pbb,
                MilestoneXPosition = clusterXpos,
                MilestoneId = visual.Id,
                Bottom = 0d,
                // The cluster is drawn on the band from its X rightward, so its box is fixed there.
                Position = PbbPosition.Right,
                Top = pbb.Height,
                TopIsCustom = true
            };

            return impaItemData;
        }
    }
}
