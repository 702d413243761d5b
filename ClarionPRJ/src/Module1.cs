/*
 * Binds the project engine's native entry points and the C runtime allocator, calls engine objects
 * through their vtable slots, and builds native callback objects that route engine notifications
 * to a managed IPrjCallBack. NewCallBack builds one shared vtable from delegates kept in a static
 * array. It then allocates a 16-byte object holding that vtable and a GCHandle to the callback.
 * Each static handler reads the handle back and turns native strings and ints into managed
 * arguments, returning bools as 1 or 0. DeleteCallBack frees the handle and the object, so each
 * NewCallBack needs one matching DeleteCallBack.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Clarion.PRJ;
using __Clarion;

/// <summary>
/// The part's native object through which the project engine calls an IPrjCallBack: a vtable
/// pointer at +0 (slots in IPrjCallBack's order) and the callback's GCHandle at +8.
/// </summary>
internal struct CPrjCallBack { }

internal unsafe class Module1
{
    [DllImport("SourceGen.dll", EntryPoint = "PrjInitialize", CallingConvention = CallingConvention.Cdecl)]
    internal static extern void PrjInitialize();

    [DllImport("SourceGen.dll", EntryPoint = "PrjGetApplet", CallingConvention = CallingConvention.Cdecl)]
    internal static extern IApplet* PrjGetApplet();

    [DllImport("MSVCR80.dll", EntryPoint = "??2@YAPAXI@Z", CallingConvention = CallingConvention.Cdecl)]
    internal static extern void* @new(uint size);

    [DllImport("MSVCR80.dll", EntryPoint = "??3@YAXPAX@Z", CallingConvention = CallingConvention.Cdecl)]
    internal static extern void delete(void* p);

    // Calls into the engine's objects through their vtables (slot order: stubs/native/sourcegen.cpp).
    internal static void* Slot(void* o, int slot)
    {
        // Reads the vtable pointer stored at offset 0 of the object, then the function pointer at
        // the given index in that table.
        return (*(void***)o)[slot];
    }

    internal static int Int(void* o, int slot)
    {
        // The slot is called as a cdecl function whose first argument is the object itself; the
        // caller must pick a slot whose native signature matches the cast.
        return ((delegate* unmanaged[Cdecl]<void*, int>)Slot(o, slot))(o);
    }

    internal static int Int(void* o, int slot, int arg)
    {
        return ((delegate* unmanaged[Cdecl]<void*, int, int>)Slot(o, slot))(o, arg);
    }

    internal static void SetInt(void* o, int slot, int value)
    {
        ((delegate* unmanaged[Cdecl]<void*, int, void>)Slot(o, slot))(o, value);
    }

    internal static void* Get(void* o, int slot, int index)
    {
        return ((delegate* unmanaged[Cdecl]<void*, int, void*>)Slot(o, slot))(o, index);
    }

    internal static string Text(void* o, int slot)
    {
        return new string(((delegate* unmanaged[Cdecl]<void*, sbyte*>)Slot(o, slot))(o));
    }

    internal static void SetText(void* o, int slot, string value)
    {
        // The ANSI copy lives in unmanaged memory only for the duration of the call, so the native
        // side must copy the text if it keeps it.
        IntPtr text = Marshal.StringToHGlobalAnsi(value);
        ((delegate* unmanaged[Cdecl]<void*, sbyte*, void>)Slot(o, slot))(o, (sbyte*)text);
        Marshal.FreeHGlobal(text);
    }

    /// <summary>
    /// Slot 0 is called with the object alone, which this file treats as the object's release
    /// entry.
    /// </summary>
    internal static void Release(void* o)
    {
        ((delegate* unmanaged[Cdecl]<void*, void>)Slot(o, 0))(o);
    }

    /// <summary>
    /// Adds the pragmas of a project or compile entry (count at slot 2, each at slot 3) that the
    /// list does not hold yet.
    /// </summary>
    internal static void AddPragmas(void* o, List<Pragma> pragmas)
    {
        for (int i = pragmas.Count; i < Int(o, 2); i++)
        {
            pragmas.Add(new Pragma((IPragmaEx*)Get(o, 3, i)));
        }
    }

    /// <summary>
    /// Each delegate type mirrors one native slot, with the native callback object first and bools
    /// carried as ints.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate int ErrorCall(CPrjCallBack* nativeCallBack, sbyte* message, sbyte* file, int isError, int comp, uint line, uint column);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate int NodeCall(CPrjCallBack* nativeCallBack, sbyte* name, int comp, int before);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate int EventCall(CPrjCallBack* nativeCallBack, sbyte* message, sbyte* file, int comp);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate int ProgressCall(CPrjCallBack* nativeCallBack, uint line, uint position, uint size);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate int AskCall(CPrjCallBack* nativeCallBack);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate void AbortCall(CPrjCallBack* nativeCallBack, sbyte* message, sbyte* file, int comp);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate void FileCall(CPrjCallBack* nativeCallBack, sbyte* file);

    // The vtable's delegates, in IPrjCallBack's order, kept alive for the native side.
    static readonly Delegate[] callBackSlots =
    {
        new ErrorCall(Error),
        new NodeCall(MakingSource),
        new EventCall(CompilerEvent),
        new ProgressCall(CompilerProgress),
        new AskCall(CompilerFrontFinished),
        new AskCall(CompileFinished),
        new AbortCall(AbortMessage),
        new AskCall(ShouldContinue),
        new FileCall(CreatingFile),
        new FileCall(OpeningFile),
        new FileCall(FileNotFound),
    };
    /// <summary>
    /// Built on the first NewCallBack, then shared by every callback object and never freed.
    /// </summary>
    static void** callBackVtable;

    internal static CPrjCallBack* NewCallBack(IPrjCallBack callBack)
    {
        if (callBackVtable == null)
        {
            // One pointer per slot: 11 delegates at 4 bytes each take 44 bytes in a 32-bit
            // process.
            void** vtable = (void**)@new((uint)(callBackSlots.Length * sizeof(void*)));
            for (int i = 0; i < callBackSlots.Length; i++)
            {
                // These function pointers stay valid only while the delegates live, which the
                // static callBackSlots array ensures.
                vtable[i] = (void*)Marshal.GetFunctionPointerForDelegate(callBackSlots[i]);
            }
            callBackVtable = vtable;
        }
        // Sixteen bytes hold the vtable pointer at offset 0 and the handle's value, stored as a
        // 32-bit int, at offset 8.
        CPrjCallBack* nativeCallBack = (CPrjCallBack*)@new(16);
        *(void***)nativeCallBack = callBackVtable;
        *(int*)((byte*)nativeCallBack + 8) = ((IntPtr)GCHandle.Alloc(callBack)).ToInt32();
        return nativeCallBack;
    }

    /// <summary>
    /// The handle is read from the object's memory, so it must be freed before that memory is
    /// deleted.
    /// </summary>
    internal static void DeleteCallBack(CPrjCallBack* nativeCallBack)
    {
        ((GCHandle)new IntPtr(*(int*)((byte*)nativeCallBack + 8))).Free();
        // Released through the same runtime's delete that matches the @new used in NewCallBack.
        delete(nativeCallBack);
    }

    static IPrjCallBack CallBack(CPrjCallBack* nativeCallBack)
    {
        // Recovers the managed callback from the GCHandle value stored at offset 8.
        return (IPrjCallBack)((GCHandle)new IntPtr(*(int*)((byte*)nativeCallBack + 8))).Target;
    }

    static int Error(CPrjCallBack* nativeCallBack, sbyte* message, sbyte* file, int isError, int comp, uint line, uint column)
    {
        // Nonzero isError becomes true, and comp is cast to CompType before ProjectHelper converts
        // it.
        return CallBack(nativeCallBack).Error(new ProjectError(new string(message), new string(file), isError != 0, ProjectHelper.Convert((CompType)comp), line, column)) ? 1 : 0;
    }

    static int MakingSource(CPrjCallBack* nativeCallBack, sbyte* name, int comp, int before)
    {
        // Nonzero before becomes true.
        return CallBack(nativeCallBack).MakingSource(new ProjectNode(new string(name), ProjectHelper.Convert((CompType)comp)), before != 0) ? 1 : 0;
    }

    static int CompilerEvent(CPrjCallBack* nativeCallBack, sbyte* message, sbyte* file, int comp)
    {
        return CallBack(nativeCallBack).CompilerEvent(new ProjectEvent(new string(message), new string(file), ProjectHelper.Convert((CompType)comp))) ? 1 : 0;
    }

    static int CompilerProgress(CPrjCallBack* nativeCallBack, uint line, uint position, uint size)
    {
        // The line, position and size values pass through unchanged.
        return CallBack(nativeCallBack).CompilerProgress(new ProjectProgress(line, position, size)) ? 1 : 0;
    }

    static int CompilerFrontFinished(CPrjCallBack* nativeCallBack)
    {
        return CallBack(nativeCallBack).CompilerFrontFinished() ? 1 : 0;
    }

    static int CompileFinished(CPrjCallBack* nativeCallBack)
    {
        return CallBack(nativeCallBack).CompileFinished() ? 1 : 0;
    }

    static void AbortMessage(CPrjCallBack* nativeCallBack, sbyte* message, sbyte* file, int comp)
    {
        // Nothing is returned to the engine here, unlike the int-returning handlers.
        CallBack(nativeCallBack).AbortMessage(new ProjectEvent(new string(message), new string(file), ProjectHelper.Convert((CompType)comp)));
    }

    static int ShouldContinue(CPrjCallBack* nativeCallBack)
    {
        return CallBack(nativeCallBack).ShouldContinue() ? 1 : 0;
    }

    static void CreatingFile(CPrjCallBack* nativeCallBack, sbyte* file)
    {
        // The native file path is copied into a managed string before the callback sees it.
        CallBack(nativeCallBack).CreatingFile(new string(file));
    }

    static void OpeningFile(CPrjCallBack* nativeCallBack, sbyte* file)
    {
        CallBack(nativeCallBack).OpeningFile(new string(file));
    }

    static void FileNotFound(CPrjCallBack* nativeCallBack, sbyte* file)
    {
        CallBack(nativeCallBack).FileNotFound(new string(file));
    }
}
