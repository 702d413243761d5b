using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using ICSharpCode.SharpDevelop.Gui;
using Clarion.ASL;
using c;
using __Clarion;
namespace c
{
	internal partial class Module1
	{
		/// <summary>
		/// Each field marked FixedAddressValueType keeps one fixed address for the life of the app
		/// domain. This one is set to 1 by the first DomainUnload call through
		/// Interlocked.Exchange, so DomainUnload's work runs at most once even though that handler
		/// is registered for two events.
		/// </summary>
		[FixedAddressValueType]
		internal static int exitCallbackDone;
		[FixedAddressValueType]
		internal static c.Progress.State firstProgressState;
		/// <summary>
		/// Only ResetStartupFlag writes this flag, clearing it to false.
		/// </summary>
		[FixedAddressValueType]
		internal static bool startupFlag;
		[FixedAddressValueType]
		internal static c.Progress.State secondProgressState;
		/// <summary>
		/// Set to 1 at the end of InitializeModule and cleared by ResetModuleInitialized;
		/// DomainUnload does nothing while it is 0.
		/// </summary>
		[FixedAddressValueType]
		internal static int moduleInitialized;
		[FixedAddressValueType]
		internal static c.Progress.State thirdProgressState;
		[FixedAddressValueType]
		internal static c.Progress.State fourthProgressState;
		/// <summary>
		/// Capacity of the app-domain at-exit list in slots: _initatexit_app_domain sets it to 32
		/// and RunExitList sets it back to 0 when the list is freed.
		/// </summary>
		[FixedAddressValueType]
		internal static uint __exit_list_size_app_domain;
		/// <summary>
		/// Begin and end of the app-domain at-exit list, stored in encoded form. A null begin means
		/// no list exists, so RunExitList returns without doing anything.
		/// </summary>
		[FixedAddressValueType]
		internal static unsafe delegate*<void>* __onexitbegin_app_domain;
		[FixedAddressValueType]
		internal static unsafe delegate*<void>* __onexitend_app_domain;
		/// <summary>
		/// GCHandle of the lock object, kept as a raw pointer; null means there is no lock object,
		/// and GetLockObject then returns null.
		/// </summary>
		[FixedAddressValueType]
		internal static unsafe void* lockObjectHandle;
		/// <summary>
		/// Number of holders of the lock object. AddLockReference sets it to 0 when it makes a new
		/// object, and reaching 0 on release frees the handle.
		/// </summary>
		[FixedAddressValueType]
		internal static int lockReferenceCount;
		// DllMain and vcclrit reasons; UInt32.MaxValue means none is recorded.
		internal static uint __native_dllmain_reason = UInt32.MaxValue;
		internal static uint __native_vcclrit_reason = UInt32.MaxValue;
		/// <summary>
		/// The default value means native startup has not begun. NeedsInitialization tests for that
		/// value, and NativeExitCallback puts it back after _cexit.
		/// </summary>
		internal static __enative_startup_state __native_startup_state;
		// Initialized: the per-process part, the native part, the module; nativeStartedHere: the
		// native part was started here, so _cexit must run at exit.
		internal static bool perProcessInitialized;
		internal static bool nativeInitialized;
		internal static bool initialized;
		internal static bool nativeStartedHere;
		// The number of app domains that use the module.
		internal static int appDomainCount;
		// The process at-exit list: encoded begin and end, and its capacity.
		internal static unsafe delegate*<void>* __onexitbegin_m;
		internal static unsafe delegate*<void>* __onexitend_m;
		internal static uint __exit_list_size;

