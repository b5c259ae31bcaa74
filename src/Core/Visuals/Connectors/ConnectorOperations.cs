using System;
using System.Collections.Generic;
using System.Linq;
using LORBEREL.Common;

namespace LORBEREL.Core.Visuals.Connectors
{
    /// <summary>
    /// How a panel's milestones are joined to the timeband.
    /// </summary>
    public interface IConnectorOperations
    {
        List<MilestoneVisual> GetMilestonesWithVisibleConnectors(List<MilestoneVisual> milestones);

        ConnectorVisual CreateConnectorVisual(MilestoneVisual milestone, double limitNextToTheTimeband);
    }

    /// <summary>
    /// Visible milestones with a pole get a vertical line at their marker's centre, from the
    /// marker's centre, or the edge of a stacked label, to the band edge.
    /// </summary>
    public abstract class ConnectorOperationsBase : IConnectorOperations
    {
        public List<MilestoneVisual> GetMilestonesWithVisibleConnectors(List<MilestoneVisual> milestones)
        {
            return milestones.Where(milestone => milestone.Visibility == Visibility.Visible && milestone.DataContext.HasPole).ToList();
        }

        public ConnectorVisual CreateConnectorVisual(MilestoneVisual milestone, double limitNextToTheTimeband)
        {
            var marker = milestone.Marker;
            var details = milestone.Details;
            var markerCentreY = marker.Position.Y + marker.Size.Height / 2;
            // The line starts at the marker's centre or, when it is farther from the band, at the
            // label's edge on the band side, so a pole spans the gap below a stacked label.
            var labelEdgeY = Math.Abs(details.Position.Y - limitNextToTheTimeband) < Math.Abs(details.Bottom - limitNextToTheTimeband) ? details.Position.Y : details.Bottom;
            var startY = Math.Abs(labelEdgeY - limitNextToTheTimeband) > Math.Abs(markerCentreY - limitNextToTheTimeband) ? labelEdgeY : markerCentreY;
            var top = GetTop(startY, limitNextToTheTimeband);
            var style = milestone.DataContext.Style.ConnectorStyle;
            return new ConnectorVisual
            {
                Position = new Point(marker.Position.X + marker.Size.Width / 2, top),
                Size = new Size(style.LineWeight, Math.Max(0, GetBottom(startY, limitNextToTheTimeband) - top)),
                LineWeight = (float)style.LineWeight,
                LineType = style.LineType,
                ForegroundColor = style.LineColor.AsLocalColor(),
                Background = style.LineColor,
                IsFlagConnector = marker.ShapeType == ShapeTypes.FlagVerticallyAligned,
                ConnectedElement = ConnectedElement.Timeband
            };
        }

        protected abstract double GetTop(double startY, double limitNextToTheTimeband);

        protected abstract double GetBottom(double startY, double limitNextToTheTimeband);
    }

    /// <summary>
    /// Milestones above the band: the line runs down from its start to the band's top edge.
    /// </summary>
    public class ConnectorOperationsTopPanel : ConnectorOperationsBase
    {
        protected override double GetTop(double startY, double limitNextToTheTimeband)
        {
            return startY;
        }

        protected override double GetBottom(double startY, double limitNextToTheTimeband)
        {
            return limitNextToTheTimeband;
        }
    }

    /// <summary>
    /// Milestones below the band: the line runs down from the band's bottom edge to its start.
    /// </summary>
    public class ConnectorOperationsBottomPanel : ConnectorOperationsBase
    {
        protected override double GetTop(double startY, double limitNextToTheTimeband)
        {
            return limitNextToTheTimeband;
        }

        protected override double GetBottom(double startY, double limitNextToTheTimeband)
        {
            return startY;
        }
    }

    /// <summary>
    /// Holds the connector lines of one side of the timeband.
    /// </summary>
    public class ConnectorsPanel : PanelBase<ConnectorVisual>
    {
        public ConnectorsPanel(IConnectorLayoutParameters connectorLayoutParameters)
            : base(connectorLayoutParameters)
        {
        }

        public List<ConnectorVisual> Items
        {
            get { return _items; }
        }

        public void AddConnectors(List<ConnectorVisual> connectors)
        {
            connectors.ForEach(AddItem);
        }
    }
}
