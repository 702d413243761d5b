// Stand-in for the IDE's compiler forms library, which is not available here. The parts only name the
// namespace Clarion.Compiler.Forms in using directives, so it holds a single placeholder type.
namespace Clarion.Compiler.Forms
{
    internal static class NamespaceMarker
    {
    }
}
