namespace CYVIVEX.SmartModelling.Common.Models.Proxy
{
    // Named by the using lines of SmartModelProvider.cs, ScopedMetaPropertySmartModelProvider.cs and
    // MergeArguments.cs; nothing is taken from it (the proxy models are in ...SmartModels.Models.Proxy).
    // This type only makes the namespace exist.
    internal static class ModelsProxyNamespace
    {
    }
}
