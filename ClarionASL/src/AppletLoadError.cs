/*
 * Error codes passed to IASLInit.Error when an applet fails to load.
 */
using System;
using System.Runtime.InteropServices;

namespace Clarion.ASL {
   [Serializable, ComVisible(true)]
   public enum AppletLoadError {
      NoEntryPoint = 1,
      DLLNotLoaded = 0
   }
}
