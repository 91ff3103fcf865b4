/*
 * A named code snippet that holds default and custom code, with flags for whether it is overridden
 * or inherited.
 */
namespace CYVIVEX.SmartModelling.Common.Models.Code
{
    public interface ISMCodeSnippet
    {
        string CustomCode { get; set; }
        string DefaultCode { get; set; }

        string Name { get; }
        string Description { get; set; }
        string Inheritance { get; set; }

        bool IsOverridden { get; set; }
        bool IsInherited { get; }
    }
}
