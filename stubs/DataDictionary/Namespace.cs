// Stand-in for the IDE's data dictionary library, which is not available here. The parts only name the
// namespace DataDictionary in using directives, so it holds a single placeholder type.
namespace DataDictionary
{
    internal static class NamespaceMarker
    {
    }
}
