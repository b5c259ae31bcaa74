namespace LORBEREL.Core.Visuals
{
    /// <summary>
    /// Connector layout settings, handed in by the library's caller.
    /// </summary>
    public interface IConnectorLayoutParameters
    {
        double MinConnectorSegmentLength { get; }

        double MaxDistanceToCompressTwoConnectors { get; }
    }
}
