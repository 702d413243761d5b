// Stand-in for the IDE's ClarionDL library, which is not available here. The parts only name the
// namespace ClarionDL in using directives, so it holds a single placeholder type.
namespace ClarionDL
{
    internal static class NamespaceMarker
    {
    }
}
