namespace CYVIVEX.SmartModelling.Common.Synchronizer
{
    /// <summary>
    /// Timings of a save to the kernel, handed back by ISmartModelSynchronizer.
    /// </summary>
    public class PerformanceMetrics
    {
    }
}
