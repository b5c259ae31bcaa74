using System;
using System.Collections.Generic;
using System.Linq;
using LORBEREL.Common;

namespace LORBEREL.Core.Visuals.Connectors
{
    public static class ConnectorUtils
    {
        /// <summary>
        /// The connectors whose X is at most maxDistance from x.
        /// </summary>
        public static List<ConnectorVisual> GetConnectorsInRange(List<ConnectorVisual> connectors, double x, double maxDistance)
        {
            return connectors.Where(connector => Math.Abs(connector.Position.X - x) <= maxDistance).ToList();
        }

        public static bool ExistsVisibleVerticalConnectorWithTheSameX(List<ConnectorVisual> connectors, double x, double threshold)
        {
            return FindVisibleVerticalConnector(connectors, x, threshold) != null;
        }

        /// <summary>
        /// The brush of the visible vertical connector at about x, or null when there is none.
        /// </summary>
        public static SolidColorBrush GetIntersectionConnectorColor(List<ConnectorVisual> connectors, double x, double threshold)
        {
            return FindVisibleVerticalConnector(connectors, x, threshold)?.Background;
        }

        private static ConnectorVisual FindVisibleVerticalConnector(List<ConnectorVisual> connectors, double x, double threshold)
        {
            return connectors.FirstOrDefault(connector => connector.Visibility == Visibility.Visible &&
                connector.VisibleSegments.Any(segment => segment.IsVertical && Math.Abs(segment.Point1.X - x) <= threshold));
        }
    }

    public static class VisualMilestoneConnectorNameGenerator
    {
        /// <summary>
        /// The name shared by every piece of a milestone's connector, so a click on any piece
        /// leads back to the milestone.
        /// </summary>
        public static string GenerateSegmentName(Guid milestoneId, ConnectedElement connectedElement)
        {
            return connectedElement + "Connector_" + milestoneId.ToString("N");
        }
    }
}
