namespace CYVIVEX.SmartModelling.Common.Models.Interface
{
    // Named by the using lines of SmartModelProvider.cs and ScopedMetaPropertySmartModelProvider.cs; nothing is taken from it.
    // This type only makes the namespace exist.
    internal static class ModelsInterfaceNamespace
    {
    }
}
