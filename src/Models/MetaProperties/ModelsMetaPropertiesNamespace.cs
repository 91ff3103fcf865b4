namespace CYVIVEX.SmartModelling.Common.Models.MetaProperties
{
    // Named by the using lines of ClassificationMerger.cs, MetaPropertyMerger.cs and SelectiveListMerger.cs; nothing is taken from it.
    // This type only makes the namespace exist.
    internal static class ModelsMetaPropertiesNamespace
    {
    }
}
