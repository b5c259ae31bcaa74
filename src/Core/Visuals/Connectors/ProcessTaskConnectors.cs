using System.Collections.Generic;
using System.Linq;
using LORBEREL.Common;

namespace LORBEREL.Core.Visuals.Connectors
{
    /// <summary>
    /// Connector lines of the milestones on tasks: to their own task bar, and on to the timeband.
    /// Each line is cut where it crosses a milestone's title or date and a cluster's details.
    /// </summary>
    public class ProcessTaskConnectors
    {
        /// <summary>
        /// The lines joining each task's milestones to its bar.
        /// </summary>
        public List<ConnectorVisual> GetTaskConnectorsForTopPanel(List<TaskVisual> tasks, List<MilestoneVisual> milestones, List<MilestonesClusterVisual> clusters, IConnectorOperations connectorOperations, IConnectorLayoutParameters connectorLayoutParameters)
        {
            var connectors = new List<ConnectorVisual>();
            foreach (var task in tasks.OfType<TaskVisualExtended>())
            {
                AddConnectorsToBar(task, milestones, clusters, connectorLayoutParameters, connectors, true);
            }

            return connectors;
        }

        /// <summary>
        /// The lines joining each task's milestones to the timeband's edge at bandY, cut at the
        /// milestones on every task of the panel.
        /// </summary>
        public List<ConnectorVisual> GetMilestoneOnTaskConnectorsForTopPanel(List<TaskVisual> tasks, List<MilestoneVisual> milestones, List<MilestonesClusterVisual> clusters, double bandY, IConnectorOperations connectorOperations, IConnectorLayoutParameters connectorLayoutParameters)
        {
            var connectors = new List<ConnectorVisual>();
            var crossed = tasks.OfType<TaskVisualExtended>().SelectMany(GetRelatedMilestones).Concat(milestones).ToList();
            foreach (var task in tasks.OfType<TaskVisualExtended>())
            {
                AddConnectors(GetRelatedMilestones(task), connectorOperations, bandY, ConnectedElement.Timeband, crossed, clusters, connectorLayoutParameters, connectors, false);
            }

            return connectors;
        }

        /// <summary>
        /// Adds the lines joining the task's milestones to its bar; a line too short beside its
        /// marker is hidden when hideTooShortConnectors is set.
        /// </summary>
        public void ArrangeMilestoneOnTaskConnectors(TaskVisualExtended task, IConnectorLayoutParameters connectorLayoutParameters, List<ConnectorVisual> connectors, bool hideTooShortConnectors)
        {
            AddConnectorsToBar(task, new List<MilestoneVisual>(), new List<MilestonesClusterVisual>(), connectorLayoutParameters, connectors, hideTooShortConnectors);
        }

        private static List<MilestoneVisual> GetRelatedMilestones(TaskVisualExtended task)
        {
            return task.TopRelatedMilestonesPanel.Items.Concat(task.BottomRelatedMilestonesPanel.Items).ToList();
        }

        private static void AddConnectorsToBar(TaskVisualExtended task, List<MilestoneVisual> milestones, List<MilestonesClusterVisual> clusters, IConnectorLayoutParameters connectorLayoutParameters, List<ConnectorVisual> connectors, bool hideTooShortConnectors)
        {
            var crossed = GetRelatedMilestones(task).Concat(milestones).ToList();
            AddConnectors(task.TopRelatedMilestonesPanel.Items, new ConnectorOperationsTopPanel(), task.Position.Y, ConnectedElement.Task, crossed, clusters, connectorLayoutParameters, connectors, hideTooShortConnectors);
            AddConnectors(task.BottomRelatedMilestonesPanel.Items, new ConnectorOperationsBottomPanel(), task.GetBottom(), ConnectedElement.Task, crossed, clusters, connectorLayoutParameters, connectors, hideTooShortConnectors);
        }

        private static void AddConnectors(List<MilestoneVisual> from, IConnectorOperations connectorOperations, double limit, ConnectedElement connectedElement, List<MilestoneVisual> crossed, List<MilestonesClusterVisual> clusters, IConnectorLayoutParameters connectorLayoutParameters, List<ConnectorVisual> connectors, bool hideTooShortConnectors)
        {
            foreach (var milestone in connectorOperations.GetMilestonesWithVisibleConnectors(from))
            {
                var connector = connectorOperations.CreateConnectorVisual(milestone, limit);
                connector.ConnectedElement = connectedElement;
                if (hideTooShortConnectors && connector.Size.Height - milestone.Marker.Size.Height / 2 < connectorLayoutParameters.MinConnectorSegmentLength)
                {
                    connector.Visibility = Visibility.Hidden;
                }
                else
                {
                    // The clusters' cuts go in first; the milestones' cuts, the visible pieces and
                    // their names are done as for the milestone panels' own connectors.
                    ElementsIntersection.CalculateFullSegmentForVertical(connector);
                    foreach (var segment in connector.FullSegments)
                    {
                        foreach (var detail in clusters.SelectMany(cluster => cluster.Details.MilestonesList))
                        {
                            ProcessMilestoneConnectors.CalculateIntersectionWithDateAndTitle(detail, segment);
                        }
                    }

                    ProcessMilestoneConnectors.CalculateIntersectionWithOtherMilestones(connector, crossed, milestone.DataContext.Id);
                }

                connectors.Add(connector);
            }
        }
    }
}