		/// <summary>
		/// RunExitList reads the at-exit list's begin and end back only through _decode_pointer, so
		/// those fields must only ever hold values produced by _encode_pointer.
		/// </summary>
		[DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_encode_pointer")]
		[SuppressUnmanagedCodeSecurity]
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
		public static extern unsafe void* _encode_pointer(void* p0);

		[DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_decode_pointer")]
		[SuppressUnmanagedCodeSecurity]
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
		public static extern unsafe void* _decode_pointer(void* p0);

		[DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_encoded_null")]
		[SuppressUnmanagedCodeSecurity]
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
		public static extern unsafe void* _encoded_null();

		[DllImport("MSVCR80.dll", EntryPoint = "??2@YAPAXI@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe void* @new(uint p0);

		[DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe void* LocalFree(void* p0);

		[DllImport("kernel32.dll", EntryPoint = "DeleteCriticalSection", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);

		[DllImport("kernel32.dll", EntryPoint = "LoadLibraryA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe HINSTANCE__* LoadLibraryA(sbyte* p0);

		[DllImport("kernel32.dll", EntryPoint = "EnterCriticalSection", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe void EnterCriticalSection(_RTL_CRITICAL_SECTION* p0);

		[DllImport("kernel32.dll", EntryPoint = "LocalLock", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe void* LocalLock(void* p0);

		[DllImport("MSVCR80.dll", EntryPoint = "??3@YAXPAX@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe void delete(void* p0);

		[DllImport("kernel32.dll", EntryPoint = "GetLastError", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern uint GetLastError();

		[DllImport("kernel32.dll", EntryPoint = "LeaveCriticalSection", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe void LeaveCriticalSection(_RTL_CRITICAL_SECTION* p0);

		[DllImport("MSVCR80.dll", EntryPoint = "_wassert", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe void _wassert(char* p0, char* p1, uint p2);

		[DllImport("kernel32.dll", EntryPoint = "InitializeCriticalSection", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe void InitializeCriticalSection(_RTL_CRITICAL_SECTION* p0);

		[DllImport("kernel32.dll", EntryPoint = "FormatMessageA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe uint FormatMessageA(uint p0, void* p1, uint p2, uint p3, sbyte* p4, uint p5, sbyte** p6);

		[DllImport("kernel32.dll", EntryPoint = "InterlockedDecrement", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe int InterlockedDecrement(int* p0);

		[DllImport("kernel32.dll", EntryPoint = "InterlockedIncrement", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe int InterlockedIncrement(int* p0);

		[DllImport("kernel32.dll", EntryPoint = "FreeLibrary", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe int FreeLibrary(HINSTANCE__* p0);

		[DllImport("kernel32.dll", EntryPoint = "SetErrorMode", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern uint SetErrorMode(uint p0);

		[DllImport("kernel32.dll", EntryPoint = "LocalUnlock", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe int LocalUnlock(void* p0);

		[DllImport("MSVCR80.dll", EntryPoint = "__CxxQueryExceptionSize", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern int __CxxQueryExceptionSize();

		[DllImport("MSVCR80.dll", EntryPoint = "__CxxDetectRethrow", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe int __CxxDetectRethrow(void* p0);

		[DllImport("MSVCR80.dll", EntryPoint = "__CxxUnregisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

		[DllImport("MSVCR80.dll", EntryPoint = "__CxxExceptionFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

		[DllImport("MSVCR80.dll", EntryPoint = "__CxxRegisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

		[DllImport("MSVCR80.dll", EntryPoint = "calloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe void* calloc(uint p0, uint p1);

		[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe void* _getFiberPtrId();

		[DllImport("MSVCR80.dll", EntryPoint = "_amsg_exit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern void _amsg_exit(int p0);

		[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
		[SuppressUnmanagedCodeSecurity]
		public static extern void __security_init_cookie();

		[DllImport("kernel32.dll", EntryPoint = "Sleep", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern void Sleep(uint p0);

		/// <summary>
		/// Each overload throws FileLoadException and never returns. InitializeLanguageSupport uses
		/// the two-argument overload so that the failing stage's message and the original exception
		/// travel together.
		/// </summary>
		public static void ThrowModuleLoadException(string message, Exception innerException)
		{
			throw new System.IO.FileLoadException(message, innerException);
		}

		public static void ThrowModuleLoadException(string message)
		{
			throw new System.IO.FileLoadException(message);
		}

		public static void ThrowModuleLoadException()
		{
			throw new System.IO.FileLoadException("The C++ module failed to load.\n");
		}

		/// <summary>
		/// Throws one AggregateException holding both exceptions, so that a failure during cleanup
		/// does not hide the failure that caused the cleanup.
		/// </summary>
		public static void ThrowAggregateException(Exception first, Exception second)
		{
			throw new AggregateException(first, second);
		}

		/// <summary>
		/// Subscribes the same handler to DomainUnload and to ProcessExit, so it can be called
		/// twice; DomainUnload guards against this with exitCallbackDone.
		/// </summary>
		public static void RegisterUnloadHandler(EventHandler handler)
		{
			AppDomain.CurrentDomain.DomainUnload += handler;
			AppDomain.CurrentDomain.ProcessExit += handler;
		}

		[DllImport("MSVCR80.dll", EntryPoint = "_cexit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern void _cexit();

		[DllImport("MSVCR80.dll", EntryPoint = "__FrameUnwindFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

		[DllImport("MSVCR80.dll", EntryPoint = "?terminate@@YAXXZ", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		public static extern void terminate();

		/// <summary>
		/// Passes every argument straight to FormatMessageA and returns its result unchanged.
		/// </summary>
		internal static unsafe uint FormatMessage(uint dwFlags, void* lpSource, uint dwMessageId, uint dwLanguageId, sbyte* lpBuffer, uint nSize, sbyte** Arguments)
		{
			return FormatMessageA(dwFlags, lpSource, dwMessageId, dwLanguageId, lpBuffer, nSize, Arguments);
		}

		/// <summary>
		/// The CriticalSection memory is passed to the Win32 critical-section calls as their
		/// structure, so it must be at least that large. Init returns its argument so a create call
		/// can be chained into other calls.
		/// </summary>
		internal static unsafe CriticalSection* CriticalSectionInit(CriticalSection* b)
		{
			InitializeCriticalSection((_RTL_CRITICAL_SECTION*)b);
			return b;
		}
		internal static unsafe void CriticalSectionDelete(CriticalSection* b)
		{
			DeleteCriticalSection((_RTL_CRITICAL_SECTION*)b);
		}
		internal static unsafe void CriticalSectionEnter(CriticalSection* b)
		{
			EnterCriticalSection((_RTL_CRITICAL_SECTION*)b);
		}
		internal static unsafe void CriticalSectionLeave(CriticalSection* b)
		{
			LeaveCriticalSection((_RTL_CRITICAL_SECTION*)b);
		}
		/// <summary>
		/// Ignores its argument and returns without doing anything.
		/// </summary>
		internal static unsafe void ThreadedInterfaceNoOp(__Clarion.ThreadedCInterface* b)
		{
		}

		/// <summary>
		/// The count at +60 is the plain number of references, which OptionsOpenSection starts at
		/// 1. This differs from the threaded interfaces, which store references minus one. AddRef
		/// increments the count atomically and returns the new value.
		/// </summary>
		internal static unsafe uint OptionsSectionAddRef(COptionsSection* b)
		{
			return (uint)Interlocked.Increment(ref *(int*)((byte*)b + 60));
		}
		/// <summary>
		/// Reads the count without interlocking, so under concurrent AddRef or Release the value
		/// may already be out of date when returned.
		/// </summary>
		internal static unsafe uint OptionsSectionRefCount(COptionsSection* b)
		{
			return (uint)(*(int*)((byte*)b + 60));
		}
		/// <summary>
		/// Returns 1 only when the entry exists and holds a string; a missing entry and an entry of
		/// another type both give 0.
		/// </summary>
		internal static unsafe int OptionsSectionIsString(COptionsSection* b, sbyte* entry)
		{
			IReadOnlyEntries entries;
			string text = new string(entry);
			// The handle at +52 is the section used for reads. OptionsOpenSection points it at the
			// same section as the other section handles.
			GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)b + 52));
			entries = ((IWinOptionSection)gCHandle.Target).Entries;
			int result;
			if (entries.ContainsEntry(text) && entries[text].IsString)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return result;
		}
		/// <summary>
		/// A missing entry reads as 0, so a stored 0 and an absent entry look the same;
		/// OptionsSectionContainsEntry tells them apart.
		/// </summary>
		internal static unsafe int OptionsSectionGetLong(COptionsSection* b, sbyte* entry)
		{
			IReadOnlyEntries entries;
			string text = new string(entry);
			GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)b + 52));
			entries = ((IWinOptionSection)gCHandle.Target).Entries;
			int result;
			if (entries.ContainsEntry(text))
			{
				result = entries[text].ValueL;
			}
			else
			{
				result = 0;
			}
			return result;
		}
		/// <summary>
		/// Same as OptionsSectionGetLong, but reads the unsigned value and returns 0u for a missing
		/// entry.
		/// </summary>
		internal static unsafe uint OptionsSectionGetULong(COptionsSection* b, sbyte* entry)
		{
			IReadOnlyEntries entries;
			string text = new string(entry);
			GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)b + 52));
			entries = ((IWinOptionSection)gCHandle.Target).Entries;
			uint result;
			if (entries.ContainsEntry(text))
			{
				result = entries[text].ValueUL;
			}
			else
			{
				result = 0u;
			}
			return result;
		}

		/// <summary>
		/// Takes the start of the object and uses the section handle at +56. A missing key is
		/// created rather than reported, so every setter that calls this creates the entry it
		/// names.
		/// </summary>
		internal static unsafe IWinOptionEntry OptionsSectionGetEntry(COptionsSection* b, sbyte* entry)
		{
			string key = new string(entry);
			IReadOnlyEntries entries;
			GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)b + 56));
			entries = ((IWinOptionSection)gCHandle.Target).Entries;
			IWinOptionEntry result;
			if (!entries.ContainsEntry(key))
			{
				result = ((IWinOptionSection)gCHandle.Target).CreateEntry(key);
			}
			else
			{
				result = entries[key];
			}
			return result;
		}
		/// <summary>
		/// This is reached through the writer vtable stored at +8, so b points 8 bytes into the
		/// object. Stepping back 8 bytes gives the start that GetEntry's +56 offset is measured
		/// from. Example: an object at 1000 is called with b = 1008, and the handle is then read at
		/// 1056.
		/// </summary>
		internal static unsafe void OptionsSectionSetString(COptionsSection* b, sbyte* entry, sbyte* value, int encrypt)
		{
			IWinOptionEntry optionEntry = Module1.OptionsSectionGetEntry((COptionsSection*)((byte*)b - 8), entry);
			byte encrypted;
			// Any nonzero encrypt value counts as true; for example, both 1 and 0x100 store the
			// value encrypted.
			if (encrypt == 0)
			{
				encrypted = 0;
			}
			else
			{
				encrypted = 1;
			}
			optionEntry.Store(new string(value), encrypted != 0);
		}
		/// <summary>
		/// Copies len bytes from value into a new managed array and replaces the entry's Data with
		/// it. The caller's buffer is not kept after the call.
		/// </summary>
		internal static unsafe void OptionsSectionSetData(COptionsSection* b, sbyte* entry, uint len, void* value)
		{
			IWinOptionEntry optionEntry = Module1.OptionsSectionGetEntry((COptionsSection*)((byte*)b - 8), entry);
			byte[] array = new byte[(int)len];
			uint offset = 0u;
			// When len is 0 the copy is skipped and the entry's Data becomes an empty array.
			if (offset < len)
			{
				do
				{
					array[(int)offset] = *(offset + (byte*)value);
					offset += 1u;
				}
				while (offset < len);
			}
			optionEntry.Data = array;
		}
		internal static unsafe void OptionsSectionSetLong(COptionsSection* b, sbyte* entry, int value)
		{
			Module1.OptionsSectionGetEntry((COptionsSection*)((byte*)b - 8), entry).ValueL = value;
		}
		internal static unsafe void OptionsSectionSetULong(COptionsSection* b, sbyte* entry, uint value)
		{
			Module1.OptionsSectionGetEntry((COptionsSection*)((byte*)b - 8), entry).ValueUL = value;
		}
		/// <summary>
		/// Starts a walk over entry names: it takes the enumerator of the Entries of the section at
		/// +44, stores it in the object handle at +48, resets it, and records at +65 whether a
		/// first name exists.
		/// </summary>
		internal static unsafe void OptionsSectionFirstEntry(COptionsSection* b)
		{
			IEnumerator<string> enumerator;
			GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)b + 44));
			enumerator = ((IWinOptionSection)gCHandle.Target).Entries.GetEnumerator();
			// Entry walks and section walks share the enumerator handle at +48. Starting one walk
			// ends any walk of the other kind already in progress, and a Next call then steps
			// whichever walk was started last.
			GCHandle enumeratorHandle = (GCHandle)new IntPtr(*(int*)((byte*)b + 48));
			enumeratorHandle.Target = enumerator;
			((IEnumerator)enumeratorHandle.Target).Reset();
			enumerator = (IEnumerator<string>)enumeratorHandle.Target;
			*(bool*)((byte*)b + 65) = enumerator.MoveNext();
		}
		/// <summary>
		/// Does nothing once the flag at +65 is 0, so stepping past the end is harmless and the
		/// flag stays 0.
		/// </summary>
		internal static unsafe void OptionsSectionNextEntry(COptionsSection* b)
		{
			if (*((byte*)b + 65) != 0)
			{
				IEnumerator<string> enumerator;
				GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)b + 48));
				enumerator = (IEnumerator<string>)gCHandle.Target;
				*(bool*)((byte*)b + 65) = enumerator.MoveNext();
			}
		}
		/// <summary>
		/// Returns the flag byte at +65: 1 while the current position holds an entry name, 0 after
		/// the end or before FirstEntry has run.
		/// </summary>
		internal static unsafe int OptionsSectionEntryValid(COptionsSection* b)
		{
			return *((byte*)b + 65);
		}

		/// <summary>
		/// Works like OptionsSectionFirstEntry, but enumerates the Sections of the section at +40
		/// and records the result at +64.
		/// </summary>
		internal static unsafe void OptionsSectionFirstSection(COptionsSection* b)
		{
			IEnumerator<string> enumerator;
			GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)b + 40));
			enumerator = ((IWinOptionSection)gCHandle.Target).Sections.GetEnumerator();
			GCHandle enumeratorHandle = (GCHandle)new IntPtr(*(int*)((byte*)b + 48));
			enumeratorHandle.Target = enumerator;
			((IEnumerator)enumeratorHandle.Target).Reset();
			enumerator = (IEnumerator<string>)enumeratorHandle.Target;
			// The section-valid flag sits at +64, beside the entry-valid one at +65; the int at +60
			// is the count.
			*(bool*)((byte*)b + 64) = enumerator.MoveNext();
		}
		internal static unsafe void OptionsSectionNextSection(COptionsSection* b)
		{
			if (*((byte*)b + 64) != 0)
			{
				IEnumerator<string> enumerator;
				GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)b + 48));
				enumerator = (IEnumerator<string>)gCHandle.Target;
				*(bool*)((byte*)b + 64) = enumerator.MoveNext();
			}
		}
		internal static unsafe int OptionsSectionSectionValid(COptionsSection* b)
		{
			return *((byte*)b + 64);
		}

		/// <summary>
		/// Looks only in the section held at +56 and returns 1 or 0.
		/// </summary>
		internal static unsafe int OptionsSectionContainsEntry(COptionsSection* b, sbyte* entry)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)((byte*)b + 56));
			return ((Clarion.ASL.IWinOptionSection)handle.Target).Entries.ContainsEntry(new string(entry)) ? 1 : 0;
		}
		/// <summary>
		/// Removes the named entry from the section at +56; an entry walk in progress keeps its
		/// enumerator.
		/// </summary>
		internal static unsafe void OptionsSectionRemoveEntry(COptionsSection* b, sbyte* entry)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)((byte*)b + 56));
			((Clarion.ASL.IWinOptionSection)handle.Target).RemoveEntry(new string(entry));
		}
		internal static unsafe void OptionsSectionRemoveEntries(COptionsSection* b)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)((byte*)b + 56));
			((Clarion.ASL.IWinOptionSection)handle.Target).RemoveEntries();
		}
		/// <summary>
		/// Looks for a subsection of the section at +56, not for a section of the options as a
		/// whole.
		/// </summary>
		internal static unsafe int OptionsSectionContainsSection(COptionsSection* b, sbyte* section)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)((byte*)b + 56));
			return ((Clarion.ASL.IWinOptionSection)handle.Target).Sections.ContainsSection(new string(section)) ? 1 : 0;
		}
		internal static unsafe void OptionsSectionRemoveSection(COptionsSection* b, sbyte* section)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)((byte*)b + 56));
			((Clarion.ASL.IWinOptionSection)handle.Target).RemoveSection(new string(section));
		}
		internal static unsafe void OptionsSectionRemoveSections(COptionsSection* b)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)((byte*)b + 56));
			((Clarion.ASL.IWinOptionSection)handle.Target).RemoveSections();
		}

		/// <summary>
		/// The CDotNet pointer is not used; the work is done by ShowFileDialog.
		/// </summary>
		internal static unsafe int DotNetSelectFile(CDotNet* b, sbyte* title, __Clarion.IStringVal* name, sbyte* filter, uint flags, int* index)
		{
			return ShowFileDialog(title, name, filter, flags, index);
		}
		/// <summary>
		/// Fills a ThreadSafeMessageBox from the C strings and returns its ShowDialog result as
		/// uint.
		/// </summary>
		internal static unsafe uint DotNetMessage(CDotNet* b, sbyte* message, sbyte* title, sbyte* icon, short buttons, uint defButton, uint mode)
		{
			Clarion.ASL.ThreadSafeMessageBox box = new Clarion.ASL.ThreadSafeMessageBox();
			string iconName;
			string titleText;
			// A null title pointer gives a null title, which is different from an empty string.
			if (title == null)
			{
				titleText = null;
			}
			else
			{
				titleText = new string(title);
			}
			box.title = titleText;
			box.message = new string(message);
			iconName = DotNetIconName(b, icon);
			box.icon = iconName;
			box.buttons = buttons;
			// A default button of 0 is turned into 1, so the first button is the default when none
			// is given.
			if (defButton == 0u)
			{
				defButton = 1u;
			}
			box.defaultButton = defButton;
			box.mode = mode;
			// The mode's icon is used only when no icon pointer was given. An empty icon string is
			// not null, so it does not fall back.
			if (iconName == null)
			{
				box.icon = DotNetModeIconName(b, mode);
			}
			return (uint)box.ShowDialog();
		}
		/// <summary>
		/// Same as DotNetMessage, but the buttons arrive as one string and the fallback test looks
		/// at box.icon, which DotNetIconName sets to null only for a null pointer.
		/// </summary>
		internal static unsafe uint DotNetMessageWithButtons(CDotNet* b, sbyte* message, sbyte* title, sbyte* icon, sbyte* buttons, uint defButton, uint mode)
		{
			Clarion.ASL.ThreadSafeMessageWithStringButton box = new Clarion.ASL.ThreadSafeMessageWithStringButton();
			string titleText;
			if (title == null)
			{
				titleText = null;
			}
			else
			{
				titleText = new string(title);
			}
			box.title = titleText;
			box.message = new string(message);
			box.icon = DotNetIconName(b, icon);
			box.buttonString = new string(buttons);
			if (defButton == 0u)
			{
				defButton = 1u;
			}
			box.defaultButton = defButton;
			box.mode = mode;
			if (box.icon == null)
			{
				box.icon = DotNetModeIconName(b, mode);
			}
			return (uint)box.ShowDialog();
		}
		/// <summary>
		/// Reads a 32-bit MSG: hwnd at +0, message at +4, wParam at +8 and lParam at +12. Returns 1
		/// when WorkbenchSingleton.DoWin32Event reports the message as handled.
		/// </summary>
		internal static unsafe int DotNetProcessMessage(CDotNet* b, tagMSG* message)
		{
			IntPtr lParam = new IntPtr(*(int*)((byte*)message + 12));
			IntPtr wParam = new IntPtr(*(int*)((byte*)message + 8));
			IntPtr hWnd = new IntPtr(*(int*)message);
			System.Windows.Forms.Message windowMessage = System.Windows.Forms.Message.Create(hWnd, *(int*)((byte*)message + 4), wParam, lParam);
			return WorkbenchSingleton.DoWin32Event(ref windowMessage) ? 1 : 0;
		}
		/// <summary>
		/// Returns null for a null pointer. Otherwise it returns either a plain C string or a
		/// four-character icon code.
		/// </summary>
		internal static unsafe string DotNetIconName(CDotNet* b, sbyte* icon)
		{
			if (icon == null)
			{
				return null;
			}
			char[] chars;
			string result;
			// A code-form icon starts with the bytes -1 and 1 and is read as exactly four bytes
			// instead of up to a terminating zero.
			if (*icon == -1 && *(icon + 1) == 1)
			{
				chars = new char[4];
				chars[0] = '\u00FF';
				chars[1] = (char)(*(icon + 1));
				sbyte third = *(icon + 2);
				// A zero third byte ends the code early, so positions 2 and 3 become '\0' and the
				// fourth byte is not read.
				if (third == 0)
				{
					chars[2] = '\0';
					chars[3] = '\0';
				}
				else
				{
					chars[2] = (char)third;
					chars[3] = (char)(*(icon + 3));
				}
				result = new string(chars);
			}
			else
			{
				// Any other icon is read as a C string up to its first zero byte.
				result = new string(icon);
			}
			return result;
		}

		/// <summary>
		/// Forwards the object name and message to the IASLInit held at +36, returning 1 when its
		/// Error method returns true and 0 otherwise.
		/// </summary>
		internal static unsafe int AppErrorReport(Clarion.ASL.CAppError* b, sbyte* obj, sbyte* msg)
		{
			string objectName = new string(obj);
			string text = new string(msg);
			GCHandle handle = (GCHandle)new IntPtr(*(int*)((byte*)b + 36));
			return ((Clarion.ASL.IASLInit)handle.Target).Error(objectName, text) ? 1 : 0;
		}
		/// <summary>
		/// Keeps the object name in the string handle at +36 and the message in the one at +40,
		/// replacing whatever was stored before, and always returns 1.
		/// </summary>
		internal static unsafe int TrapErrorStore(TrapError* b, sbyte* obj, sbyte* msg)
		{
			string objectName = new string(obj);
			GCHandle objectHandle = (GCHandle)new IntPtr(*(int*)((byte*)b + 36));
			objectHandle.Target = objectName;
			string text = new string(msg);
			GCHandle messageHandle = (GCHandle)new IntPtr(*(int*)((byte*)b + 40));
			messageHandle.Target = text;
			return 1;
		}

		[DebuggerStepThrough]
		internal static unsafe AslInitHandle* AslInitHandleCreate(AslInitHandle* b)
		{
			// Alloc(null) makes a handle with no target; the matching Assign sets the target
			// later. The handle's value is stored as a 32-bit int in the first four bytes.
			IntPtr handle = (IntPtr)GCHandle.Alloc(null);
			*(int*)b = handle.ToInt32();
			return b;
		}
		/// <summary>
		/// Makes a new handle whose target is t, so b owns a handle of its own.
		/// </summary>
		internal static unsafe AslInitHandle* AslInitHandleCreate(AslInitHandle* b, Clarion.ASL.IASLInit t)
		{
			IntPtr handle = (IntPtr)GCHandle.Alloc(t);
			*(int*)b = handle.ToInt32();
			return b;
		}
		/// <summary>
		/// Copies by target: b gets a new handle to the same IASLInit as r. Each of the two handles
		/// must then be freed separately.
		/// </summary>
		internal static unsafe AslInitHandle* AslInitHandleCreate(AslInitHandle* b, AslInitHandle* r)
		{
			GCHandle source = (GCHandle)new IntPtr(*(int*)r);
			IntPtr handle = (IntPtr)GCHandle.Alloc(source.Target);
			*(int*)b = handle.ToInt32();
			return b;
		}
		/// <summary>
		/// Frees the handle and zeroes the slot, so a freed holder reads as 0.
		/// </summary>
		[DebuggerStepThrough]
		internal static unsafe void AslInitHandleFree(AslInitHandle* b)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)b);
			handle.Free();
			*(int*)b = 0;
		}
		/// <summary>
		/// Retargets b's existing handle to r's object instead of making a new one, so b must
		/// already hold a handle.
		/// </summary>
		internal static unsafe AslInitHandle* AslInitHandleAssign(AslInitHandle* b, AslInitHandle* r)
		{
			GCHandle source = (GCHandle)new IntPtr(*(int*)r);
			Clarion.ASL.IASLInit target = (Clarion.ASL.IASLInit)source.Target;
			GCHandle handle = (GCHandle)new IntPtr(*(int*)b);
			handle.Target = target;
			return b;
		}
		/// <summary>
		/// Returns the handle's target cast to IASLInit; a handle with no target gives null.
		/// </summary>
		internal static unsafe Clarion.ASL.IASLInit AslInitHandleGet(AslInitHandle* b)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)b);
			return (Clarion.ASL.IASLInit)handle.Target;
		}

		/// <summary>
		/// The holder is just the interface pointer. This overload stores 0, the other stores the
		/// given pointer.
		/// </summary>
		internal static unsafe __Clarion.StringValPointer* StringValPointerInit(__Clarion.StringValPointer* b)
		{
			*(int*)b = 0;
			return b;
		}
		internal static unsafe __Clarion.StringValPointer* StringValPointerInit(__Clarion.StringValPointer* b, __Clarion.IStringVal* pointer)
		{
			*(__Clarion.IStringVal**)b = pointer;
			return b;
		}
		/// <summary>
		/// StringValPointerGet and StringValPointerValue return the same stored pointer.
		/// </summary>
		internal static unsafe __Clarion.IStringVal* StringValPointerGet(__Clarion.StringValPointer* b)
		{
			return *(__Clarion.IStringVal**)b;
		}
		internal static unsafe __Clarion.IStringVal* StringValPointerValue(__Clarion.StringValPointer* b)
		{
			return *(__Clarion.IStringVal**)b;
		}

		/// <summary>
		/// Same pattern as AslInitHandleCreate, for a handle that will hold an IWinOptionSection.
		/// </summary>
		[DebuggerStepThrough]
		internal static unsafe SectionHandle* SectionHandleCreate(SectionHandle* b)
		{
			IntPtr handle = (IntPtr)GCHandle.Alloc(null);
			*(int*)b = handle.ToInt32();
			return b;
		}
		[DebuggerStepThrough]
		internal static unsafe void SectionHandleFree(SectionHandle* b)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)b);
			handle.Free();
			*(int*)b = 0;
		}
		/// <summary>
		/// Sets the target of b's existing handle, so SectionHandleCreate must have run first.
		/// </summary>
		[DebuggerStepThrough]
		internal static unsafe SectionHandle* SectionHandleAssign(SectionHandle* b, Clarion.ASL.IWinOptionSection t)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)b);
			handle.Target = t;
			return b;
		}
		internal static unsafe Clarion.ASL.IWinOptionSection SectionHandleGet(SectionHandle* b)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)b);
			return (Clarion.ASL.IWinOptionSection)handle.Target;
		}

		/// <summary>
		/// Makes an untargeted handle; OptionsSectionFirstEntry and OptionsSectionFirstSection
		/// later store an enumerator in it.
		/// </summary>
		[DebuggerStepThrough]
		internal static unsafe ObjectHandle* ObjectHandleCreate(ObjectHandle* b)
		{
			IntPtr handle = (IntPtr)GCHandle.Alloc(null);
			*(int*)b = handle.ToInt32();
			return b;
		}
		[DebuggerStepThrough]
		internal static unsafe void ObjectHandleFree(ObjectHandle* b)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)b);
			handle.Free();
			*(int*)b = 0;
		}
		/// <summary>
		/// Clears the first four bytes of the holder.
		/// </summary>
		internal static unsafe __Clarion.PointerHolder* PointerHolderInit(__Clarion.PointerHolder* b)
		{
			*(int*)b = 0;
			return b;
		}

