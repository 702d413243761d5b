// Stand-in for the IDE's file I/O library, which is not available here. The parts only name the
// namespace Clarion.FileIO in using directives, so it holds a single placeholder type.
namespace Clarion.FileIO
{
    internal static class NamespaceMarker
    {
    }
}
