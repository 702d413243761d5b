/*
 * Declares a plain rectangle holder, a wrapper that forwards event registration and unregistration
 * to a native event object through cdecl function pointers, and the COM-visible delegate raised
 * with a file driver.
 */
using System;
using System.Runtime.InteropServices;
using System.Resources;
using ICSharpCode.Core;


namespace Clarion.ASL {
   public class UIRect {
      public int X;
      public int Y;
      public int W;
      public int H;
   }

   public class UINetEvent {
      /// <summary>
      /// Raw native pointer kept exactly as passed in; the wrapper never checks it for null and has
      /// no code that frees it.
      /// </summary>
      private unsafe __Clarion.INetEvent * Ev;

      public unsafe UINetEvent(__Clarion.INetEvent * ev) {
        Ev = ev;
      }
      // The native event's slots (stubs/native/clarion.h): Register, UnRegister.
      internal unsafe void Register(UIEventInvoker* invoker) {
        ((delegate* unmanaged[Cdecl]<__Clarion.INetEvent*, UIEventInvoker*, void>)c.Module1.Slot(Ev, 0))(Ev, invoker);
      }
      internal unsafe void UnRegister() {
        ((delegate* unmanaged[Cdecl]<__Clarion.INetEvent*, void>)c.Module1.Slot(Ev, 1))(Ev);
      }
   }

   [Serializable, ComVisible(true)]
   public delegate void DriverEvent(IASLFileDriver driver);
}
