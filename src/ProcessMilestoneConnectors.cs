/*
 * Builds connector lines for milestones and milestone clusters and trims them where they pass
 * behind text. For single milestones, GetConnectors creates each connector through the supplied
 * operations and hides ones too short to show. The rest are cut at every visible title and date,
 * and the remaining pieces become visible segments. UpdateVisibleSegmentsForConnectors cuts those
 * pieces again against one rectangle. For clusters, a vertical line joins the marker to the first
 * detail title, with a short stub per detail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORBEREL.Common;
using LORBEREL.Common.Dom;
using LORBEREL.Core.Visuals.Connectors;

namespace LORBEREL.Core.Visuals
{
    public static class ProcessMilestoneConnectors
    {
        /// <summary>
        /// VisibleSegments is rebuilt from scratch; FullSegments are derived for a vertical line
        /// only when absent or empty.
        /// </summary>
        public static void CalculateIntersectionWithOtherMilestones(ConnectorVisual connector, List<MilestoneVisual> milestones, Guid milestoneId)
        {
            if (connector.FullSegments == null || connector.FullSegments.Count == 0)
            {
                ElementsIntersection.CalculateFullSegmentForVertical(connector);
            }
            // Each full segment is keyed by the whole line, and its value collects the pieces
            // hidden behind milestone labels before the visible parts are computed. The visible
            // parts of every full segment are collected in one list.
            connector.VisibleSegments = new List<Segment>();
            if (connector.FullSegments != null)
                foreach (var segment in connector.FullSegments)
                {
                    foreach (var item in milestones)
                    {
                        // Cut-outs are appended to the list stored in FullSegments and stay there
                        // after the call; GetConnectors passes the whole item list, so the
                        // connector's own milestone's title and date cut it too.
                        CalculateIntersectionWithDateAndTitle(item, segment);
                    }

                    // calculates intersection between the segment and other visual elements
                    connector.VisibleSegments.AddRangeIfNotNull(ElementsIntersection.CalculateNonOverlappingSegments(segment.Key, segment.Value));

                    //set the segment name, for identifying it when it was clicked
                    var segmentName = VisualMilestoneConnectorNameGenerator.GenerateSegmentName(milestoneId, connector.ConnectedElement);
                    // Runs after each full segment and renames every piece gathered so far; all
                    // share one name built from the milestone Id and the connected element.
                    SetSegmentNameForAllVisibleSegments(connector.VisibleSegments, segmentName);
                }
            connector.SetSegmentsAsVisualChildren();
        }

        private static void SetSegmentNameForAllVisibleSegments(List<Segment> VisibleSegments, string name)
        {
            foreach (var cvs in VisibleSegments)
            {
                cvs.Name = name;
            }
        }

        /// <summary>
        /// Only a visible title or date cuts the segment; a null intersection result is not added.
        /// </summary>
        public static void CalculateIntersectionWithDateAndTitle(MilestoneVisual milestone,
            KeyValuePair<Segment, List<Segment>> segment)
        {
            Rectangle title = milestone.Details.TitleTextElement;
            Rectangle date = milestone.Details.DateTextElement;
            if (milestone.Details.TitleTextElement.Visibility == Visibility.Visible)
            {
                segment.Value.AddIfNotNull(ElementsIntersection.CalculateIntersectionSegment(title, segment.Key));
            }
            if (milestone.Details.DateTextElement.Visibility == Visibility.Visible)
            {
                segment.Value.AddIfNotNull(ElementsIntersection.CalculateIntersectionSegment(date, segment.Key));
            }
        }

        /// <summary>
        /// Cuts at both title and date of a details visual regardless of their visibility.
        /// </summary>
        public static void CalculateIntersectionWithDateAndTitle(MilestoneDetailsVisual milestone,
            KeyValuePair<Segment, List<Segment>> segment)
        {
            Rectangle title = milestone.TitleTextElement;
            Rectangle date = milestone.DateTextElement;

            segment.Value.AddIfNotNull(ElementsIntersection.CalculateIntersectionSegment(title, segment.Key));
            segment.Value.AddIfNotNull(ElementsIntersection.CalculateIntersectionSegment(date, segment.Key));
        }


        /// <summary>
        /// Connectors are created only for milestones the operations object reports as having
        /// visible connectors; a hidden connector is still returned, but its visible segments are
        /// not recalculated here.
        /// </summary>
        public static List<ConnectorVisual> GetConnectors(List<MilestoneVisual> items, double connectorLimitNextToTheTimeband, IConnectorOperations connectorOperations, IConnectorLayoutParameters connectorLayoutParameters)
        {

            var res = new List<ConnectorVisual>();

            //Create all connectors for all milestone details 
            foreach (var milestone in connectorOperations.GetMilestonesWithVisibleConnectors(items))
            {
                var item = milestone;

                var connector = connectorOperations.CreateConnectorVisual(item, connectorLimitNextToTheTimeband);

                if (ConnectorShouldBeHidden(connector, item, connectorLayoutParameters.MinConnectorSegmentLength))
                {
                    connector.Visibility = Visibility.Hidden;
                }
                else
                {
                    CalculateIntersectionWithOtherMilestones(connector, items, item.DataContext.Id);
                }

                res.AddIfNotNull(connector);
            }

            return res;
        }

        /// <summary>
        /// Flag connectors and connectors of hidden markers are never hidden. Otherwise the
        /// connector height less half the marker height must reach the minimum: height 10 with a
        /// marker of 12 leaves 4, hidden when the minimum is 5.
        /// </summary>
        private static bool ConnectorShouldBeHidden(ConnectorVisual connector, MilestoneVisual milestoneVisual, double minConnectorSegmentLength)
        {
            if (connector.IsFlagConnector ||
                milestoneVisual.Marker.Visibility == Visibility.Hidden)
                return false;

            var connectorHeight = connector.Size.Height;
            var markerHeight = milestoneVisual.Marker.Size.Height;
            return connectorHeight - markerHeight / 2 < minConnectorSegmentLength;
        }

        /// <summary>
        /// Each visible piece crossing the rectangle is replaced by its parts outside it; pieces
        /// that miss it are kept unchanged.
        /// </summary>
        public static void UpdateVisibleSegmentsForConnectors(List<ConnectorVisual> topConnectors,
            Rectangle rectangle)
        {
            foreach (var connectorVisual in topConnectors)
            {
                var rawVisibleSegments = connectorVisual.VisibleSegments;
                connectorVisual.VisibleSegments = new List<Segment>();

                foreach (var visibleSegment in rawVisibleSegments)
                {
                    var elementVisualIntersection =
                        ElementsIntersection.CalculateIntersectionSegment(rectangle, visibleSegment);
                    if (elementVisualIntersection != null)
                    {
                        connectorVisual.VisibleSegments.AddRangeIfNotNull(
                            ElementsIntersection.CalculateNonOverlappingSegments(visibleSegment,
                                new List<Segment>() { elementVisualIntersection }));
                    }
                    else
                    {
                        connectorVisual.VisibleSegments.Add(visibleSegment);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the vertical connector first, then one stub per detail in details order. Stubs
        /// take the cluster's connector colour, unless the vertical connector was emptied by an
        /// overlap; then they take the colour of the top connector found at its X, if any.
        /// </summary>
        internal static List<ConnectorVisual> CreateSxmlClusterConnectorsForDetails(MilestonesClusterVisual cluster, bool isBelowTask, List<ConnectorVisual> TopConnectors, double connectorLimitFromClustersMarker)
        {
            var clusterMarkerX = cluster.Marker.Position.X + (cluster.Marker.Size.Width / 2);
            var result = new List<ConnectorVisual>();

            var upperConnectorAroundTheMarker = CreateUpperConnectorAroundTheMarker(cluster, isBelowTask, TopConnectors, connectorLimitFromClustersMarker);
            result.Add(upperConnectorAroundTheMarker);

            var color = (SolidColorBrush)cluster.ConnectorColor;
            if (upperConnectorAroundTheMarker.VisibleSegments.Count == 0)
                color = ConnectorUtils.GetIntersectionConnectorColor(TopConnectors, upperConnectorAroundTheMarker.Position.X, connectorLimitFromClustersMarker) ?? color;

            foreach (var detail in cluster.Details.MilestonesList)
            {
                var connector = CreateConnectorForDetail(detail, isBelowTask, clusterMarkerX);
                connector.ForegroundColor = (Color)color;
                connector.Background = color;
                // Connector and each of its segments get the same colour and the cluster's line
                // weight.
                connector.LineWeight = cluster.ConnectorThickness.ConnectorThicknessToValue();
                foreach (var visibleSegment in connector.VisibleSegments)
                {
                    visibleSegment.ForegroundColor = (Color)color;
                    visibleSegment.Background = color;
                }

                result.Add(connector);
            }
            return result;
        }

        /// <summary>
        /// A horizontal stub 5 units long, starting at the cluster marker's centre X at the
        /// vertical middle of the detail's title; its style background is replaced by the caller's
        /// colour.
        /// </summary>
        private static ConnectorVisual CreateConnectorForDetail(MilestoneDetailsVisual detail, bool isBelowTask, double clusterMarkerX)
        {
            
            var titleY = detail.TitleTextElement.Position.Y + (detail.TitleTextElement.Size.Height / 2);
            var segment = new Segment()
            {
                Point1 = new Point(clusterMarkerX, titleY),
                Point2 = new Point(clusterMarkerX + 5, titleY),
                Name = VisualsIdGenerator.GenerateUniqueId(detail.DataContext.Id, VisualTimelineElementType.Milestone, VisualClusterElementPart.Connector),
                LineType = detail.DataContext.Style.ConnectorStyle.LineType,
                Background = detail.DataContext.Style.ConnectorStyle.LineColor
            };

            return new ConnectorVisual
            {
                FullSegments = new Dictionary<Segment, List<Segment>>(),
                VisibleSegments = new List<Segment>() { segment },
                Position = new Point(clusterMarkerX, titleY),
                LineType = detail.DataContext.Style.ConnectorStyle.LineType
            };
        }

        /// <summary>
        /// Vertical line from the middle of the first detail's title to the marker's top edge, or
        /// its bottom edge below the task. The cluster needs at least one detail, otherwise First
        /// throws.
        /// </summary>
        private static ConnectorVisual CreateUpperConnectorAroundTheMarker(MilestonesClusterVisual cluster, bool isBelowTask, List<ConnectorVisual> TopConnectors, double connectorLimitFromClustersMarker)
        {
            var markerX = cluster.Marker.Position.X + (cluster.Marker.Size.Width / 2);
            var firstTitleY = cluster.Details.MilestonesList.First().TitleTextElement.Position.Y + (cluster.Details.MilestonesList.First().TitleTextElement.Size.Height / 2);
            var endpointFromMarker = (isBelowTask) ? cluster.Marker.Position.Y + cluster.Marker.Size.Height : cluster.Marker.Position.Y;//the endpoint is the bottom side of the marker if it is below the task, the top side of it if not

            var upperConnectorAroundTheMarker = new ConnectorVisual
            {
                Position = new Point(markerX, firstTitleY),
                FullSegments = new Dictionary<Segment, List<Segment>>(),
                VisibleSegments = new List<Segment>()
                {
                    new Segment()
                    {
                        Point1 = new Point(markerX, firstTitleY),
                        Point2 = new Point(markerX, endpointFromMarker),
                        Name = VisualsIdGenerator.GenerateUniqueId(cluster.Id, VisualTimelineElementType.Connector, VisualClusterElementPart.Connector),
                        LineType = LineType.Solid,
                        Background = new SolidColorBrush(cluster.ConnectorColor)
                    },
                },
                LineWeight = cluster.ConnectorThickness.ConnectorThicknessToValue(),
                ForegroundColor = cluster.ConnectorColor,
                Background = new SolidColorBrush(cluster.ConnectorColor)
            };
            upperConnectorAroundTheMarker = PreventPossibleOverlap(upperConnectorAroundTheMarker, TopConnectors, connectorLimitFromClustersMarker);

            return upperConnectorAroundTheMarker;
        }

        /// <summary>
        /// When a visible vertical connector lies within the threshold of this line's X, both
        /// segment collections are emptied, so the line stays in the result but draws nothing; the
        /// same instance is returned.
        /// </summary>
        private static ConnectorVisual PreventPossibleOverlap(ConnectorVisual upperConnectorAroundTheMarker,
            List<ConnectorVisual> connectors, double treshold)
        {

            var upperConnectorsMarked = connectors;
            var possibleOverlappedConnector = upperConnectorAroundTheMarker.VisibleSegments.First()
                .Point1;
            if (ConnectorUtils.ExistsVisibleVerticalConnectorWithTheSameX(upperConnectorsMarked,
                possibleOverlappedConnector.X, treshold))
            {

                upperConnectorAroundTheMarker.VisibleSegments = new List<Segment>();
                upperConnectorAroundTheMarker.FullSegments = new Dictionary<Segment, List<Segment>>();
            }

            return upperConnectorAroundTheMarker;
        }
    }
}
