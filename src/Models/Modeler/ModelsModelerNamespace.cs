namespace CYVIVEX.SmartModelling.Common.Models.Modeler
{
    // Named by the using lines of MetaClassSmartModelProvider.cs and MetaProxyPropertySmartModelProvider.cs; nothing is taken from it.
    // This type only makes the namespace exist.
    internal static class ModelsModelerNamespace
    {
    }
}
