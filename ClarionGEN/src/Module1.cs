using System.Runtime.InteropServices;
using __Clarion;

/// <summary>
/// The template generator's entry points (the stand-in stubs/native/appgen.cpp).
/// </summary>
internal unsafe class Module1
{
    [DllImport("AppGen.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int SymbolAdd(InternalSymbol* table, sbyte* name, Ufo* value, uint index);

    [DllImport("AppGen.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern sbyte* SymbolName(InternalSymbol* table, Ufo* position);

    [DllImport("AppGen.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ServiceDlgRelease(ServiceDlg* dialog);

    /// <summary>
    /// Entry of a native object's vtable; Ufo's slot order is its class in stubs/native/clarion.h.
    /// </summary>
    internal static void* Slot(void* o, int slot)
    {
        return (*(void***)o)[slot];
    }
}
