/*
 * Walks the symbol names of a native table by position. MoveNext raises a counter, writes it into
 * a native holder made in the constructor, and looks up the name at that position; a null name
 * ends the walk. Current looks the name up again on each read. Dispose frees the holder through
 * its slot-2 call and marks the walk finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using __Clarion;
using Clarion.ASL;
using Clarion.GEN;
using Microsoft.VisualC;

namespace Clarion.GEN {
    public unsafe partial class AppgenSymbolsEnumerator : IEnumerator<string> {
        private InternalSymbol* win32;
        private bool finished;
        private int pos;
        private Ufo* posUfo;
        internal AppgenSymbolsEnumerator(InternalSymbol* win32) {
            this.win32 = win32;
            // Starts at -1 so the first MoveNext looks at position 0.
            pos = -1;
            finished = false;
            // One holder is reused for every position until Dispose frees it.
            posUfo = Win32ASL.ASL().LongToUfo(0);
        }

        public virtual string Current {
            get {
                return GetCurrent();
            }
        }

        object IEnumerator.Current {
            get {
                return GetCurrent();
            }
        }

        /// <summary>
        /// Leaves pos and finished as they are, so this enumerator cannot restart a walk.
        /// </summary>
        public virtual void Reset() {
        }

        public virtual bool MoveNext() {
            if (finished) {
                return false;
            }
            pos++;
            ((delegate* unmanaged[Cdecl]<Ufo*, int, void>)Module1.Slot(posUfo, 1))(posUfo, pos);
            // Once the lookup gives null, finished stays true and later calls return false without
            // reaching the table; e.g. with two symbols, positions 0 and 1 succeed and position 2
            // ends the walk.
            finished = Module1.SymbolName(win32, posUfo) == null;
            return !finished;
        }

        string GetCurrent() {
            // No symbol before the first MoveNext, past the last, or after Dispose.
            sbyte* name = pos < 0 || finished ? null : Module1.SymbolName(win32, posUfo);
            return name == null ? null : new string(name);
        }

        protected virtual void Dispose(bool disposing) {
            // The null check and the clearing that follows mean a second Dispose does not free the
            // holder again.
            if (posUfo != null) {
                ((delegate* unmanaged[Cdecl]<Ufo*, void>)Module1.Slot(posUfo, 2))(posUfo);
                posUfo = null;
            }
            finished = true;
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
