/*
 * Static entry points that bind the IDE to the native runtime. Commands wraps string marshalling,
 * thread attachment and dialog calls. Win32ASL holds the single ASL library instance through which
 * registered file drivers, data dictionaries and the dialog service are queried. ASL() just
 * returns the stored instance, so it is null until Init runs and again after Cleanup.
 * MakeIStringVal also depends on Win32RTL, which AttachToClarion initialises on demand.
 */
using System;
using ICSharpCode.SharpDevelop.Gui;
using Clarion.ASL;
using System.Windows.Forms;

namespace Clarion.ASL
{
    using System.Runtime.InteropServices;
    using __Clarion; using __Clarion.Procedures; using __Clarion.Collections;
    
    public class Commands
    {
        private static bool initialized = false;
        private static bool canStart = false;
        private static int initCalls = 0;
        private static int initErr = 0;
        public static string DefaultClarionVersion = "(default)";
        unsafe private static IStringVal* initErrs;

        public static Boolean CanStart
        {
            // Marshalled as a one-byte boolean for native callers.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return canStart; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { canStart = value; }
        }

        /// <summary>
        /// Null input returns null without touching the runtime; otherwise Win32RTL must already be
        /// initialised, because RTL() returns null before Init.
        /// </summary>
        unsafe public static IStringValEx* MakeIStringVal(String @in)
        {
            if (@in == null)
                return null;
            sbyte* name;
            // Copies the string into unmanaged ANSI memory, and that buffer is released right
            // after the runtime call returns, whatever its result.
            IntPtr nameptr = Marshal.StringToHGlobalAnsi(@in);
            name = (sbyte*)nameptr.ToPointer();
            IStringValEx* res = Win32RTL.RTL().MakeStringVal(name);
            Marshal.FreeHGlobal(nameptr);
            return res;
        }

        /// <summary>
        /// Boxes the IntPtr obtained from the ASL instance, so Win32ASL.Init must have run first.
        /// </summary>
        public static ValueType GetCWDialogService()
        {
            return Win32ASL.ASL().GetCWDialogService();
        }

        public static void AttachToClarion()
        {
            // Init creates the runtime wrapper only the first time, so repeated attach calls reuse
            // it; the calling thread is then attached with argument 1.
            Win32RTL.Init();

            Win32RTL.RTL().AttachThreadToClarion(1);
        }

        unsafe public static int FileDialog(sbyte* title, IStringVal* name, sbyte* filter,
    									 uint flags, int* index)
        {
            return c.Module1.ShowFileDialog(title, name, filter, flags, index);
        }
    }


    public class Win32ASL : Win32DLL
    {
        /// <summary>
        /// The instance returned by ASL(). Every Init call replaces it with a new one, unlike
        /// Win32RTL.Init, which keeps an existing instance.
        /// </summary>
        static Win32ASL core = null;

        unsafe Win32ASL() : base(LibraryName("ASL"))
        {
        }
        unsafe public IntPtr GetCWDialogService()
        {
            return new IntPtr(c.Module1.GetCWDialogService());
        }
        unsafe public IFileDriverList* QueryRegisteredFileDrivers()
        {
            return c.Module1.QueryRegisteredFileDrivers();
        }
        unsafe public IDDList* QueryRegisteredDDs()
        {
            return c.Module1.QueryRegisteredDDs();
        }
        unsafe public Ufo* LongToUfo(int value)
        {
            return c.Module1.LongToUfo(value);
        }
        public static void Init()
        {
            core = new Win32ASL();
        }

        /// <summary>
        /// Init, then hands the runtime the IDE's options and its handler of applet load errors;
        /// without a handler the runtime's last error is kept (c.Module1.AslHandOver).
        /// </summary>
        public static void Init(IASLInit init, IWinOptions options)
        {
            Init();
            c.Module1.AslHandOver(init, options);
        }

        public static void Cleanup()
        {
            // Requires a prior Init; afterwards ASL() returns null until Init runs again.
            core.DoCleanup();
            core = null;
        }

        public static Win32ASL ASL()
        {
            return core;
        }
    }
}
