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
    /// marker's centre to the band edge.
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
            var markerCentreY = marker.Position.Y + marker.Size.Height / 2;
            var top = GetTop(markerCentreY, limitNextToTheTimeband);
            var style = milestone.DataContext.Style.ConnectorStyle;
            return new ConnectorVisual
            {
                Position = new Point(marker.Position.X + marker.Size.Width / 2, top),
                Size = new Size(style.LineWeight, Math.Max(0, GetBottom(markerCentreY, limitNextToTheTimeband) - top)),
                LineWeight = (float)style.LineWeight,
                LineType = style.LineType,
                ForegroundColor = style.LineColor.AsLocalColor(),
                Background = style.LineColor,
                IsFlagConnector = marker.ShapeType == ShapeTypes.FlagVerticallyAligned,
                ConnectedElement = ConnectedElement.Timeband
            };
        }

        protected abstract double GetTop(double markerCentreY, double limitNextToTheTimeband);

        protected abstract double GetBottom(double markerCentreY, double limitNextToTheTimeband);
    }

    /// <summary>
    /// Milestones above the band: the line runs down from the marker to the band's top edge.
    /// </summary>
    public class ConnectorOperationsTopPanel : ConnectorOperationsBase
    {
        protected override double GetTop(double markerCentreY, double limitNextToTheTimeband)
        {
            return markerCentreY;
        }

        protected override double GetBottom(double markerCentreY, double limitNextToTheTimeband)
        {
            return limitNextToTheTimeband;
        }
    }

    /// <summary>
    /// Milestones below the band: the line runs down from the band's bottom edge to the marker.
    /// </summary>
    public class ConnectorOperationsBottomPanel : ConnectorOperationsBase
    {
        protected override double GetTop(double markerCentreY, double limitNextToTheTimeband)
        {
            return limitNextToTheTimeband;
        }

        protected override double GetBottom(double markerCentreY, double limitNextToTheTimeband)
        {
            return markerCentreY;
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
