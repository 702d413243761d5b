/*
 * Wraps a native symbol table pointer so managed code can add values to named symbols and list the
 * symbol names. Every Add overload ends in Add(value, index). That method takes the symbol name
 * from CurrentSymbol, so the overloads that take a name store it there first. Enumeration passes
 * the same pointer to AppgenSymbolsEnumerator. Dispose and the two ref helpers only clear the
 * pointer; none of them calls into native code to release it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using __Clarion;
using Clarion.ASL;
using Clarion.GEN;
using Microsoft.VisualC;

namespace Clarion.GEN {
    public unsafe partial class AppgenSymbols : IEnumerable<string>, IDisposable {
        /// <summary>
        /// Pointer to the native table, shared with every enumerator made from this object; Dispose
        /// sets it to null.
        /// </summary>
        private InternalSymbol* win32;
        public AppgenSymbols(IntPtr win32InternalSymbol) {
            win32 = (InternalSymbol*)win32InternalSymbol;
        }

        private AppgenSymbols(InternalSymbol* win32) {
            this.win32 = win32;
        }

        /// <summary>
        /// Name used by the value-only Add overloads; the name-taking overloads overwrite it and it
        /// stays set, so a later Add(value) writes to the same symbol.
        /// </summary>
        public string CurrentSymbol { get; set; }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Add(object value, uint index) {
            // An int goes over as a long, any other value as its text; the table takes the holder.
            Ufo* ufo = Win32ASL.ASL().LongToUfo(value is int ? (int)value : 0);
            // For an int the holder already carries the number; otherwise it starts at 0 and its
            // slot-4 call receives the ANSI text.
            if (!(value is int)) {
                IntPtr text = Marshal.StringToHGlobalAnsi(Convert.ToString(value));
                ((delegate* unmanaged[Cdecl]<Ufo*, sbyte*, void>)Module1.Slot(ufo, 4))(ufo, (sbyte*)text);
                // The ANSI buffer is freed as soon as the slot call returns.
                Marshal.FreeHGlobal(text);
            }
            IntPtr name = Marshal.StringToHGlobalAnsi(CurrentSymbol);
            // True when the native add returns nonzero; e.g. Add("X", 5) sends name "X", a holder
            // for 5 and index 0.
            bool added = Module1.SymbolAdd(win32, (sbyte*)name, ufo, index) != 0;
            Marshal.FreeHGlobal(name);
            return added;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Add(object value) {
            // Index 0 is the symbol's single value.
            return Add(value, 0u);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Add(string symbolName, object value, uint index) {
            // Setting the property before adding keeps this name current for any following
            // value-only calls.
            CurrentSymbol = symbolName;
            return Add(value, index);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Add(string symbolName, object value) {
            CurrentSymbol = symbolName;
            return Add(value);
        }

        private void AddRef() {
            if (win32 != null) {
                win32 = null;
            }
        }

        private void SubRef() {
            if (win32 != null) {
                win32 = null;
            }
        }

        /// <summary>
        /// Each call makes a new enumerator over the current pointer, which is null once this
        /// object is disposed.
        /// </summary>
        public virtual IEnumerator<string> GetEnumerator() {
            return new AppgenSymbolsEnumerator(win32);
        }

        public virtual IEnumerator GetEnumerator2() {
            return new AppgenSymbolsEnumerator(win32);
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator2();
        }

        /// <summary>
        /// With disposing true the pointer is cleared here, otherwise through SubRef; either way no
        /// native release is made.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                if (win32 != null) {
                    win32 = null;
                }
            }
            else {
                SubRef();
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
