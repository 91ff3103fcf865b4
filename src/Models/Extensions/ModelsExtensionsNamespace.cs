namespace CYVIVEX.SmartModelling.Common.Models.Extensions
{
    // Named by the using lines of SMInstance.cs; nothing is taken from it.
    // This type only makes the namespace exist.
    internal static class ModelsExtensionsNamespace
    {
    }
}
