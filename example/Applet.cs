// The native stand-ins' entries that a native applet, the generator or the dictionary editor
// calls (stubs/native/*.cpp), where the example plays them; the tests use them too.
using System;
using System.Runtime.InteropServices;
using Clarion.ASL;

/// <summary>
/// Each entry's strings go out as ANSI text, the default of DllImport with no CharSet, and where a
/// returned IntPtr points at text the callers read it with Marshal.PtrToStringAnsi.
/// </summary>
static class Applet
{
    /// <summary>
    /// buttons and the result are bit sets in the order OK, Yes, No, Abort, Retry, Ignore, Cancel,
    /// so 65 (1 + 64) offers OK and Cancel and a result of 4 means No; defButton is one of those
    /// bits.
    /// </summary>
    [DllImport("ClaRTL90.dll")] public static extern uint ShowMessage(string text, string title, byte[] icon, short buttons, uint defButton, uint mode);
    [DllImport("ClaRTL90.dll")] public static extern uint ShowMessageWithButtons(string text, string title, byte[] icon, string buttons, uint defButton, uint mode);
    /// <summary>
    /// index goes in as the filter to start with and comes back as the one in use; a zero result
    /// means the dialog was cancelled.
    /// </summary>
    [DllImport("ClaRTL90.dll")] public static extern IntPtr SelectFile(string title, string name, string filter, uint flags, ref int index);
    /// <summary>
    /// The callers pass 0x100, the Win32 key-down message, with the key code as wParam; a nonzero
    /// result means the message was taken.
    /// </summary>
    [DllImport("ClaRTL90.dll")] public static extern int ProcessWindowMessage(int hwnd, uint message, int wParam, int lParam);
    [DllImport("ClaASL90.dll")] public static extern int ReportAppletError(string applet, string message);
    /// <summary>
    /// A nonzero result means the entry was found; isString tells whether it holds text.
    /// </summary>
    [DllImport("ClaASL90.dll")] public static extern int ReadOption(string section, string entry, out int value, out int isString);
    [DllImport("ClaASL90.dll")] public static extern int WriteOption(string section, string entry, string value);
    [DllImport("ClaASL90.dll")] public static extern int CountOptions(string section, out int entries, out int sections);
    [DllImport("ClaRTL90.dll")] public static extern int ThreadAttached();
    [DllImport("ClaASL90.dll")] public static extern int AddToRegistry(string text);
    [DllImport("ClaASL90.dll")] public static extern int RemoveFileDriver(string name);
    [DllImport("ClaASL90.dll")] public static extern int RemoveDatabaseEngine(string name);
    [DllImport("ClaDCT90.dll")] public static extern IntPtr DctAddFile(string dictionary, string text);
    [DllImport("ClaDCT90.dll")] public static extern IntPtr DctChangeField(string dictionary, string file, string field, string attributes);
    [DllImport("AppGen.dll")] public static extern IntPtr NewSymbolTable();
    [DllImport("AppGen.dll")] public static extern IntPtr SymbolTableText(IntPtr table);
    [DllImport("AppGen.dll")] public static extern IntPtr NewServiceDlg();
    [DllImport("AppGen.dll")] public static extern int OpenServiceDlgs();
    [DllImport("ClaASL90.dll")] public static extern IntPtr MakeBinding(string iids);
    [DllImport("ClaASL90.dll")] public static extern int FireUIEvent(IntPtr source, UIControlEvents code, UIEventTypes type, int v1, int v2, string s1, string s2, IntPtr binding);
}
