namespace CYVIVEX.SmartModelling.Common.SmartModels
{
    /// <summary>
    /// One kind of change recorded for a model in a SmartModelChangeLog (see the singletons in Delta).
    /// The kinds are compared by reference.
    /// </summary>
    public interface ISpecificChange
    {
    }
}
