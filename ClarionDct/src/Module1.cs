/*
 * Holds native imports for the engine factory and an allocator, plus helpers that read field
 * counts and labels from XML nodes.
 */
using System.Runtime.InteropServices;
using System.Xml;

internal class Module1 {
    [DllImport("MSVCR80.dll", EntryPoint = "??2@YAPAXI@Z", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void* @new(uint size);

    // The dictionary engine's factory (stubs/native/dct.cpp).
    [DllImport("ClaDCT90.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe global::__Clarion.IDictionaryEngine* CreateDictionaryEngine();

    internal static uint Fields(XmlNode node) {
        // Counts the node itself plus every Field reached through nested Field children; a node
        // with two leaf Field children gives 3.
        uint count = 1u;
        foreach (XmlNode field in node.SelectNodes("Field")) {
            count = Fields(field) + count;
        }
        return count;
    }

    internal static string Label(XmlNode node, string prefix) {
        // Throws if the node has no label attribute.
        return node.Attributes["label"].Value;
    }
}
