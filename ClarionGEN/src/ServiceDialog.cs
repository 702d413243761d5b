/*
 * Holds a native service dialog pointer and hands it to ServiceDlgRelease when disposed.
 */
using System;
using __Clarion;
using Clarion.GEN;
using Microsoft.VisualC;

namespace Clarion.GEN {
    public unsafe partial class ServiceDialog : IDisposable {
        private ServiceDlg* win32;
        public ServiceDialog(IntPtr win32Service) {
            win32 = (ServiceDlg*)win32Service;
        }

        protected virtual void Dispose(bool disposing) {
            // Clearing the pointer after release makes repeated Dispose calls release it only
            // once.
            if (win32 != null) {
                Module1.ServiceDlgRelease(win32);
                win32 = null;
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
