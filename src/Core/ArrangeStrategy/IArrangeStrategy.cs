namespace LORBEREL.Core.ArrangeStrategy
{
    /// <summary>
    /// A way of arranging a panel's items, handed to the panels by the caller.
    /// </summary>
    public interface IArrangeStrategy
    {
    }
}
