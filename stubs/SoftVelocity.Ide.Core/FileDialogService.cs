// Stand-in for the IDE's file dialog service (SoftVelocity.Ide.Core), which is not available
// here: its dialogs are the WinForms open and save dialogs.
using System.Windows.Forms;

namespace SoftVelocity.Ide.Core
{
    public static class FileDialogService
    {
        public static FileDialog SaveFileDialog()
        {
            return new FileDialog(new System.Windows.Forms.SaveFileDialog());
        }

        public static FileDialog OpenFileDialog(bool checkFileExists)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.CheckFileExists = checkFileExists;
            return dialog;
        }
    }

    public class FileDialog
    {
        protected readonly System.Windows.Forms.FileDialog dialog;

        public FileDialog(System.Windows.Forms.FileDialog dialog)
        {
            this.dialog = dialog;
        }

        public string Title { get { return dialog.Title; } set { dialog.Title = value; } }
        public string InitialDirectory { get { return dialog.InitialDirectory; } set { dialog.InitialDirectory = value; } }
        public string FileName { get { return dialog.FileName; } set { dialog.FileName = value; } }
        public string Filter { get { return dialog.Filter; } set { dialog.Filter = value; } }
        public int FilterIndex { get { return dialog.FilterIndex; } set { dialog.FilterIndex = value; } }
        public bool RestoreDirectory { get { return dialog.RestoreDirectory; } set { dialog.RestoreDirectory = value; } }
        public bool CheckFileExists { get { return dialog.CheckFileExists; } set { dialog.CheckFileExists = value; } }
        public bool CheckPathExists { get { return dialog.CheckPathExists; } set { dialog.CheckPathExists = value; } }
        public string[] FileNames { get { return dialog.FileNames; } }

        public DialogResult ShowDialog(IWin32Window owner)
        {
            return dialog.ShowDialog(owner);
        }
    }

    public class OpenFileDialog : FileDialog
    {
        public OpenFileDialog() : base(new System.Windows.Forms.OpenFileDialog())
        {
        }

        public bool Multiselect
        {
            get { return ((System.Windows.Forms.OpenFileDialog)dialog).Multiselect; }
            set { ((System.Windows.Forms.OpenFileDialog)dialog).Multiselect = value; }
        }
    }
}
