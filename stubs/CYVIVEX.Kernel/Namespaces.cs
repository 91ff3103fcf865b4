// Stand-in for the CYVIVEX kernel (the host program this library talks to, which cannot be had here):
// namespaces the library imports but takes no type from. A namespace exists only if it holds a type,
// so each holds an internal placeholder.

namespace CYVIVEX.Kernel.Content
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace CYVIVEX.Kernel.Content.Items
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace CYVIVEX.Kernel.Content.Logging
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace CYVIVEX.Kernel.Content.External
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace CYVIVEX.Kernel.Content.Service
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace CYVIVEX.Kernel.Service
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace CYVIVEX.Kernel.Service.Security
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace CYVIVEX.Kernel.SearchEngine
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace CYVIVEX.Kernel.LDA
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace CYVIVEX.Kernel.RelationLegacy
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace CYVIVEX.Kernel.Designer
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace CYVIVEX.Kernel.Designer.Cms
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace CYVIVEX.Kernel.Designer.Cms.Definition
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace CYVIVEX.Compiler
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace CYVIVEX.SmartModelling.CompilerModels
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace CYVIVEX.SmartModelling.Kernel.Compiler
{
    internal static class NamespacePlaceholder
    {
    }
}
