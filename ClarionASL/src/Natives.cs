// Native types this part reaches only through pointers, declared as plain structs; all are public
// but the start-up module's own (namespace c) and the namespace markers. The ones the other parts
// share (IStringVal, _GUID, Ufo) are declared here and nowhere else.
using System.Runtime.InteropServices;

public struct HINSTANCE__ { }
public struct _RTL_CRITICAL_SECTION { }
public struct _EXCEPTION_POINTERS { }
public struct _GUID { }
public struct tagMSG { }
/// <summary>
/// Laid out by c.Module1: the vtables of the reading side at +0 and of the writing side at +8,
/// GCHandles at +40..+56, the count at +60, the section and entry valid flags at +64 and +65.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 72)]
public struct COptionsSection { }
/// <summary>
/// Laid out by c.Module1: a vtable only.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
public struct CDotNet { }
public struct CriticalSection { }
public struct CriticalProcedure { }
/// <summary>
/// Laid out by c.Module1: vtable at +0, references - 1 at +8, the string GCHandles at +36 and +40.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 48)]
public struct TrapError { }
public enum __enative_startup_state { __uninitialized, __initializing, __initialized }

// Holders of one GCHandle (an int) at +0.
public struct AslInitHandle { }
public struct SectionHandle { }
public struct ObjectHandle { }
public struct OptionsHandle { }
public struct StringHandle { }
public struct DatabaseListHandle { }
public struct DriverListHandle { }
public struct InvokerHandle { }

namespace c
{
    internal struct LanguageSupport { }

    internal struct Progress
    {
        internal enum State { NotStarted, Started, Finished }
    }

    internal class ThisModule { }
}

namespace __Clarion
{
    public struct INetEvent { }
    public struct INetBinding { }
    public struct IDataDictionary { }
    public struct IDDList { }
    public struct IFileDriver { }
    public struct IFileDriverList { }
    public struct IOSError { }
    public struct ICWProperty { }
    public struct IStringVal { }
    public struct IStringValEx { }
    public struct Ufo { }
    public struct ThreadedCInterface { }
    public struct IASLOptionSectionIterator { }
    public struct IArray { }

    // Holders of one native pointer at +0.
    public struct StringValPointer { }
    public struct PointerHolder { }
    public struct AppErrorPointer { }
    public struct TrapErrorPointer { }
    public struct SectionIteratorPointer { }
    public struct ArrayPointer { }
}

namespace __Clarion.Procedures
{
    internal struct NamespaceMarker { }
}

namespace __Clarion.Collections
{
    internal struct NamespaceMarker { }
}

namespace Clarion.ASL
{
    /// <summary>
    /// Laid out by c.Module1: vtable at +0, references - 1 at +8, GCHandle of the IASLInit at +36.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    public struct CAppError { }

    /// <summary>
    /// Laid out by c.Module1: vtable at +0, references - 1 at +8, GCHandle of the listener at +36.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    public struct CDatabaseEngineListCallBack { }
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    public struct CFileDriverListCallBack { }

    /// <summary>
    /// Laid out by c.Module1: +4 holds the GCHandle of the IUIEventInvoker, +8 the table of its
    /// functions (UIEventInvokerTable in stubs/native/clarion.h).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    public struct UIEventInvoker { }
}
