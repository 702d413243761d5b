/*
 * Works against a temporary folder holding a.txt and b.txt. An Ide object is registered both under
 * the "/Clarion/Messaging" path and as the error handler given to Win32ASL.Init. Tests that raise
 * a dialog first queue an answer with DialogAnswer.Next, then check the value returned and the
 * captions and buttons in DialogAnswer.Seen. The heard list collects every Ide call, and tests
 * that read it clear it first. Option tests go through PropertyService and WinOptions, and the
 * icon tests reach private methods of c.Module1 by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Clarion;
using Clarion.ASL;
using Clarion.Base;
using ICSharpCode.Core;
using Xunit;
using static Applet;

// The runtime reaching the IDE (ClarionASL) over the native stand-ins, joined as the example host joins
// it: the test calls the runtime's entries where a native applet would (Applet) and answers the
// dialogs (DialogAnswer); both files are the example's.
public unsafe class AslMessagesTests
{
    static readonly string folder = Path.Combine(Path.GetTempPath(), "asl-messages");
    /// <summary>
    /// Static so that the Ide created in the static constructor and the ones created by tests all
    /// write to the same list.
    /// </summary>
    static readonly List<string> heard = new List<string>();

    // The IDE's handler of applet errors and its message form.
    class Ide : IASLInit, IMessage
    {
        public bool Error(string applet, AppletLoadError code) { return false; }
        /// <summary>
        /// Returns false only for the cause "refused". ReportAppletError then returns 0, as the
        /// applet-error test expects.
        /// </summary>
        public bool Error(string applet, string cause) { heard.Add(applet + ": " + cause); return cause != "refused"; }
        /// <summary>
        /// Returns the number of buttons offered. For example, "&amp;Now|&amp;Later|Never" gives
        /// three buttons, so the message call returns 3.
        /// </summary>
        public int Show(string message, string title, string[] buttons) { heard.Add(title + ": " + message + " " + string.Join(",", buttons)); return buttons.Length; }
    }

    static AslMessagesTests()
    {
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "a.txt"), "");
        File.WriteAllText(Path.Combine(folder, "b.txt"), "");
        Commands.AttachToClarion();
        AddInTree.Register("/Clarion/Messaging", new Ide());
        Win32ASL.Init(new Ide(), new WinOptions());
    }

    /// <summary>
    /// The answer is queued before SelectFile so that the file dialog finds it. A zero pointer from
    /// SelectFile becomes a null string, which is how Cancel shows up.
    /// </summary>
    static string Choose(uint flags, string answer, ref int index)
    {
        DialogAnswer.Next(answer, 100);
        return Marshal.PtrToStringAnsi(SelectFile("Pick", folder, "Text|*.txt|All|*.*", flags, ref index));
    }

    [Fact]
    public void AMessageShowsItsButtonSetAndReturnsTheCodeOfTheButtonPressed()
    {
        DialogAnswer.Next("No", 100);
        Assert.Equal(4u, ShowMessage("Save?", "Editor", null, 70, 64, 0x20));
        Assert.Equal("\"Editor\" [Yes] [No] [Cancel]", DialogAnswer.Seen);
    }

    [Fact]
    public void AMessageWithAnIconTheRuntimeLibraryCannotShowComesWithoutIt()
    {
        DialogAnswer.Next("Retry", 100);
        Assert.Equal(16u, ShowMessage("Again?", "Disk", Encoding.ASCII.GetBytes("disk.ico\0"), 80, 0, 0));
    }

    [Fact]
    public void AMessageWithNamedButtonsGoesToTheIdesMessageForm()
    {
        heard.Clear();
        Assert.Equal(3u, ShowMessageWithButtons("Export?", "Dict", null, "&Now|&Later|Never", 0, 0));
        Assert.Equal(new[] { "Dict: Export? &Now,&Later,Never" }, heard);
    }

    [Fact]
    public void TheFileDialogWritesTheChosenNameAndIndexBack()
    {
        int index = 0;
        // Picking a.txt returns its full path inside folder and writes 1 back into index. The
        // following Cancel returns null and leaves index at 2.
        Assert.Equal(Path.Combine(folder, "a.txt"), Choose(0, "a.txt", ref index));
        Assert.Equal("\"Pick\" [Cancel] [Open] [Help]", DialogAnswer.Seen);
        Assert.Equal(1, index);
        index = 2;
        Assert.Null(Choose(0, "Cancel", ref index));
        Assert.Equal(2, index);
    }

    [Fact]
    public void FlagsAskForSeveralFilesOrASaveNameAndDropExistenceChecks()
    {
        int index = 1;
        // With flags 8, two quoted names come back as the folder followed by each name, all joined
        // by '|'. Flags 9 offers a [Save] button, and flags 4 accepts a name that does not exist
        // in folder.
        Assert.Equal(folder + "|a.txt|b.txt", Choose(8, "\"a.txt\" \"b.txt\"", ref index));
        Assert.Equal(Path.Combine(folder, "new.txt"), Choose(9, "new.txt", ref index));
        Assert.Contains("[Save]", DialogAnswer.Seen);
        Assert.Equal(Path.Combine(folder, "missing.txt"), Choose(4, "missing.txt", ref index));
    }

    [Fact]
    public void AnOptionWrittenByTheRuntimeIsReadBackThroughWinOptions()
    {
        int value, isString;
        // Both values are written as text. Reading Width back gives the number 80 with isString 0.
        Assert.Equal(1, WriteOption("Runtime Test", "Width", "80"));
        Assert.Equal(1, WriteOption("Runtime Test", "Title", "Main window"));
        IReadOnlyEntries entries = new WinOptions().Section("Runtime Test").Entries;
        Assert.Equal(new[] { "80", "Main window" }, new[] { entries["Width"].Value(false), entries["Title"].Value(false) });
        Assert.Equal(1, ReadOption("Runtime Test", "Width", out value, out isString));
        Assert.Equal(new[] { 80, 0 }, new[] { value, isString });
    }

    [Fact]
    public void MissingEntriesReadAsZeroAndSettersMakeWhatIsMissing()
    {
        int value, isString;
        PropertyService.Get("Getters", new Properties())["Name"] = "text";
        Assert.Equal(0, ReadOption("Getters", "Missing", out value, out isString));
        Assert.Equal(new[] { 0, 0 }, new[] { value, isString });
        // An entry holding non-numeric text is reported with isString 1 and a value of 0. A
        // missing entry or a missing section makes ReadOption return 0.
        Assert.Equal(1, ReadOption("Getters", "Name", out value, out isString));
        Assert.Equal(new[] { 0, 1 }, new[] { value, isString });
        Assert.Equal(0, ReadOption("No Such Section", "Name", out value, out isString));

        WriteOption("Made", "Count", "3");
        Assert.Equal("3", new WinOptions().Section("Made").Entries["Count"].Value(false));
        // Writing null deletes the entry instead of storing an empty value.
        WriteOption("Made", "Count", null);
        Assert.False(new WinOptions().Section("Made").Entries.ContainsEntry("Count"));
    }

    [Fact]
    public void TheRuntimeWalksTheEntriesAndSectionsOfASection()
    {
        int entries, sections;
        Properties walk = PropertyService.Get("Walk", new Properties());
        walk["a"] = "1";
        walk["b"] = "x";
        walk.Get("Sub", new Properties())["c"] = "2";
        walk.Get("Sub2", new Properties());
        // Counts only direct children: entries a and b, and subsections Sub and Sub2. The empty
        // Sub2 still counts as a section.
        Assert.Equal(1, CountOptions("Walk", out entries, out sections));
        Assert.Equal(new[] { 2, 2 }, new[] { entries, sections });
        PropertyService.Get("Walk Empty", new Properties());
        Assert.Equal(1, CountOptions("Walk Empty", out entries, out sections));
        Assert.Equal(new[] { 0, 0 }, new[] { entries, sections });

        // The walk's valid flag lies beside the section object's reference count and leaves it 1.
        IntPtr options = Marshal.AllocHGlobal(16);
        Marshal.WriteInt32(options, 8, GCHandle.ToIntPtr(GCHandle.Alloc(new WinOptions())).ToInt32());
        IntPtr section = (IntPtr)Pointer.Unbox(Call("OptionsOpenSection", options, Marshal.StringToHGlobalAnsi("Walk"), 0));
        // Walk has two subsections, so FirstSection followed by two NextSection calls steps past
        // the end. SectionValid then reads 0, and the reference count stays 1.
        Call("OptionsSectionFirstSection", section);
        Call("OptionsSectionNextSection", section);
        Call("OptionsSectionNextSection", section);
        Assert.Equal(new object[] { 0, 1u }, new[] { Call("OptionsSectionSectionValid", section), Call("OptionsSectionRefCount", section) });
    }

    [Fact]
    public void AppletErrorsReachTheIdesHandlerAndAreKeptWithoutOne()
    {
        heard.Clear();
        Win32ASL.Init(new Ide(), new WinOptions());
        // With the Ide installed, "no entry point" is accepted and returns 1, while "refused"
        // returns 0. With a null handler the error returns 1 and never reaches heard. The last
        // Init puts the Ide back for the other tests.
        Assert.Equal(1, ReportAppletError("REPORTS.DLL", "no entry point"));
        Assert.Equal(0, ReportAppletError("OTHER.DLL", "refused"));
        Win32ASL.Init(null, new WinOptions());
        Assert.Equal(1, ReportAppletError("LATE.DLL", "kept"));
        Win32ASL.Init(new Ide(), new WinOptions());
        Assert.Equal(new[] { "REPORTS.DLL: no entry point", "OTHER.DLL: refused" }, heard);
    }

    static readonly Assembly asl = typeof(Commands).Assembly;

    /// <summary>
    /// Wraps the index character between a fixed prefix and suffix; this is the form the icon
    /// expectations are built in.
    /// </summary>
    static string Code(char index) { return "\u00FF\u0001" + index + "\u007F"; }

    // Mono's reflection takes a pointer argument as an IntPtr.
    static string Module1(string method, object argument)
    {
        return (string)Call(method, null, argument);
    }

    static object Call(string method, params object[] arguments)
    {
        // The method is found by name among the non-public static methods of c.Module1. A pointer
        // result comes back boxed, which is why OptionsOpenSection's result goes through
        // Pointer.Unbox.
        return asl.GetType("c.Module1").GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, arguments);
    }

    static string IconName(byte[] icon)
    {
        // fixed pins the array for the duration of the call, and a null array yields a zero
        // pointer. That is how IconName(null) is expected to give null.
        fixed (byte* p = icon)
            return Module1("DotNetIconName", (IntPtr)p);
    }

    [Fact]
    public void IconsComeInTheCodeFormAsANameOrFromTheMode()
    {
        Assert.Equal(Code('\u0002'), IconName(new byte[] { 0xFF, 1, 2, 0x7F, 0 }));
        Assert.Equal("\u00FF\u0001\0\0", IconName(new byte[] { 0xFF, 1, 0, 0x55 }));
        Assert.Equal("disk.ico", IconName(Encoding.ASCII.GetBytes("disk.ico\0")));
        Assert.Null(IconName(null));
        // The test expects modes 0x10 and 0x41 to map to the hand and asterisk icons, and modes
        // 0x1 and 0x50 to map to no icon.
        Assert.Equal(new[] { null, Code(RTLProcs.ICONHANDIDX), Code(RTLProcs.ICONASTERISKIDX), null },
            new uint[] { 0x1, 0x10, 0x41, 0x50 }.Select(mode => Module1("DotNetModeIconName", mode)));
    }

    // The IDE's main form, which takes the key-down messages its ProcessCmdKey handles.
    class MainForm : Form
    {
        public readonly List<Keys> keys = new List<Keys>();
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Every key is recorded, but only F5 is reported as handled.
            keys.Add(keyData);
            return keyData == Keys.F5;
        }
    }

    [Fact]
    public void AWindowMessageOfTheAppletReachesTheMainFormWithItsKey()
    {
        MainForm main = new MainForm();
        ICSharpCode.SharpDevelop.Gui.WorkbenchSingleton.MainForm = main;
        // Key-down message 0x100 with F5 is handled by the form, so the call returns 1. F6 is
        // recorded but not handled, so it returns 0.
        Assert.Equal(1, ProcessWindowMessage(0, 0x100, (int)Keys.F5, 0));
        Assert.Equal(0, ProcessWindowMessage(0, 0x100, (int)Keys.F6, 0));
        Assert.Equal(new[] { Keys.F5, Keys.F6 }, main.keys.ToArray());
    }
}
