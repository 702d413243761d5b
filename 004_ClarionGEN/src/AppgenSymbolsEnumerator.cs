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
        /// <summary>
        /// Shares the caller's native symbol pointer rather than taking its own copy.
        /// </summary>
        internal AppgenSymbolsEnumerator(InternalSymbol* win32) {
            this.win32 = win32;
            // -1 means before the first symbol, so Current has no symbol until MoveNext advances.
            pos = -1;
            finished = false;
            posUfo = (Ufo*)Win32ASL.ASL().LongToUfo(0);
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
        /// Nothing is rewound here, so enumerating again needs a new enumerator.
        /// </summary>
        public virtual void Reset() {
        }

        public virtual bool MoveNext() {
            throw new NotImplementedException();
        }

        string GetCurrent() {
            throw new NotImplementedException();
        }

        protected virtual void Dispose(bool disposing) {
            throw new NotImplementedException();
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
