// The runtime's entries that a native applet calls to show a message, ask for a file, report a
// load error or read and write options (stubs/native/rtl.cpp, asl.cpp); the tests use them too.
using System;
using System.Runtime.InteropServices;

static class Applet
{
    [DllImport("ClaRTL90.dll")] public static extern uint ShowMessage(string text, string title, byte[] icon, short buttons, uint defButton, uint mode);
    [DllImport("ClaRTL90.dll")] public static extern uint ShowMessageWithButtons(string text, string title, byte[] icon, string buttons, uint defButton, uint mode);
    [DllImport("ClaRTL90.dll")] public static extern IntPtr SelectFile(string title, string name, string filter, uint flags, ref int index);
    [DllImport("ClaRTL90.dll")] public static extern int ProcessWindowMessage(int hwnd, uint message, int wParam, int lParam);
    [DllImport("ClaASL90.dll")] public static extern int ReportAppletError(string applet, string message);
    [DllImport("ClaASL90.dll")] public static extern int ReadOption(string section, string entry, out int value, out int isString);
    [DllImport("ClaASL90.dll")] public static extern int WriteOption(string section, string entry, string value);
    [DllImport("ClaASL90.dll")] public static extern int CountOptions(string section, out int entries, out int sections);
}
