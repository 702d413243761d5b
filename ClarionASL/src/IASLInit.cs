/*
 * Callback that reports applet load failures either with an AppletLoadError code or with a
 * free-text cause, each returning a one-byte bool.
 */
using System.Runtime.InteropServices;

namespace Clarion.ASL
{
   public interface IASLInit
   {
      [return: MarshalAs(UnmanagedType.U1)]
      bool Error(string applet, AppletLoadError code);

      [return: MarshalAs(UnmanagedType.U1)]
      bool Error(string applet, string cause);
   }
}
