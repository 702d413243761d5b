using System;
using System.Runtime.InteropServices;
using System.Resources;
using ICSharpCode.Core;


namespace Clarion.ASL {
   /// <summary>
   /// Plain rectangle with public fields, one per component of the PropRectangle property.
   /// </summary>
   public class UIRect {
      public int X;
      public int Y;
      public int W;
      public int H;
   }

   public class UINetEvent {
      /// <summary>
      /// Holds a raw native pointer; this class does not manage the lifetime of what it points at.
      /// </summary>
      private unsafe __Clarion.INetEvent * Ev;

      public unsafe UINetEvent(__Clarion.INetEvent * ev) {
        Ev = ev;
      }
      internal unsafe void Register(UIEventInvoker* invoker) { throw new NotImplementedException(); }
      internal void UnRegister() { throw new NotImplementedException(); }
   }

   [Serializable, ComVisible(true)]
   public delegate void DriverEvent(IASLFileDriver driver);
}