		/// <summary>
		/// Makes the untargeted handle kept at +8 of the options object; AslHandOver points it at
		/// the IWinOptions.
		/// </summary>
		[DebuggerStepThrough]
		internal static unsafe OptionsHandle* OptionsHandleCreate(OptionsHandle* b)
		{
			IntPtr handle = (IntPtr)GCHandle.Alloc(null);
			*(int*)b = handle.ToInt32();
			return b;
		}
		[DebuggerStepThrough]
		internal static unsafe void OptionsHandleFree(OptionsHandle* b)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)b);
			handle.Free();
			*(int*)b = 0;
		}
		/// <summary>
		/// Retargets the handle; sections opened earlier keep their own section handles and are not
		/// affected.
		/// </summary>
		[DebuggerStepThrough]
		internal static unsafe OptionsHandle* OptionsHandleAssign(OptionsHandle* b, Clarion.ASL.IWinOptions t)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)b);
			handle.Target = t;
			return b;
		}

		/// <summary>
		/// Stores the pointer without taking a reference, so the holder adopts the reference the
		/// caller had. AslHandOver relies on this when it sets the error object's count to one
		/// reference.
		/// </summary>
		internal static unsafe __Clarion.AppErrorPointer* AppErrorPointerInit(__Clarion.AppErrorPointer* b, Clarion.ASL.CAppError* pointer)
		{
			*(Clarion.ASL.CAppError**)b = pointer;
			return b;
		}
		internal static unsafe void AppErrorPointerRelease(__Clarion.AppErrorPointer* b)
		{
			// Null means nothing is held. After release the slot is cleared, so a second call does
			// nothing.
			Clarion.ASL.CAppError* pointer = *(Clarion.ASL.CAppError**)b;
			if (pointer != null)
			{
				// The interface part is 4 bytes into the object, and that address is what gets
				// released; the last reference frees the object.
				if (ThreadedInterfaceRelease((__Clarion.ThreadedCInterface*)((byte*)pointer + 4)) == 0u)
				{
					// The IASLInit handle at +36 lies inside the object, so it must be freed
					// before delete releases the memory.
					AslInitHandleFree((AslInitHandle*)((byte*)pointer + 36));
					delete(pointer);
				}
				*(Clarion.ASL.CAppError**)b = null;
			}
		}
		internal static unsafe Clarion.ASL.CAppError* AppErrorPointerGet(__Clarion.AppErrorPointer* b)
		{
			return *(Clarion.ASL.CAppError**)b;
		}

		/// <summary>
		/// Same pattern as the other handle creators, for a handle that will hold a string.
		/// </summary>
		[DebuggerStepThrough]
		internal static unsafe StringHandle* StringHandleCreate(StringHandle* b)
		{
			IntPtr handle = (IntPtr)GCHandle.Alloc(null);
			*(int*)b = handle.ToInt32();
			return b;
		}
		[DebuggerStepThrough]
		internal static unsafe void StringHandleFree(StringHandle* b)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)b);
			handle.Free();
			*(int*)b = 0;
		}
		/// <summary>
		/// Returns the target cast to string; a handle with no target gives null.
		/// </summary>
		internal static unsafe string StringHandleGet(StringHandle* b)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)b);
			return (string)handle.Target;
		}

		internal static unsafe __Clarion.TrapErrorPointer* TrapErrorPointerInit(__Clarion.TrapErrorPointer* b, TrapError* pointer)
		{
			*(TrapError**)b = pointer;
			return b;
		}
		/// <summary>
		/// Same as AppErrorPointerRelease, but the object is a TrapError and it owns two string
		/// handles.
		/// </summary>
		internal static unsafe void TrapErrorPointerRelease(__Clarion.TrapErrorPointer* b)
		{
			TrapError* pointer = *(TrapError**)b;
			if (pointer != null)
			{
				if (ThreadedInterfaceRelease((__Clarion.ThreadedCInterface*)((byte*)pointer + 4)) == 0u)
				{
					// Both string handles, at +36 and +40, are freed before the memory that
					// contains them.
					StringHandleFree((StringHandle*)((byte*)pointer + 36));
					StringHandleFree((StringHandle*)((byte*)pointer + 40));
					delete(pointer);
				}
				*(TrapError**)b = null;
			}
		}
		internal static unsafe TrapError* TrapErrorPointerGet(__Clarion.TrapErrorPointer* b)
		{
			return *(TrapError**)b;
		}
		internal static unsafe TrapError* TrapErrorPointerValue(__Clarion.TrapErrorPointer* b)
		{
			return *(TrapError**)b;
		}

		/// <summary>
		/// The holder is only the iterator pointer; Init stores it, and Get and Value return it
		/// without any reference counting.
		/// </summary>
		internal static unsafe __Clarion.SectionIteratorPointer* SectionIteratorPointerInit(__Clarion.SectionIteratorPointer* b, __Clarion.IASLOptionSectionIterator* pointer)
		{
			*(__Clarion.IASLOptionSectionIterator**)b = pointer;
			return b;
		}
		internal static unsafe __Clarion.IASLOptionSectionIterator* SectionIteratorPointerGet(__Clarion.SectionIteratorPointer* b)
		{
			return *(__Clarion.IASLOptionSectionIterator**)b;
		}
		internal static unsafe __Clarion.IASLOptionSectionIterator* SectionIteratorPointerValue(__Clarion.SectionIteratorPointer* b)
		{
			return *(__Clarion.IASLOptionSectionIterator**)b;
		}

		/// <summary>
		/// Same result as AslInitHandleGet.
		/// </summary>
		internal static unsafe Clarion.ASL.IASLInit AslInitHandleValue(AslInitHandle* b)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)b);
			return (Clarion.ASL.IASLInit)handle.Target;
		}

		/// <summary>
		/// Stores the section at +0, clears the byte at +8 and enters the section before returning,
		/// so the calling thread holds it until something leaves it.
		/// </summary>
		internal static unsafe CriticalProcedure* CriticalProcedureInit(CriticalProcedure* b, CriticalSection* ccs)
		{
			*((byte*)b + 8) = 0;
			*(CriticalSection**)b = ccs;
			EnterCriticalSection((_RTL_CRITICAL_SECTION*)ccs);
			return b;
		}

		/// <summary>
		/// The threaded interface part starts 4 bytes into the callback object, so its count is at
		/// +8 of the object.
		/// </summary>
		internal static unsafe uint DatabaseEngineCallBackAddRef(Clarion.ASL.CDatabaseEngineListCallBack* b)
		{
			return ThreadedInterfaceAddRef((__Clarion.ThreadedCInterface*)((byte*)b + 4));
		}
		internal static unsafe uint DatabaseEngineCallBackRelease(Clarion.ASL.CDatabaseEngineListCallBack* b)
		{
			return ThreadedInterfaceRelease((__Clarion.ThreadedCInterface*)((byte*)b + 4));
		}
		/// <summary>
		/// Reads the stored count, which is references minus one, and adds 1. Example: a stored 0
		/// means one reference and returns 1.
		/// </summary>
		internal static unsafe uint DatabaseEngineCallBackRefCount(Clarion.ASL.CDatabaseEngineListCallBack* b)
		{
			return (uint)(*(int*)((byte*)b + 8) + 1);
		}
		/// <summary>
		/// Passes the dictionary pointer to the IDatabaseEngineListCB held at +36.
		/// </summary>
		internal static unsafe void DatabaseEngineCallBackAdded(Clarion.ASL.CDatabaseEngineListCallBack* b, __Clarion.IDataDictionary* dd)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)((byte*)b + 36));
			((Clarion.ASL.IDatabaseEngineListCB)handle.Target).DatabaseAdded(dd);
		}
		internal static unsafe void DatabaseEngineCallBackRemoving(Clarion.ASL.CDatabaseEngineListCallBack* b, __Clarion.IDataDictionary* dd)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)((byte*)b + 36));
			((Clarion.ASL.IDatabaseEngineListCB)handle.Target).DatabaseBeingRemoved(dd);
		}

		/// <summary>
		/// Makes the untargeted handle at +36 of a database-engine callback;
		/// DatabaseEngineCallBackCreate then assigns the managed callback to it.
		/// </summary>
		[DebuggerStepThrough]
		internal static unsafe DatabaseListHandle* DatabaseListHandleCreate(DatabaseListHandle* b)
		{
			IntPtr handle = (IntPtr)GCHandle.Alloc(null);
			*(int*)b = handle.ToInt32();
			return b;
		}
		[DebuggerStepThrough]
		internal static unsafe void DatabaseListHandleFree(DatabaseListHandle* b)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)b);
			handle.Free();
			*(int*)b = 0;
		}
		[DebuggerStepThrough]
		internal static unsafe DatabaseListHandle* DatabaseListHandleAssign(DatabaseListHandle* b, Clarion.ASL.IDatabaseEngineListCB t)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)b);
			handle.Target = t;
			return b;
		}

		/// <summary>
		/// Same counting as the database-engine callback: the interface part is at +4 and its count
		/// at +8.
		/// </summary>
		internal static unsafe uint FileDriverCallBackAddRef(Clarion.ASL.CFileDriverListCallBack* b)
		{
			return ThreadedInterfaceAddRef((__Clarion.ThreadedCInterface*)((byte*)b + 4));
		}
		internal static unsafe uint FileDriverCallBackRelease(Clarion.ASL.CFileDriverListCallBack* b)
		{
			return ThreadedInterfaceRelease((__Clarion.ThreadedCInterface*)((byte*)b + 4));
		}
		internal static unsafe uint FileDriverCallBackRefCount(Clarion.ASL.CFileDriverListCallBack* b)
		{
			return (uint)(*(int*)((byte*)b + 8) + 1);
		}
		/// <summary>
		/// Passes the driver pointer to the IFileDriverListCB held at +36.
		/// </summary>
		internal static unsafe void FileDriverCallBackAdded(Clarion.ASL.CFileDriverListCallBack* b, __Clarion.IFileDriver* driver)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)((byte*)b + 36));
			((Clarion.ASL.IFileDriverListCB)handle.Target).DriverAdded(driver);
		}
		internal static unsafe void FileDriverCallBackRemoving(Clarion.ASL.CFileDriverListCallBack* b, __Clarion.IFileDriver* driver)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)((byte*)b + 36));
			((Clarion.ASL.IFileDriverListCB)handle.Target).DriverBeingRemoved(driver);
		}

		/// <summary>
		/// Makes the untargeted handle at +36 of a file-driver callback; FileDriverCallBackCreate
		/// then assigns the managed callback to it.
		/// </summary>
		[DebuggerStepThrough]
		internal static unsafe DriverListHandle* DriverListHandleCreate(DriverListHandle* b)
		{
			IntPtr handle = (IntPtr)GCHandle.Alloc(null);
			*(int*)b = handle.ToInt32();
			return b;
		}
		[DebuggerStepThrough]
		internal static unsafe void DriverListHandleFree(DriverListHandle* b)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)b);
			handle.Free();
			*(int*)b = 0;
		}
		[DebuggerStepThrough]
		internal static unsafe DriverListHandle* DriverListHandleAssign(DriverListHandle* b, Clarion.ASL.IFileDriverListCB t)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)b);
			handle.Target = t;
			return b;
		}

		/// <summary>
		/// The holder is the array pointer alone; Init clears it, and Get and Value return the same
		/// pointer.
		/// </summary>
		internal static unsafe __Clarion.ArrayPointer* ArrayPointerInit(__Clarion.ArrayPointer* b)
		{
			*(int*)b = 0;
			return b;
		}
		internal static unsafe __Clarion.IArray* ArrayPointerGet(__Clarion.ArrayPointer* b)
		{
			return *(__Clarion.IArray**)b;
		}
		internal static unsafe __Clarion.IArray* ArrayPointerValue(__Clarion.ArrayPointer* b)
		{
			return *(__Clarion.IArray**)b;
		}

		/// <summary>
		/// Frees the invoker handle at +4 and zeroes it. If bit 0 of flags is set, the object's
		/// memory is also released with delete; otherwise only the handle goes.
		/// </summary>
		internal static unsafe void* UIEventInvokerDestroy(Clarion.ASL.UIEventInvoker* b, uint flags)
		{
			InvokerHandle* holder = (InvokerHandle*)((byte*)b + 4);
			GCHandle handle = (GCHandle)new IntPtr(*(int*)holder);
			handle.Free();
			*(int*)holder = 0;
			if ((flags & 1u) != 0u)
			{
				delete(b);
			}
			return b;
		}
		/// <summary>
		/// Frees the invoker handle and zeroes it but keeps the memory. Destroy should not then
		/// free the same slot again.
		/// </summary>
		internal static unsafe void UIEventInvokerDispose(Clarion.ASL.UIEventInvoker* b)
		{
			InvokerHandle* holder = (InvokerHandle*)((byte*)b + 4);
			GCHandle handle = (GCHandle)new IntPtr(*(int*)holder);
			handle.Free();
			*(int*)holder = 0;
		}
		/// <summary>
		/// Raised by UIEventInvokerInvoke for a type value it has no case for.
		/// </summary>
		internal static void ThrowUnknownEventCode()
		{
			throw new Exception("Unknown event code");
		}

		/// <summary>
		/// Makes the untargeted handle at +4 of an event invoker; InvokerHandleAssign then sets its
		/// target.
		/// </summary>
		[DebuggerStepThrough]
		internal static unsafe InvokerHandle* InvokerHandleCreate(InvokerHandle* b)
		{
			IntPtr handle = (IntPtr)GCHandle.Alloc(null);
			*(int*)b = handle.ToInt32();
			return b;
		}
		[DebuggerStepThrough]
		internal static unsafe void InvokerHandleFree(InvokerHandle* b)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)b);
			handle.Free();
			*(int*)b = 0;
		}
		[DebuggerStepThrough]
		internal static unsafe InvokerHandle* InvokerHandleAssign(InvokerHandle* b, Clarion.ASL.IUIEventInvoker t)
		{
			GCHandle handle = (GCHandle)new IntPtr(*(int*)b);
			handle.Target = t;
			return b;
		}
		/// <summary>
		/// What the runtime calls to fire event code: the payload's shape (UIEventTypes) picks
		/// the Fire method of the invoker whose GCHandle sits at +4.
		/// </summary>
		internal static unsafe void UIEventInvokerInvoke(Clarion.ASL.UIEventInvoker* b, int code, int type, int v1, int v2, sbyte* s1, sbyte* s2, __Clarion.INetBinding* binding)
		{
			// The invoker handle is at +4 of the object, in front of the vtable pointer at +8.
			Clarion.ASL.IUIEventInvoker t = (Clarion.ASL.IUIEventInvoker)((GCHandle)new IntPtr(*(int*)((byte*)b + 4))).Target;
			// The code is cast to the event enum without any check; only the type value is
			// checked, by the switch.
			Clarion.ASL.UIControlEvents ev = (Clarion.ASL.UIControlEvents)code;
			switch ((Clarion.ASL.UIEventTypes)type)
			{
				case Clarion.ASL.UIEventTypes.EvTypeVoid:
					t.Fire(ev);
					break;
				case Clarion.ASL.UIEventTypes.EvTypeLong:
					t.FireLong(ev, v1);
					break;
				case Clarion.ASL.UIEventTypes.EvTypeLong2:
					t.FireLong2(ev, v1, v2);
					break;
				case Clarion.ASL.UIEventTypes.EvTypeString:
					// s1 and s2 are read as C strings and must be valid for the types that use
					// them.
					t.FireString(ev, new string(s1));
					break;
				case Clarion.ASL.UIEventTypes.EvTypeString2:
					t.FireString2(ev, new string(s1), new string(s2));
					break;
				case Clarion.ASL.UIEventTypes.EvTypeLongString:
					t.FireLongString(ev, v1, new string(s1));
					break;
				case Clarion.ASL.UIEventTypes.EvTypeBinding:
					// The native binding pointer is wrapped by UINetBinding.MakeDialogService
					// before the invoker sees it.
					t.FireBinding(ev, Clarion.ASL.UINetBinding.MakeDialogService(new IntPtr(binding)));
					break;
				// Any other type value throws instead of being ignored.
				default:
					ThrowUnknownEventCode();
					break;
			}
		}
		/// <summary>
		/// Cdecl delegate types that match the invoker's slot signatures; their function pointers
		/// are placed in uiEventInvokerTable.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate void* UIEventInvokerDestroyFn(Clarion.ASL.UIEventInvoker* b, uint flags);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate void UIEventInvokerDisposeFn(Clarion.ASL.UIEventInvoker* b);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate void UIEventInvokerInvokeFn(Clarion.ASL.UIEventInvoker* b, int code, int type, int v1, int v2, sbyte* s1, sbyte* s2, __Clarion.INetBinding* binding);
		// UIEventInvokerTable in stubs/native/clarion.h: Destroy, Dispose, Invoke.
		static readonly unsafe Delegate[] uiEventInvokerSlots = {
			new UIEventInvokerDestroyFn(UIEventInvokerDestroy), new UIEventInvokerDisposeFn(UIEventInvokerDispose),
			new UIEventInvokerInvokeFn(UIEventInvokerInvoke) };
		/// <summary>
		/// Static initializers run in the order they appear in the file, so each table must come
		/// after its slot array; swapping them would pass null to VTable.
		/// </summary>
		static readonly unsafe void** uiEventInvokerTable = VTable(uiEventInvokerSlots);

		/// <summary>
		/// Example: a new object stores 0, meaning one reference; AddRef makes the stored value 1
		/// and returns 2.
		/// </summary>
		internal static unsafe uint ThreadedInterfaceAddRef(__Clarion.ThreadedCInterface* b)
		{
			// The count (references - 1) sits 4 bytes into the interface part, at +8 of the object.
			return (uint)(Interlocked.Increment(ref *(int*)((byte*)b + 4)) + 1);
		}
		/// <summary>
		/// Returns the references left; whoever sees 0 frees the object.
		/// </summary>
		internal static unsafe uint ThreadedInterfaceRelease(__Clarion.ThreadedCInterface* b)
		{
			// Example: with a stored 0, Decrement gives -1 and the call returns 0, which tells the
			// caller to free the object.
			return (uint)(Interlocked.Decrement(ref *(int*)((byte*)b + 4)) + 1);
		}

		// The runtime's entry points (the stand-ins stubs/native/rtl.cpp and asl.cpp), in the
		// libraries that Win32RTL and Win32ASL load.
		[DllImport("ClaRTL90.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern unsafe __Clarion.IStringValEx* MakeStringVal(sbyte* text);
		[DllImport("ClaRTL90.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern void AttachThreadToClarion(int attach);
		[DllImport("ClaASL90.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern unsafe void* GetCWDialogService();
		[DllImport("ClaASL90.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern unsafe __Clarion.IFileDriverList* QueryRegisteredFileDrivers();
		[DllImport("ClaASL90.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern unsafe __Clarion.IDDList* QueryRegisteredDDs();
		[DllImport("ClaASL90.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern unsafe __Clarion.Ufo* LongToUfo(int value);

		/// <summary>
		/// Entry of a native object's vtable; the slot order is the class declaration in
		/// stubs/native/clarion.h.
		/// </summary>
		internal static unsafe void* Slot(void* obj, int index)
		{
			// Reads the vtable pointer at +0 of obj and returns entry index. Example: index 1 of
			// an IStringVal is the SetValue slot used by ShowFileDialog.
			return (*(void***)obj)[index];
		}
		/// <summary>
		/// A vtable for an object this module lays out: native pointers to the delegates, in slot
		/// order. The delegates must stay alive as long as the table is used.
		/// </summary>
		internal static unsafe void** VTable(params Delegate[] slots)
		{
			// Allocates one pointer-sized cell per delegate. The tables built here are kept in
			// static fields and are not released.
			void** table = (void**)Marshal.AllocHGlobal(slots.Length * sizeof(void*)).ToPointer();
			for (int i = 0; i < slots.Length; i++)
				table[i] = Marshal.GetFunctionPointerForDelegate(slots[i]).ToPointer();
			return table;
		}

		/// <summary>
		/// Cdecl signatures for the callback slots: a count-returning form shared by AddRef,
		/// Release and RefCount, and a notification form.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate uint FileDriverCallBackCount(Clarion.ASL.CFileDriverListCallBack* b);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate void FileDriverCallBackNotify(Clarion.ASL.CFileDriverListCallBack* b, __Clarion.IFileDriver* driver);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate uint DatabaseEngineCallBackCount(Clarion.ASL.CDatabaseEngineListCallBack* b);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate void DatabaseEngineCallBackNotify(Clarion.ASL.CDatabaseEngineListCallBack* b, __Clarion.IDataDictionary* dd);

		/// <summary>
		/// Slot order: AddRef, Release, RefCount, Added, Removing. Keeping this array in a static
		/// field keeps the delegates alive while native code calls through the table.
		/// </summary>
		static readonly unsafe Delegate[] fileDriverCallBackSlots = {
			new FileDriverCallBackCount(FileDriverCallBackAddRef), new FileDriverCallBackCount(FileDriverCallBackRelease),
			new FileDriverCallBackCount(FileDriverCallBackRefCount), new FileDriverCallBackNotify(FileDriverCallBackAdded),
			new FileDriverCallBackNotify(FileDriverCallBackRemoving) };
		static readonly unsafe void** fileDriverCallBackTable = VTable(fileDriverCallBackSlots);
		/// <summary>
		/// Same slot order as the file-driver table, for database-engine callbacks.
		/// </summary>
		static readonly unsafe Delegate[] databaseEngineCallBackSlots = {
			new DatabaseEngineCallBackCount(DatabaseEngineCallBackAddRef), new DatabaseEngineCallBackCount(DatabaseEngineCallBackRelease),
			new DatabaseEngineCallBackCount(DatabaseEngineCallBackRefCount), new DatabaseEngineCallBackNotify(DatabaseEngineCallBackAdded),
			new DatabaseEngineCallBackNotify(DatabaseEngineCallBackRemoving) };
		static readonly unsafe void** databaseEngineCallBackTable = VTable(databaseEngineCallBackSlots);

		/// <summary>
		/// Constructs the callback in b with one reference, held by the caller.
		/// </summary>
		internal static unsafe Clarion.ASL.CFileDriverListCallBack* FileDriverCallBackCreate(Clarion.ASL.CFileDriverListCallBack* b, Clarion.ASL.IFileDriverListCB t)
		{
			*(void***)b = fileDriverCallBackTable;
			*(int*)((byte*)b + 8) = 0;
			// The stored count of 0 means one reference, held by the caller. The managed callback
			// is kept through the handle at +36.
			DriverListHandleAssign(DriverListHandleCreate((DriverListHandle*)((byte*)b + 36)), t);
			return b;
		}
		/// <summary>
		/// Drops the caller's reference; the last one frees the handle and the memory.
		/// </summary>
		internal static unsafe void FileDriverCallBackFree(Clarion.ASL.CFileDriverListCallBack* b)
		{
			// Only the call that drops the last reference frees the handle and then the memory;
			// earlier calls just decrement.
			if (FileDriverCallBackRelease(b) == 0u)
			{
				DriverListHandleFree((DriverListHandle*)((byte*)b + 36));
				delete(b);
			}
		}
		/// <summary>
		/// Same construction as FileDriverCallBackCreate, using the database-engine table and
		/// handle type.
		/// </summary>
		internal static unsafe Clarion.ASL.CDatabaseEngineListCallBack* DatabaseEngineCallBackCreate(Clarion.ASL.CDatabaseEngineListCallBack* b, Clarion.ASL.IDatabaseEngineListCB t)
		{
			*(void***)b = databaseEngineCallBackTable;
			*(int*)((byte*)b + 8) = 0;
			DatabaseListHandleAssign(DatabaseListHandleCreate((DatabaseListHandle*)((byte*)b + 36)), t);
			return b;
		}
		/// <summary>
		/// Same release rule as FileDriverCallBackFree.
		/// </summary>
		internal static unsafe void DatabaseEngineCallBackFree(Clarion.ASL.CDatabaseEngineListCallBack* b)
		{
			if (DatabaseEngineCallBackRelease(b) == 0u)
			{
				DatabaseListHandleFree((DatabaseListHandle*)((byte*)b + 36));
				delete(b);
			}
		}
		/// <summary>
		/// Layout: +0 is cleared, +4 holds the invoker handle and +8 holds the vtable pointer, so
		/// the slot methods receive the object's start and read +4.
		/// </summary>
		internal static unsafe Clarion.ASL.UIEventInvoker* UIEventInvokerCreate(Clarion.ASL.UIEventInvoker* b, Clarion.ASL.IUIEventInvoker target)
		{
			*(int*)b = 0;
			InvokerHandleAssign(InvokerHandleCreate((InvokerHandle*)((byte*)b + 4)), target);
			*(void***)((byte*)b + 8) = uiEventInvokerTable;
			return b;
		}
		/// <summary>
		/// Shows the file dialog with the start name held in name; when a name is chosen, writes it
		/// (or "folder|a|b" for several) into name and the filter index into index, and returns 1.
		/// </summary>
		internal static unsafe int ShowFileDialog(sbyte* title, __Clarion.IStringVal* name, sbyte* filter, uint flags, int* index)
		{
			// IStringVal::GetValue and SetValue (stubs/native/clarion.h)
			Clarion.ASL.ThreadSafeFileDialog dialog = new Clarion.ASL.ThreadSafeFileDialog();
			// A null title or filter stays null rather than becoming an empty string.
			dialog.title = title == null ? null : new string(title);
			// Slot 0 returns the current name as a C string. name and index must both be non-null,
			// because both are read without checks.
			dialog.name = new string(((delegate* unmanaged[Cdecl]<__Clarion.IStringVal*, sbyte*>)Slot(name, 0))(name));
			dialog.filter = filter == null ? null : new string(filter);
			dialog.flags = flags;
			dialog.index = *index;
			int result = dialog.ShowDialog();
			if (result != 0)
			{
				// The chosen name is copied to an ANSI buffer that is freed right after SetValue
				// returns, so SetValue must copy the text and not keep the pointer.
				IntPtr chosen = Marshal.StringToHGlobalAnsi(dialog.name);
				((delegate* unmanaged[Cdecl]<__Clarion.IStringVal*, sbyte*, void>)Slot(name, 1))(name, (sbyte*)chosen);
				// index is written only when the dialog returns nonzero; on cancel both name and
				// index are left as they were.
				Marshal.FreeHGlobal(chosen);
				*index = dialog.index;
			}
			return result;
		}
		/// <summary>
		/// The icon of a message whose mode is a Win32 message box type: its icon bits (0x10 hand,
		/// 0x20 question, 0x30 exclamation, 0x40 asterisk) in the code form 255, 1, index, 127;
		/// null for none.
		/// </summary>
		internal static unsafe string DotNetModeIconName(CDotNet* b, uint mode)
		{
			// Index 0 is a placeholder, so a message box type without icon bits maps to no icon.
			char[] icons = { '\0', Clarion.RTLProcs.ICONHANDIDX, Clarion.RTLProcs.ICONQUESTIONIDX, Clarion.RTLProcs.ICONEXCLAMATIONIDX, Clarion.RTLProcs.ICONASTERISKIDX };
			// Example: mode 0x24 gives kind 2, the question icon; mode 0x50 gives kind 5, which is
			// past the array end and returns null.
			uint kind = (mode & 0xF0u) >> 4;
			if (kind == 0u || kind >= icons.Length)
				return null;
			return new string(new char[] { '\u00FF', '\u0001', icons[kind], '\u007F' });
		}

		// The objects through which the runtime reaches the IDE (stubs/native/clarion.h), and the
		// runtime's entries that take them.
		[DllImport("ClaRTL90.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern unsafe void SetDotNet(CDotNet* dotNet);
		[DllImport("ClaASL90.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern unsafe void SetIDE(void* errors, void* options);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate int DotNetSelectFileSlot(CDotNet* b, sbyte* title, __Clarion.IStringVal* name, sbyte* filter, uint flags, int* index);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate uint DotNetMessageSlot(CDotNet* b, sbyte* message, sbyte* title, sbyte* icon, short buttons, uint defButton, uint mode);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate uint DotNetMessageWithButtonsSlot(CDotNet* b, sbyte* message, sbyte* title, sbyte* icon, sbyte* buttons, uint defButton, uint mode);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate int DotNetProcessMessageSlot(CDotNet* b, tagMSG* message);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate COptionsSection* OptionsSectionOpen(void* b, sbyte* name, int create);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate uint OptionsSectionCount(COptionsSection* b);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate int OptionsSectionQuery(COptionsSection* b, sbyte* name);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate uint OptionsSectionQueryULong(COptionsSection* b, sbyte* name);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate void OptionsSectionStep(COptionsSection* b);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate int OptionsSectionFlag(COptionsSection* b);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate void OptionsSectionRemove(COptionsSection* b, sbyte* name);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate void OptionsSectionSetStringSlot(COptionsSection* b, sbyte* entry, sbyte* value, int encrypt);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate void OptionsSectionSetDataSlot(COptionsSection* b, sbyte* entry, uint len, void* value);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate void OptionsSectionSetLongSlot(COptionsSection* b, sbyte* entry, int value);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate void OptionsSectionSetULongSlot(COptionsSection* b, sbyte* entry, uint value);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate int AppErrorReportSlot(Clarion.ASL.CAppError* b, sbyte* obj, sbyte* msg);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal unsafe delegate int TrapErrorStoreSlot(TrapError* b, sbyte* obj, sbyte* msg);

		/// <summary>
		/// Slot order: SelectFile, Message, MessageWithButtons, ProcessMessage. The array keeps the
		/// delegates behind dotNetTable alive.
		/// </summary>
		static readonly unsafe Delegate[] dotNetSlots = {
			new DotNetSelectFileSlot(DotNetSelectFile), new DotNetMessageSlot(DotNetMessage),
			new DotNetMessageWithButtonsSlot(DotNetMessageWithButtons), new DotNetProcessMessageSlot(DotNetProcessMessage) };
		static readonly unsafe void** dotNetTable = VTable(dotNetSlots);
		/// <summary>
		/// The options object has a single slot, OptionsOpenSection.
		/// </summary>
		static readonly unsafe Delegate[] optionsSlots = { new OptionsSectionOpen(OptionsOpenSection) };
		static readonly unsafe void** optionsTable = VTable(optionsSlots);
		/// <summary>
		/// Eighteen slots in declaration order, with Release last; moving an entry changes which
		/// method the runtime reaches through that slot.
		/// </summary>
		static readonly unsafe Delegate[] optionsSectionSlots = {
			new OptionsSectionCount(OptionsSectionAddRef), new OptionsSectionCount(OptionsSectionRefCount),
			new OptionsSectionQuery(OptionsSectionIsString), new OptionsSectionQuery(OptionsSectionGetLong),
			new OptionsSectionQueryULong(OptionsSectionGetULong), new OptionsSectionStep(OptionsSectionFirstEntry),
			new OptionsSectionStep(OptionsSectionNextEntry), new OptionsSectionFlag(OptionsSectionEntryValid),
			new OptionsSectionStep(OptionsSectionFirstSection), new OptionsSectionStep(OptionsSectionNextSection),
			new OptionsSectionFlag(OptionsSectionSectionValid), new OptionsSectionQuery(OptionsSectionContainsEntry),
			new OptionsSectionRemove(OptionsSectionRemoveEntry), new OptionsSectionStep(OptionsSectionRemoveEntries),
			new OptionsSectionQuery(OptionsSectionContainsSection), new OptionsSectionRemove(OptionsSectionRemoveSection),
			new OptionsSectionStep(OptionsSectionRemoveSections), new OptionsSectionCount(OptionsSectionRelease) };
		static readonly unsafe void** optionsSectionTable = VTable(optionsSectionSlots);
		/// <summary>
		/// The writer vtable, placed at +8 of each section, so these four methods receive a pointer
		/// 8 bytes into the object.
		/// </summary>
		static readonly unsafe Delegate[] optionsSectionWriterSlots = {
			new OptionsSectionSetStringSlot(OptionsSectionSetString), new OptionsSectionSetDataSlot(OptionsSectionSetData),
			new OptionsSectionSetLongSlot(OptionsSectionSetLong), new OptionsSectionSetULongSlot(OptionsSectionSetULong) };
		static readonly unsafe void** optionsSectionWriterTable = VTable(optionsSectionWriterSlots);
		/// <summary>
		/// The error objects have one slot each: CAppError reports, TrapError stores.
		/// </summary>
		static readonly unsafe Delegate[] appErrorSlots = { new AppErrorReportSlot(AppErrorReport) };
		static readonly unsafe void** appErrorTable = VTable(appErrorSlots);
		static readonly unsafe Delegate[] trapErrorSlots = { new TrapErrorStoreSlot(TrapErrorStore) };
		static readonly unsafe void** trapErrorTable = VTable(trapErrorSlots);

		/// <summary>
		/// Made once by DotNetHandOver and never freed; only its vtable pointer is written.
		/// </summary>
		static unsafe CDotNet* dotNet;
		// The options object (vtable at +0, GCHandle of the IWinOptions at +8) and the holders of
		// the error object handed to the runtime.
		static unsafe void* options;
		static unsafe __Clarion.AppErrorPointer* appError;
		static unsafe __Clarion.TrapErrorPointer* trapError;

		/// <summary>
		/// Hands the runtime the IDE's dialogs (CDotNet, made once).
		/// </summary>
		internal static unsafe void DotNetHandOver()
		{
			// Later calls reuse the same object and hand it to the runtime again.
			if (dotNet == null)
			{
				// The allocation is sized by CDotNet, but only the vtable pointer at +0 is
				// written.
				dotNet = (CDotNet*)@new((uint)sizeof(CDotNet));
				*(void***)dotNet = dotNetTable;
			}
			SetDotNet(dotNet);
		}
		/// <summary>
		/// Hands the runtime the IDE's options and where applet errors go: a CAppError over the
		/// IDE's IASLInit or, with none, a TrapError that keeps the last error. The error object
		/// handed before is released.
		/// </summary>
		internal static unsafe void AslHandOver(Clarion.ASL.IASLInit init, Clarion.ASL.IWinOptions winOptions)
		{
			// The first call builds the options object and both error holders; later calls reuse
			// them.
			if (options == null)
			{
				// 16 bytes: the vtable pointer at +0 and the IWinOptions handle at +8.
				options = @new(16u);
				*(void***)options = optionsTable;
				OptionsHandleCreate((OptionsHandle*)((byte*)options + 8));
				appError = AppErrorPointerInit((__Clarion.AppErrorPointer*)@new(8u), null);
				trapError = TrapErrorPointerInit((__Clarion.TrapErrorPointer*)@new(8u), null);
			}
			// Retargeting the handle means option sections opened after this call read winOptions.
			OptionsHandleAssign((OptionsHandle*)((byte*)options + 8), winOptions);
			// Both holders are released on every call. At most one of them holds an object, so
			// after these two lines neither does.
			AppErrorPointerRelease(appError);
			TrapErrorPointerRelease(trapError);
			void* errors;
			// With an IASLInit, errors go to it through a CAppError; without one, a TrapError
			// keeps the last object name and message.
			if (init != null)
			{
				errors = @new((uint)sizeof(Clarion.ASL.CAppError));
				*(void***)errors = appErrorTable;
				AslInitHandleCreate((AslInitHandle*)((byte*)errors + 36), init);
				AppErrorPointerInit(appError, (Clarion.ASL.CAppError*)errors);
			}
			else
			{
				errors = @new((uint)sizeof(TrapError));
				*(void***)errors = trapErrorTable;
				StringHandleCreate((StringHandle*)((byte*)errors + 36));
				StringHandleCreate((StringHandle*)((byte*)errors + 40));
				TrapErrorPointerInit(trapError, (TrapError*)errors);
			}
			// One reference, the holder's.
			*(int*)((byte*)errors + 8) = 0;
			// The runtime receives the new error object together with the same options object as
			// before.
			SetIDE(errors, options);
		}
		/// <summary>
		/// The options object's one method: a new COptionsSection (one reference, the caller's)
		/// over the named section; a missing one is made when create is nonzero, else null.
		/// </summary>
		internal static unsafe COptionsSection* OptionsOpenSection(void* b, sbyte* name, int create)
		{
			// Looks the section up by name on the IWinOptions held at +8 of the options object.
			string text = new string(name);
			GCHandle handle = (GCHandle)new IntPtr(*(int*)((byte*)b + 8));
			Clarion.ASL.IWinOptions winOptions = (Clarion.ASL.IWinOptions)handle.Target;
			Clarion.ASL.IWinOptionSection section = winOptions.Section(text);
			// A missing section is created only when create is nonzero; otherwise the call returns
			// null.
			if (section == null && create != 0)
				section = winOptions.CreateSection(text);
			if (section == null)
				return null;
			// Layout: section vtable at +0, writer vtable at +8, handles at +40 to +56, count at
			// +60, and the two walk flags at +64 and +65.
			COptionsSection* result = (COptionsSection*)@new((uint)sizeof(COptionsSection));
			*(void***)result = optionsSectionTable;
			*(void***)((byte*)result + 8) = optionsSectionWriterTable;
			// Iteration sources, the enumerator, the read and the write section.
			SectionHandleAssign(SectionHandleCreate((SectionHandle*)((byte*)result + 40)), section);
			SectionHandleAssign(SectionHandleCreate((SectionHandle*)((byte*)result + 44)), section);
			ObjectHandleCreate((ObjectHandle*)((byte*)result + 48));
			SectionHandleAssign(SectionHandleCreate((SectionHandle*)((byte*)result + 52)), section);
			SectionHandleAssign(SectionHandleCreate((SectionHandle*)((byte*)result + 56)), section);
			*(int*)((byte*)result + 60) = 1;
			*(short*)((byte*)result + 64) = 0;
			return result;
		}
		/// <summary>
		/// Drops a reference; the last one frees the handles and the memory.
		/// </summary>
		internal static unsafe uint OptionsSectionRelease(COptionsSection* b)
		{
			// The count is the plain number of references, so reaching 0 means the last holder is
			// gone. The new count is returned.
			uint count = (uint)Interlocked.Decrement(ref *(int*)((byte*)b + 60));
			if (count == 0u)
			{
				// Frees the five handles at +40, +44, +48, +52 and +56; +48 is the enumerator
				// handle, the others hold sections.
				for (int offset = 40; offset <= 56; offset += 4)
				{
					if (offset == 48)
						ObjectHandleFree((ObjectHandle*)((byte*)b + offset));
					else
						SectionHandleFree((SectionHandle*)((byte*)b + offset));
				}
				delete(b);
			}
			return count;
		}

		// This module has no per-process or native initializers of its own.
		internal static bool HasPerProcess()
		{
			return false;
		}
		internal static bool HasNative()
		{
			return false;
		}
		/// <summary>
		/// Since HasPerProcess and HasNative both return false, neither branch runs and no flag
		/// changes.
		/// </summary>
		internal static void InitializePerProcessAndNative()
		{
			if (HasPerProcess() && !perProcessInitialized)
				perProcessInitialized = true;
			if (HasNative() && !nativeInitialized)
			{
				__native_startup_state = __enative_startup_state.__initialized;
				nativeInitialized = true;
			}
		}
		/// <summary>
		/// InitializeDefaultDomain runs only when NeedsInitialization is true. The flags are set
		/// last, so a failure in an earlier step leaves them unset and DomainUnload then skips its
		/// work.
		/// </summary>
		internal static unsafe void InitializeModule(LanguageSupport* b)
		{
			if (NeedsInitialization())
				InitializeDefaultDomain(b);
			_initatexit_app_domain();
			RegisterUnloadEvents(b);
			moduleInitialized = 1;
			initialized = true;
		}
		/// <summary>
		/// Runs the process at-exit list and resets the native flags through NativeExitCallback.
		/// </summary>
		internal static unsafe void UninitializeDefaultDomain()
		{
			NativeExitCallback(null);
		}
		/// <summary>
		/// Makes a new handle and overwrites lockObjectHandle with it without looking at any
		/// earlier value.
		/// </summary>
		internal static unsafe void AllocLockObjectHandle(object value)
		{
			lockObjectHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
		}
		/// <summary>
		/// Returns null when no handle is recorded; otherwise it returns the handle's target.
		/// </summary>
		internal static unsafe object GetLockObject()
		{
			if (lockObjectHandle == null)
				return null;
			return GCHandle.FromIntPtr(new IntPtr(lockObjectHandle)).Target;
		}
		/// <summary>
		/// Frees the handle and clears the pointer, so a second call does nothing.
		/// </summary>
		internal static unsafe void FreeLockObjectHandle()
		{
			if (lockObjectHandle != null)
			{
				GCHandle.FromIntPtr(new IntPtr(lockObjectHandle)).Free();
				lockObjectHandle = null;
			}
		}
		/// <summary>
		/// Runs an at-exit list from its last entry to its first, then frees it.
		/// </summary>
		static unsafe void RunExitList(ref delegate*<void>* begin, ref delegate*<void>* end, ref uint size)
		{
			// A null begin means the list was never made or has already been run, so calling again
			// is harmless.
			if (begin == null)
				return;
			delegate*<void>* first = (delegate*<void>*)_decode_pointer(begin);
			delegate*<void>* last = (delegate*<void>*)_decode_pointer(end);
			// Entries run from last to first, and null entries are skipped. Example: for a list A,
			// B, C the calls are C, then B, then A.
			while (--last >= first)
				if (*last != null)
					(*last)();
			// The list memory is freed and all three fields are reset, so the list can be made
			// again with _initatexit.
			Marshal.FreeHGlobal(new IntPtr(first));
			begin = end = null;
			size = 0u;
		}
		/// <summary>
		/// Runs the app-domain list; DomainUnload and CleanupAfterFailure both reach it.
		/// </summary>
		internal static unsafe void _app_exit_callback()
		{
			RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain, ref __exit_list_size_app_domain);
		}
		/// <summary>
		/// Runs the process-wide list, reached through NativeExitCallback.
		/// </summary>
		internal static unsafe void _exit_callback()
		{
			RunExitList(ref __onexitbegin_m, ref __onexitend_m, ref __exit_list_size);
		}

		/// <summary>
		/// True while any DllMain reason is recorded.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool IsInDllMain()
		{
			int result;
			if (__native_dllmain_reason == UInt32.MaxValue)
			{
				result = 0;
			}
			else
			{
				result = 1;
			}

			return result != 0;
		}

		/// <summary>
		/// Compares with 1, the DllMain process-attach reason.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool IsDllMainAttach()
		{
			return __native_dllmain_reason == 1u;
		}

		/// <summary>
		/// Compares with 0, the DllMain process-detach reason.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool IsDllMainDetach()
		{
			return __native_dllmain_reason == 0u;
		}

		/// <summary>
		/// True while a vcclrit reason is recorded.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool IsInVcclrit()
		{
			int result;
			if (__native_vcclrit_reason == UInt32.MaxValue)
			{
				result = 0;
			}
			else
			{
				result = 1;
			}

			return result != 0;
		}
		/// <summary>
		/// False only inside DllMain for process attach or detach while no vcclrit reason is
		/// recorded. Example: reason 2 gives true, and reason 1 with no vcclrit reason gives false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool IsManagedCodeSafe()
		{
			int inDllMain;
			if (__native_dllmain_reason == UInt32.MaxValue)
			{
				inDllMain = 0;
			}
			else
			{
				inDllMain = 1;
			}

			return inDllMain == 0 || (__native_vcclrit_reason != UInt32.MaxValue) || (__native_dllmain_reason != 1u && __native_dllmain_reason != 0u);
		}

		/// <summary>
		/// Ignores the cookie and always returns 0.
		/// </summary>
		internal static unsafe int KeepAliveCallback(void* cookie)
		{
			GC.KeepAlive(int.MaxValue);
			return 0;
		}
		/// <summary>
		/// With both Has checks false, this returns false, so InitializeModule skips
		/// InitializeDefaultDomain.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool NeedsInitialization()
		{
			int result;
			if (HasPerProcess() && !perProcessInitialized || HasNative() && !nativeInitialized && __native_startup_state == default(__enative_startup_state))
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return result != 0;
		}
		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool IsInitialized()
		{
			return initialized;
		}
		/// <summary>
		/// The Reset methods each put one field back to 0, false or its default value.
		/// </summary>
		internal static void ResetModuleInitialized()
		{
			moduleInitialized = 0;
		}
		internal static void ResetExitCallbackDone()
		{
			Module1.exitCallbackDone = 0;
		}
		internal static void ResetStartupFlag()
		{
			Module1.startupFlag = false;
		}
		internal static void ResetThirdProgressState()
		{
			Module1.thirdProgressState = default(Progress.State);
		}
		internal static void ResetSecondProgressState()
		{
			Module1.secondProgressState = default(Progress.State);
		}
		internal static void ResetFourthProgressState()
		{
			Module1.fourthProgressState = default(Progress.State);
		}
		internal static void ResetFirstProgressState()
		{
			Module1.firstProgressState = default(Progress.State);
		}
		/// <summary>
		/// The message is stored before the work, so if this stage throws,
		/// InitializeLanguageSupport reports this stage's message.
		/// </summary>
		internal static unsafe void InitializeDefaultDomain(LanguageSupport* b)
		{
			Module1.StringHandleAssign((StringHandle*)b, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
			Module1.InitializePerProcessAndNative();
		}
		/// <summary>
		/// Same pattern: this stage's message is stored first, then the handler is attached to both
		/// unload events.
		/// </summary>
		[DebuggerStepThrough]
		internal static unsafe void RegisterUnloadEvents(LanguageSupport* b)
		{
			Module1.StringHandleAssign((StringHandle*)b, "The C++ module failed to load during registration for the unload events.\n");
			Module1.RegisterUnloadHandler(new EventHandler(DomainUnload));
		}
		internal static void RunAppExitCallback()
		{
			Module1._app_exit_callback();
		}
		/// <summary>
		/// Runs the process list, clears the per-process flag and calls _cexit only when
		/// nativeStartedHere is set. The native flag is cleared either way.
		/// </summary>
		internal static unsafe int NativeExitCallback(void* cookie)
		{
			Module1._exit_callback();
			Module1.perProcessInitialized = false;
			// _cexit runs at most once, because nativeStartedHere is cleared right after it.
			if (nativeStartedHere)
			{
				_cexit();
				__native_startup_state = default(__enative_startup_state);
				nativeStartedHere = false;
			}
			nativeInitialized = false;
			return 0;
		}

		/// <summary>
		/// Runs only after InitializeModule has finished, and only for the first of its two events.
		/// It removes this domain from the count and runs the domain's exit list; the domain that
		/// brings the count to 0 also tears down the process-wide state.
		/// </summary>
		[PrePrepareMethod]
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
		internal static void DomainUnload(object source, EventArgs arguments)
		{
			if (Module1.moduleInitialized != 0 && Interlocked.Exchange(ref Module1.exitCallbackDone, 1) == 0)
			{
				// The count is read before the exit list runs, so a domain that was not last
				// cannot tear down shared state.
				bool lastReference = Interlocked.Decrement(ref Module1.appDomainCount) == 0;
				Module1._app_exit_callback();
				if (lastReference)
				{
					Module1.UninitializeDefaultDomain();
				}
			}
		}
		/// <summary>
		/// Undoes the app-domain count taken by InitializeLanguageSupport, runs the domain's exit
		/// list and, for the last domain, the process teardown.
		/// </summary>
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
		[DebuggerStepThrough]
		internal static unsafe void CleanupAfterFailure(LanguageSupport* b, Exception innerException)
		{
			try
			{
				bool lastReference = Interlocked.Decrement(ref Module1.appDomainCount) == 0;
				Module1.RunAppExitCallback();
				if (lastReference)
				{
					Module1.UninitializeDefaultDomain();
				}
			}
			catch (Exception ex)
			{
				// If cleanup itself throws, both exceptions are thrown together, and the
				// FileLoadException in the caller is not reached.
				Module1.ThrowAggregateException(innerException, ex);
			}
		}
		/// <summary>
		/// The first four bytes of b hold a string handle that every stage sets to its own failure
		/// message before working. When a stage throws, that message goes into the
		/// FileLoadException. Example: a failure while registering unload handlers reports the
		/// registration message.
		/// </summary>
		[DebuggerStepThrough]
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
		internal static unsafe void InitializeLanguageSupport(LanguageSupport* b)
		{
			bool counted = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				// The general message applies until a later stage replaces it.
				Module1.StringHandleAssign((StringHandle*)b, "The C++ module failed to load.\n");
				RuntimeHelpers.PrepareConstrainedRegions();
				// The increment and the counted flag sit in a finally block of a constrained
				// region, so the count and the flag are always changed together.
				try
				{
				}
				finally
				{
					Interlocked.Increment(ref Module1.appDomainCount);
					counted = true;
				}
				Module1.InitializeModule(b);
			}
			catch (Exception ex)
			{
				// Cleanup runs only when the count was actually taken, so a failure before the
				// increment does not decrement.
				if (counted)
				{
					Module1.CleanupAfterFailure(b, ex);
				}
				// Reads the message of the stage that failed and throws it with the original
				// exception as the inner one.
				Module1.ThrowModuleLoadException(Module1.StringHandleGet((StringHandle*)b), ex);
			}
		}
		/// <summary>
		/// Retargets the existing handle to t, so StringHandleCreate must have run on b first.
		/// </summary>
		[DebuggerStepThrough]
		internal static unsafe StringHandle* StringHandleAssign(StringHandle* b, string t)
		{
			GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)b);
			gCHandle.Target = t;
			return b;
		}
		/// <summary>
		/// The language support object begins with a string handle; create and free only manage
		/// that handle.
		/// </summary>
		internal static unsafe c.LanguageSupport* LanguageSupportCreate(c.LanguageSupport* b)
		{
			Module1.StringHandleCreate((StringHandle*)b);
			return b;
		}
		internal static unsafe void LanguageSupportFree(c.LanguageSupport* b)
		{
			Module1.StringHandleFree((StringHandle*)b);
		}
		/// <summary>
		/// Returns the GCHandle boxed as a ValueType, or null when no lock object exists.
		/// </summary>
		[DebuggerStepThrough]
		internal static unsafe ValueType GetLockHandle()
		{
			ValueType result;
			if (Module1.lockObjectHandle != null)
			{
				result = GCHandle.FromIntPtr(new IntPtr(Module1.lockObjectHandle));
			}
			else
			{
				result = null;
			}
			return result;
		}
		/// <summary>
		/// Replaces the recorded handle with a new one for value.
		/// </summary>
		[DebuggerStepThrough]
		internal static unsafe void SetLockObject(object value)
		{
			Module1.lockObjectHandle = null;
			Module1.AllocLockObjectHandle(value);
		}
		[DebuggerStepThrough]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool HasLockObject()
		{
			return Module1.GetLockObject() != null;
		}
		/// <summary>
		/// Makes a new lock object and starts the count at 0 when none exists, then adds one
		/// reference. Example: the first call leaves the count at 1.
		/// </summary>
		[DebuggerStepThrough]
		internal static unsafe void AddLockReference()
		{
			if (!Module1.HasLockObject())
			{
				object obj = new object();
				Module1.lockObjectHandle = null;
				Module1.AllocLockObjectHandle(obj);
				Module1.lockReferenceCount = 0;
			}
			Module1.lockReferenceCount++;
		}
		/// <summary>
		/// Decrements the count without a lower bound; the handle is freed only when the count
		/// reaches exactly 0.
		/// </summary>
		[DebuggerStepThrough]
		internal static void RemoveLockReference()
		{
			Module1.lockReferenceCount--;
			if (Module1.lockReferenceCount == 0)
			{
				Module1.FreeLockObjectHandle();
			}
		}
		/// <summary>
		/// Monitor.Enter throws ArgumentNullException when there is no lock object; TryEnterLock
		/// checks for one first.
		/// </summary>
		[DebuggerStepThrough]
		internal static void EnterLock()
		{
			Monitor.Enter(Module1.GetLockObject());
		}
		[DebuggerStepThrough]
		internal static void ExitLock()
		{
			Monitor.Exit(Module1.GetLockObject());
		}
		/// <summary>
		/// Returns true only when a lock object existed and was entered; otherwise nothing is
		/// locked.
		/// </summary>
		[DebuggerStepThrough]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool TryEnterLock()
		{
			bool result = false;
			if (Module1.HasLockObject())
			{
				Monitor.Enter(Module1.GetLockObject());
				result = true;
			}
			return result;
		}
		[DebuggerStepThrough]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool TryExitLock()
		{
			bool result = false;
			if (Module1.HasLockObject())
			{
				Monitor.Exit(Module1.GetLockObject());
				result = true;
			}
			return result;
		}
		/// <summary>
		/// AddLockReference creates the lock object if it is missing, so the check after it finds
		/// one.
		/// </summary>
		[DebuggerStepThrough]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool AcquireLockReference()
		{
			Module1.AddLockReference();
			return Module1.HasLockObject();
		}
		/// <summary>
		/// Same effect as RemoveLockReference.
		/// </summary>
		[DebuggerStepThrough]
		internal static void ReleaseLockReference()
		{
			Module1.lockReferenceCount--;
			if (Module1.lockReferenceCount == 0)
			{
				Module1.FreeLockObjectHandle();
			}
		}
		/// <summary>
		/// Returns 1 only when a lock reference was obtained; in that case a new, empty process
		/// at-exit list exists.
		/// </summary>
		[DebuggerStepThrough]
		internal static unsafe int _initatexit_m()
		{
			int result = 0;
			if (Module1.AcquireLockReference())
			{
				// 128 bytes, recorded as 32 four-byte slots.
				IntPtr buffer = Marshal.AllocHGlobal(128);
				Module1.__onexitbegin_m = (delegate*<void>*)Module1._encode_pointer(buffer.ToPointer());
				// Begin equal to end means the list is empty, so RunExitList's loop runs no
				// entries.
				Module1.__onexitend_m = Module1.__onexitbegin_m;
				Module1.__exit_list_size = 32u;
				result = 1;
			}
			return result;
		}
		/// <summary>
		/// Builds the app-domain list the same way, but returns 1 whether or not a lock reference
		/// was obtained.
		/// </summary>
		[DebuggerStepThrough]
		internal static unsafe int _initatexit_app_domain()
		{
			if (Module1.AcquireLockReference())
			{
				IntPtr buffer = Marshal.AllocHGlobal(128);
				Module1.__onexitbegin_app_domain = (delegate*<void>*)Module1._encode_pointer(buffer.ToPointer());
				Module1.__onexitend_app_domain = Module1.__onexitbegin_app_domain;
				Module1.__exit_list_size_app_domain = 32u;
			}
			return 1;
		}

		/// <summary>
		/// Identifies this module through the ThisModule type, which lives in it.
		/// </summary>
		[DebuggerStepThrough]
		internal static ModuleHandle GetThisModuleHandle()
		{
			return typeof(ThisModule).Module.ModuleHandle;
		}
		/// <summary>
		/// Treats the pointer's value as a metadata method token, resolves it in this module and
		/// returns the compiled method's entry point.
		/// </summary>
		[DebuggerStepThrough]
		internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
		{
			ModuleHandle moduleHandle = global::c.Module1.GetThisModuleHandle();
			RuntimeMethodHandle handle = moduleHandle.ResolveMethodHandle((int)(void*)methodToken);
			return (delegate*<void*>)handle.GetFunctionPointer().ToPointer();
		}
	}
}
