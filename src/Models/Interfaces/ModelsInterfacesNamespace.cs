namespace CYVIVEX.SmartModelling.Common.Models.Interfaces
{
    // Named by the using lines of SMInstance.cs and SMContext.cs; nothing is taken from it.
    // This type only makes the namespace exist.
    internal static class ModelsInterfacesNamespace
    {
    }
}
