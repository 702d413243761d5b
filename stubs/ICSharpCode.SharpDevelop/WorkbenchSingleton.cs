// Stand-in for the IDE's workbench (ICSharpCode.SharpDevelop), which is not available here: the
// host sets the main form; window messages the runtime hands over go to that form.
using System.Windows.Forms;

namespace ICSharpCode.SharpDevelop.Gui
{
    public static class WorkbenchSingleton
    {
        public static Form MainForm { get; set; }

        public static bool InvokeRequired
        {
            get { return MainForm != null && MainForm.InvokeRequired; }
        }

        /// <summary>
        /// True when the main form handled the message as a key or dialog message.
        /// </summary>
        public static bool DoWin32Event(ref Message m)
        {
            return MainForm != null && MainForm.PreProcessMessage(ref m);
        }
    }
}
