/*
 * Holds the content filter options: whether properties are included, and a pattern that names are
 * matched against.
 */
using System.Text.RegularExpressions;

namespace CYVIVEX.SmartModelling.Common.Interfaces
{
    public class ContentFilterConfiguration
    {
        public bool WithProperties { get; set; }
        public Regex NameFilter { get; set; }
    }
}
