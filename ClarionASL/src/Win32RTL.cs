/*
 * Managed wrappers over the native runtime and IDE services. Win32RTL holds one runtime library
 * instance, created by Init and cleared by Cleanup, and uses it to make runtime string values and
 * attach threads. DatabaseEngineRegistry, FileDriverRegistry and FileConverter turn the ASL lists
 * of dictionaries and file drivers into managed lists. DatabaseEngineEnumerator walks the
 * dictionary list through its native function slots. NullFileDriver answers every query with
 * empty, false, zero or null. ThreadSafeDialog and its subclasses run a file dialog or message box
 * on the UI thread of the first open form, pumping messages on the calling thread while they wait.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SoftVelocity.Ide.Core;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Threading;

namespace Clarion.ASL
{
    using System.Runtime.InteropServices;
    using __Clarion; using __Clarion.Procedures; using __Clarion.Collections;
    
    public class Win32RTL : Win32DLL
    {
        private static Win32RTL rtl = null;

        /// <summary>
        /// Constructing the instance also performs the runtime hand-over, and the null check in
        /// Init keeps this to once per Init/Cleanup cycle.
        /// </summary>
        unsafe Win32RTL() : base(LibraryName("RTL"))
        {
            c.Module1.DotNetHandOver();
        }
        unsafe public IStringValEx* MakeStringVal(sbyte* text)
        {
            return c.Module1.MakeStringVal(text);
        }
        public void AttachThreadToClarion(int attach)
        {
            c.Module1.AttachThreadToClarion(attach);
        }

        /// <summary>
        /// Writes the 16 bytes of Guid.ToByteArray into res, so Helper.ToGuid reading the same
        /// memory gives back the same Guid; res must point to at least 16 writable bytes.
        /// </summary>
        unsafe public static void ToGUID(void* res, Guid @in)
        {
            int i = 0;
            byte[] b = @in.ToByteArray();
            for (i = 0; i < 16; i++)
                *((byte*)res + i) = b[i];
        }

        public static void Init()
        {
            // Only the first call creates the instance; later calls keep it until Cleanup sets it
            // back to null.
            if(rtl == null)
                rtl = new Win32RTL();
        }

        /// <summary>
        /// Hides the inherited RTL member and returns null before Init or after Cleanup.
        /// </summary>
        public static new Win32RTL RTL()
        {
            return rtl;
        }

        public static void Cleanup()
        {
            // Requires a prior Init.
            rtl.DoCleanup();
            rtl = null;
        }
    }


    
    public partial class DatabaseEngineEnumerator : IEnumerator
    {
        /// <summary>
        /// Native list pointer that the enumerator never releases, so the list must stay valid
        /// while enumeration goes on.
        /// </summary>
        unsafe IDDList* list;
        /// <summary>
        /// True after construction or Reset until the next MoveNext, and selects slot 0 instead of
        /// slot 1.
        /// </summary>
        bool atStart;

        unsafe public DatabaseEngineEnumerator(IDDList* l)
        {
            list = l;
            Reset();
        }

        /// <summary>
        /// Only rewinds the flag; Current keeps returning the previous entry until MoveNext runs
        /// again.
        /// </summary>
        public virtual void Reset()
        {
            atStart = true;
        }

        /// <summary>
        /// The engine last moved to; each enumerator keeps its own position.
        /// </summary>
        unsafe IDataDictionary* current;
        public unsafe object Current
        {
            get
            {
                // Builds a fresh DatabaseEngine wrapper on every read, so two reads give distinct
                // objects over the same native entry; it is null before any MoveNext and once the
                // list is exhausted.
                return current != null ? new DatabaseEngine(current) : null;
            }
        }
        /// <summary>
        /// For a list holding A and B, the first call gets A from slot 0 and returns true. The
        /// second passes A to slot 1, gets B and returns true. The third gets null and returns
        /// false. Later calls skip both native calls and keep returning false until Reset.
        /// </summary>
        public unsafe bool MoveNext()
        {
            // IDDList::First and Next (stubs/native/clarion.h)
            if (atStart)
                current = ((delegate* unmanaged[Cdecl]<IDDList*, IDataDictionary*>)c.Module1.Slot(list, 0))(list);
            else if (current != null)
                current = ((delegate* unmanaged[Cdecl]<IDDList*, IDataDictionary*, IDataDictionary*>)c.Module1.Slot(list, 1))(list, current);
            // Cleared even when slot 0 returns null, so for an empty list every later call returns
            // false without calling slot 0 again.
            atStart = false;
            return current != null;
        }
    }

    
    public class DatabaseEngineRegistry
    {
        /// <summary>
        /// Queries the ASL again on every read and wraps the result in a new list, unlike
        /// FileDriverRegistry, which caches; requires Win32ASL.Init.
        /// </summary>
        public static DatabaseEngineList DatabaseEngineList
        {
            get
            {
                unsafe { return new DatabaseEngineList(Win32ASL.ASL().QueryRegisteredDDs()); }
            }
        }
    }

    
    public class FileDriverRegistry
    {
        private static FileDriverList driverList = null;
        
        /// <summary>
        /// Queried once and cached for the process lifetime.
        /// The lazy check is not locked, so concurrent first calls may each query.
        /// </summary>
        public static FileDriverList FileDriverList
        {
            get
            {
                if (driverList == null)
                {
                    unsafe
                    {
                        driverList = new FileDriverList(Win32ASL.ASL().QueryRegisteredFileDrivers());
                    }
                }
                return driverList;
            }
        }
    }
    
    /// <summary>
    /// Every name string is empty, every flag and Supports check is false, every limit is zero, and
    /// every list query returns null rather than an empty array, so callers must check for null.
    /// </summary>
    public class NullFileDriver : IASLFileDriver
    {
        /// <summary>
        /// Public and writable, so code outside the NullDriver getter can replace or clear the
        /// shared instance.
        /// </summary>
        public static NullFileDriver theNullDriver = null;

        private NullFileDriver()
        {
        }

        /// <summary>
        /// Returns the null driver
        /// </summary>
        public static NullFileDriver NullDriver
        {
            get
            {
                // Created lazily without a lock; concurrent first reads may each build an
                // instance, and these behave identically because the class holds no state.
                if (theNullDriver == null)
                    theNullDriver = new NullFileDriver();
                return theNullDriver;
            }
        }

        public virtual String Name
        {
            get
            {
                return String.Empty;
            }
        }

        public virtual String Description
        {
            get
            {
                return String.Empty;
            }
        }

        public virtual String Extensions
        {
            get
            {
                return String.Empty;
            }
        }

        public virtual String ExtensionName
        {
            get
            {
                return String.Empty;
            }
        }

        public virtual String Id
        {
            get
            {
                return String.Empty;
            }
        }

        public virtual String DLLName
        {
            get
            {
                return String.Empty;
            }
        }

        public virtual String LibName
        {
            get
            {
                return String.Empty;
            }
        }

        public virtual String DSI
        {
            get
            {
                return String.Empty;
            }
        }

        public virtual Boolean CanImport
        {
            [return: MarshalAs(UnmanagedType.U1)] get
            {
                return false;
            }
        }

        public virtual Boolean HasDriverStringBuilder
        {
            [return: MarshalAs(UnmanagedType.U1)] get
            {
                return false;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean ShowDriverStringDialog(ref String driverString)
        {
            // Leaves driverString unchanged and returns false.
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean Supports(ClarionCompilerFile.FieldType type)
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean Supports(KeyType type, KeyAttribute attr)
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean Supports(KeyType type)
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean Supports(FileAttribute attr)
        {
            return false;
        }

        public virtual KeyAttribute[] GetSupportedAttributes(KeyType type)
        {
            return null;
        }

        public virtual FileAttribute[] GetSupportedAttributes()
        {
            return null;
        }

        public virtual Boolean IsSQLDriver
        {
            [return: MarshalAs(UnmanagedType.U1)] get
            {
                return false;
            }
        }

        public virtual KeyType[] GetSupportedKeyTypes()
        {
            return null;
        }

        public virtual short MaxKeys
        {
            get
            {
                return 0;
            }
        }

        public virtual Boolean SupportsBinaryMemos
        {
            [return: MarshalAs(UnmanagedType.U1)] get
            {
                return false;
            }
        }

        public virtual short MaxMemos
        {
            get
            {
                return 0;
            }
        }

        public virtual ClarionCompilerFile.FieldType[] GetSupportedDataTypes()
        {
            return null;
        }

        public virtual int MaxSize(ClarionCompilerFile.FieldType type)
        {
            return 0;
        }

        public virtual System.UInt32 MaxRecordLength
        {
            get
            {
                return 0;
            }
        }

        public virtual System.UInt32 MaxDims
        {
            get
            {
                return 0;
            }
        }
    }

    
    public class FileConverter
    {
        public static FileDriverList FileDriverList
        {
            get
            {
                // Like DatabaseEngineRegistry, builds a new list from a fresh query on every read
                // instead of reusing the list cached by FileDriverRegistry.
                unsafe { return new FileDriverList(Win32ASL.ASL().QueryRegisteredFileDrivers()); }
            }
        }
    }

    /// <summary>
    /// Base for dialogs that may be requested from any thread: a subclass supplies the work through
    /// CalledFunc, and ShowDialog decides on which thread that work runs.
    /// </summary>
    public abstract class ThreadSafeDialog
    {
        /// <summary>
        /// Set to the first open form before the dialog runs, so subclasses can use it as owner; it
        /// stays null if no form was ever open.
        /// </summary>
        protected IWin32Window mainWindow;

        unsafe abstract protected DiagDelegate CalledFunc();

        unsafe public int ShowDialog()
        {
            // Pumps pending messages before looking at the open forms.
            Application.DoEvents();
            // Only the first non-null form is used, since both branches below return.
            foreach(Form form in Application.OpenForms)
            {
                mainWindow = form;
                if (form != null)
                {
                    // When the calling thread is not the UI thread of that form, the delegate is
                    // queued there. This thread then polls every 10 ms, pumping its own messages,
                    // until the delegate completes, and EndInvoke yields the boxed int result.
                    if (form.InvokeRequired)
                    {
                        IAsyncResult result = form.BeginInvoke(CalledFunc());
                        while (!result.IsCompleted)
                        {
                            Application.DoEvents();
                            Thread.Sleep(10);
                        }
                        return (int)form.EndInvoke(result);
                    }
                    else
                        return CalledFunc()();
                }
            }
            // Reached only when no non-null form is open; the dialog then runs on the calling
            // thread with whatever owner mainWindow last held.
            return CalledFunc()();
        }

        public unsafe delegate Int32 DiagDelegate();
    }

    class ThreadSafeFileDialog : ThreadSafeDialog
    {
        /// <summary>
        /// Bits of flags: SAVE picks a save dialog, REMEMBERDIR sets RestoreDirectory,
        /// SHOWALLFILESDEFAULT turns off file and path existence checks, and MULTISEL allows
        /// several files but is honoured only when SAVE is clear.
        /// </summary>
        private const uint FLAG_SAVE = 1;
        private const uint FLAG_REMEMBERDIR = 2;
        private const uint FLAG_SHOWALLFILESDEFAULT = 4;
        private const uint FLAG_MULTISEL = 8;

        /// <summary>
        /// Inputs set before ShowDialog; when the dialog is confirmed, name and index are
        /// overwritten with the chosen file or files and the chosen filter index.
        /// </summary>
        public String title;
        public String name;
        public String filter;
        public UInt32 flags;
        public Int32 index;

        /// <summary>
        /// Returns 1 when the user confirms and 0 otherwise, leaving name and index untouched on
        /// cancel.
        /// </summary>
        public Int32 DoDialog()
        {
            SoftVelocity.Ide.Core.FileDialog fd;
            if ((flags & FLAG_SAVE) != 0)
                fd = FileDialogService.SaveFileDialog();
            else
                fd = FileDialogService.OpenFileDialog(true);
            fd.Title = title;
            // An existing directory becomes the start folder. A name with a path, such as
            // C:\data\a.txt, starts in C:\data with a.txt preselected, because GetDirectoryName
            // already includes the root and Combine keeps a rooted second part. A bare a.txt only
            // preselects the file. An empty name starts in the current directory.
            if (!String.IsNullOrEmpty(name))
            {
                if (Directory.Exists(name)) //If it's a directory, then just show that
                {
                    fd.InitialDirectory = name;
                }
                else
                {
                    string saveName = name;
                    if (!saveName.Equals(Path.GetFileName(saveName)))
                        fd.InitialDirectory = Path.Combine(Path.GetPathRoot(name), Path.GetDirectoryName(name));
                    fd.FileName = Path.GetFileName(name);
                }
            }
            else
                fd.InitialDirectory = Environment.CurrentDirectory;
            fd.Filter = filter;
            fd.FilterIndex = index;
            if ((flags & FLAG_REMEMBERDIR) != 0)
                fd.RestoreDirectory = true;
            if ((flags & FLAG_SHOWALLFILESDEFAULT) != 0)
            {
                fd.CheckFileExists = false;
                fd.CheckPathExists = false;
            }
            // The cast is done only when SAVE is clear, because only then was the dialog built by
            // OpenFileDialog(true).
            if ((flags & FLAG_MULTISEL) != 0 && (flags & FLAG_SAVE) == 0)
            {
                ((SoftVelocity.Ide.Core.OpenFileDialog)fd).Multiselect = true;
            }
            if (fd.ShowDialog(mainWindow) == DialogResult.OK)
            {
                // Several selected files come back as one string: the folder of FileName, then
                // each file name after a '|', for example C:\d|a.txt|b.txt.
                if ((flags & FLAG_MULTISEL) != 0 && (flags & FLAG_SAVE) == 0 && fd.FileNames.Length > 0)
                {
                    StringBuilder names = new StringBuilder();
                    names.Append(Path.Combine(Path.GetPathRoot(fd.FileName), Path.GetDirectoryName(fd.FileName)));
                    foreach (String str in fd.FileNames)
                    {
                        names.Append("|");
                        names.Append(Path.GetFileName(str));
                    }
                    name = names.ToString();
                }
                else
                    name = fd.FileName;
                index = fd.FilterIndex;
                return 1;
            }
            else
            {
                return 0;
            }
        }

        unsafe protected override DiagDelegate CalledFunc()
        {
            return new DiagDelegate(DoDialog);
        }
    }

    class ThreadSafeMessageBox : ThreadSafeDialog
    {
        /// <summary>
        /// Button set codes accepted in buttons; Buttons maps them to WinForms button sets, and any
        /// other code gives a single OK button.
        /// </summary>
        private const short MSGYESNO = 6;
        private const short MSGABORTRETRYIGNORE = 56;
        private const short MSGOKCANCEL = 65;
        private const short MSGYESNOCANCEL = 70;
        private const short MSGRETRYCANCEL = 80;

        /// <summary>
        /// Button flags accepted in defaultButton, which DefaultButton turns into a position that
        /// depends on the button set.
        /// </summary>
        private const uint BUTTONNO = 4;
        private const uint BUTTONRETRY = 16;
        private const uint BUTTONIGNORE = 32;
        private const uint BUTTONCANCEL = 64;

        public String title;
        public String message;
        public String icon;
        public Int16 buttons;
        public UInt32 defaultButton;
        public UInt32 mode;

        public MessageBoxButtons Buttons
        {
            get
            {
                switch (buttons)
                {
                    case MSGABORTRETRYIGNORE:
                        return MessageBoxButtons.AbortRetryIgnore;
                    case MSGRETRYCANCEL:
                        return MessageBoxButtons.RetryCancel;
                    case MSGOKCANCEL:
                        return MessageBoxButtons.OKCancel;
                    case MSGYESNO:
                        return MessageBoxButtons.YesNo;
                    case MSGYESNOCANCEL:
                        return MessageBoxButtons.YesNoCancel;
                    default:
                        return MessageBoxButtons.OK;
                }
            }
        }

        public MessageBoxIcon Icon
        {
            get
            {
                // Recognised only when the string is exactly four characters with fixed first,
                // second and fourth characters; the third then selects one of the runtime icon
                // index constants, and anything else gives no icon.
                if (icon != null && icon.Length == 4 && icon[0] == 255 && icon[1] == 1 &&
                                                    icon[3] == ((1 << 7) - 1))
                {
                    switch (icon[2])
                    {
                        case RTLProcs.ICONQUESTIONIDX:
                            return MessageBoxIcon.Question;
                        case RTLProcs.ICONHANDIDX:
                            return MessageBoxIcon.Hand;
                        case RTLProcs.ICONEXCLAMATIONIDX:
                            return MessageBoxIcon.Exclamation;
                        case RTLProcs.ICONASTERISKIDX:
                            return MessageBoxIcon.Asterisk;
                    }
                }
                return MessageBoxIcon.None;
            }
        }

        public MessageBoxDefaultButton DefaultButton
        {
            get
            {
                // Positions follow button order. No is second and Ignore third. Retry is second in
                // Abort/Retry/Ignore and first otherwise. Cancel is third in Yes/No/Cancel and
                // second otherwise, so Cancel with MSGOKCANCEL gives Button2. Unknown flags give
                // Button1.
                switch (defaultButton)
                {
                    case BUTTONNO:
                        return MessageBoxDefaultButton.Button2;
                    case BUTTONRETRY:
                        if (buttons == MSGABORTRETRYIGNORE)
                            return MessageBoxDefaultButton.Button2;
                        else
                            return MessageBoxDefaultButton.Button1;
                    case BUTTONIGNORE:
                        return MessageBoxDefaultButton.Button3;
                    case BUTTONCANCEL:
                        if (buttons == MSGYESNOCANCEL)
                            return MessageBoxDefaultButton.Button3;
                        else
                            return MessageBoxDefaultButton.Button2;
                    default:
                        return MessageBoxDefaultButton.Button1;
                }
            }
        }

        public Int32 DoDialog()
        {
            try
            {
                // The button code is passed to the runtime as its decimal string, so
                // MSGYESNOCANCEL becomes "70".
                return RTLProcs.MESSAGE(message, title, icon, buttons.ToString(), (int)defaultButton);
            }
            catch (ArgumentException)
            {
                return RTLProcs.MESSAGE(message, title, "", buttons.ToString(), (int)defaultButton);
            }
        }

        unsafe protected override DiagDelegate CalledFunc()
        {
            return new DiagDelegate(DoDialog);
        }
    }

    class ThreadSafeMessageWithStringButton : ThreadSafeMessageBox
    {
        /// <summary>
        /// Shared by every instance and filled on first use, by either MessageBox or DoDialog, with
        /// the first item built from the /Clarion/Messaging add-in path.
        /// </summary>
        public static IMessage messageBox;
        public String buttonString;
        public static IMessage MessageBox
        {
            get
            {
                if (messageBox == null)
                {
                    messageBox = ICSharpCode.Core.AddInTree.BuildItems<IMessage>("/Clarion/Messaging", null)[0];
                }
                return messageBox;
            }
        }

        /// <summary>
        /// Hides the base DoDialog. buttonString is split on '|' into captions, so
        /// "Save|Discard|Cancel" shows three buttons, and the result of IMessage.Show is returned.
        /// </summary>
        public Int32 DoDialog()
        {
            if (messageBox == null)
            {
                messageBox = ICSharpCode.Core.AddInTree.BuildItems<IMessage>("/Clarion/Messaging", null)[0];
            }
            String[] buttons = buttonString.Split('|');
            return messageBox.Show(message, title, buttons);
        }

        /// <summary>
        /// Needed so that ShowDialog runs the DoDialog of this class, since the base CalledFunc
        /// binds the non-virtual base method.
        /// </summary>
        unsafe protected override DiagDelegate CalledFunc()
        {
            return new DiagDelegate(DoDialog);
        }
    }
}
