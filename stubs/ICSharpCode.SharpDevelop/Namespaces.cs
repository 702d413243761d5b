// Stand-in for namespaces of the IDE's ICSharpCode.SharpDevelop library that the parts only name
// in using directives; each holds a single placeholder type.
namespace ICSharpCode.SharpDevelop.Internal.Parser
{
    internal static class NamespaceMarker
    {
    }
}

namespace ICSharpCode.SharpDevelop.Internal.Project
{
    internal static class NamespaceMarker
    {
    }
}
