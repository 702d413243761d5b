// Stand-in for the IDE's text editor library, which is not available here. The parts only name the
// namespace ICSharpCode.TextEditor in using directives, so it holds a single placeholder type.
namespace ICSharpCode.TextEditor
{
    internal static class NamespaceMarker
    {
    }
}
