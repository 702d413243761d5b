// Commands of the runtime reaching the IDE (ClarionASL): message boxes, file dialogs, options and applet
// errors. The example plays the IDE (its message form, its handler of applet errors, its options)
// and, where a native applet would call the runtime, calls the runtime stand-in's entries
// (Applet). A dialog whose answer is given is answered after ANSWER_PAUSE ms (default 1000).
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Clarion;
using Clarion.ASL;
using Clarion.Base;
using ICSharpCode.Core;
using ICSharpCode.SharpDevelop.Gui;
using static Applet;

static class AslMessagesCommands
{
    static readonly string[] buttonNames = { "OK", "Yes", "No", "Abort", "Retry", "Ignore", "Cancel" };

    static string Names(long codes)
    {
        return string.Join("/", Enumerable.Range(0, 7).Where(b => (codes >> b & 1) != 0).Select(b => buttonNames[b]));
    }

    // Answers the coming dialog when the answer is given; true then.
    static bool Answer(string[] args, int at)
    {
        int pause;
        if (args.Length <= at)
            return false;
        DialogAnswer.Next(args[at], int.TryParse(Environment.GetEnvironmentVariable("ANSWER_PAUSE"), out pause) ? pause : 1000);
        return true;
    }

    /// <summary>
    /// message TITLE TEXT [ANSWER ...]: the message with each button set in turn, the icons in turn
    /// (given as the icon, or through the mode), the second button (if any) as the default; the
    /// n-th ANSWER, a button's text, answers the n-th message.
    /// </summary>
    public static int Message(string[] args)
    {
        Commands.AttachToClarion();
        short[] sets = { 1, 65, 6, 70, 56, 80 };
        string[] icons = { "no icon", "hand", "question", "exclamation", "asterisk" };
        char[] codes = { '\0', RTLProcs.ICONHANDIDX, RTLProcs.ICONQUESTIONIDX, RTLProcs.ICONEXCLAMATIONIDX, RTLProcs.ICONASTERISKIDX };
        for (int i = 0; i < sets.Length; i++)
        {
            int icon = (i + 1) % icons.Length, rest = sets[i] & (sets[i] - 1);
            bool asIcon = i % 2 == 0;
            byte[] code = asIcon && icon > 0 ? new byte[] { 0xFF, 1, (byte)codes[icon], 0x7F, 0 } : null;
            bool answered = Answer(args, i + 2);
            uint pressed = ShowMessage(args[1], args[0], code, sets[i], (uint)(rest & -rest), asIcon ? 0u : (uint)icon << 4);
            Console.WriteLine(Names(sets[i]) + ", " + icons[icon] + (icon == 0 ? "" : asIcon ? " (the icon)" : " (from the mode)") +
                ", default " + Names(rest == 0 ? sets[i] : rest & -rest) + ": " + (answered ? DialogAnswer.Seen + " " : "") + "-> " + Names(pressed) + " (" + pressed + ")");
        }
        return 0;
    }

    /// <summary>
    /// message-buttons TITLE TEXT BUTTONS [ANSWER]: BUTTONS '|'-separated, shown by the IDE's
    /// message form (registered at /Clarion/Messaging as the IDE does).
    /// </summary>
    public static int MessageButtons(string[] args)
    {
        Commands.AttachToClarion();
        AddInTree.Register("/Clarion/Messaging", new MessageForm());
        bool answered = Answer(args, 3);
        uint pressed = ShowMessageWithButtons(args[1], args[0], null, args[2], 0, 0);
        Console.WriteLine((answered ? DialogAnswer.Seen + " " : "") + "-> button " + pressed);
        return 0;
    }

    /// <summary>
    /// The IDE's message form: the text and a button per name; the position of the button pressed
    /// (from 1), 0 when closed.
    /// </summary>
    class MessageForm : IMessage
    {
        public int Show(string message, string title, string[] buttons)
        {
            using (Form form = new Form { Text = title, Width = 90 * buttons.Length + 40, Height = 120 })
            {
                int pressed = 0;
                form.Controls.Add(new Label { Text = message, Left = 10, Top = 10, AutoSize = true });
                for (int i = 0; i < buttons.Length; i++)
                {
                    int position = i + 1;
                    Button button = new Button { Text = buttons[i], Left = 10 + 90 * i, Top = 40 };
                    button.Click += (sender, e) => { pressed = position; form.Close(); };
                    form.Controls.Add(button);
                }
                form.ShowDialog();
                return pressed;
            }
        }
    }

    /// <summary>
    /// file-dialog FLAGS TITLE FILTER NAME [ANSWER]: FLAGS 1 save, 2 remember the folder, 4 no
    /// existence checks, 8 several files; NAME the start file or folder; ANSWER the file name typed.
    /// </summary>
    public static int FileDialog(string[] args)
    {
        Commands.AttachToClarion();
        int index = 1;
        bool answered = Answer(args, 4);
        IntPtr chosen = SelectFile(args[1], Path.GetFullPath(args[3]), args[2], uint.Parse(args[0]), ref index);
        if (answered)
            Console.WriteLine(DialogAnswer.Seen);
        Console.WriteLine(chosen == IntPtr.Zero ? "cancelled" : "chosen: " + Marshal.PtrToStringAnsi(chosen) + ", filter " + index);
        return 0;
    }

    /// <summary>
    /// runtime-options FILE SECTION [ENTRY | ENTRY=VALUE | -ENTRY] ...: loads the options file as
    /// the winoptions command does; the runtime reads, writes or removes each entry of SECTION, a
    /// write is read back through WinOptions; at the end the runtime walks SECTION.
    /// </summary>
    public static int Options(string[] args)
    {
        OptionsCommands.Load(args[0]);
        Win32ASL.Init(new AppletErrors(), new WinOptions());
        string section = args[1];
        int value, isString, entries, sections;
        foreach (string change in args.Skip(2))
        {
            int eq = change.IndexOf('=');
            string entry = change.StartsWith("-") ? change.Substring(1) : eq < 0 ? change : change.Substring(0, eq);
            if (entry == change)
            {
                int found = ReadOption(section, entry, out value, out isString);
                Console.WriteLine("runtime read " + entry + ": " + (found != 0 ? "" : "missing, ") + "long " + value + ", string " + (isString != 0));
                continue;
            }
            WriteOption(section, entry, eq < 0 ? null : change.Substring(eq + 1));
            IReadOnlyEntries now = new WinOptions().Section(section).Entries;
            Console.WriteLine("runtime wrote " + change + "; WinOptions reads " + entry + (now.ContainsEntry(entry) ? " = " + now[entry].Value(false) : " as gone"));
        }
        if (CountOptions(section, out entries, out sections) != 0)
            Console.WriteLine("runtime walked [" + section + "]: " + entries + " entries, " + sections + " sections");
        return 0;
    }

    /// <summary>
    /// window-message KEY ...: the runtime hands a key-down message for each key (a Keys name) to
    /// the IDE, whose main form takes F5 as its make shortcut.
    /// </summary>
    public static int WindowMessage(string[] args)
    {
        Commands.AttachToClarion();
        WorkbenchSingleton.MainForm = new MainForm();
        foreach (string key in args)
            Console.WriteLine("runtime: " + key + (ProcessWindowMessage(0, 0x100, (int)Enum.Parse(typeof(Keys), key), 0) != 0 ? " handled by the IDE" : " not handled"));
        return 0;
    }

    class MainForm : Form
    {
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData != Keys.F5)
                return base.ProcessCmdKey(ref msg, keyData);
            Console.WriteLine("IDE: make");
            return true;
        }
    }

    /// <summary>
    /// applet-error APPLET MESSAGE: the runtime reports that the applet failed to load, to the
    /// IDE's handler, then with none handed over (the runtime then keeps the error).
    /// </summary>
    public static int AppletError(string[] args)
    {
        Win32ASL.Init(new AppletErrors(), new WinOptions());
        Console.WriteLine("runtime: reported, answer " + ReportAppletError(args[0], args[1]));
        Win32ASL.Init(null, new WinOptions());
        Console.WriteLine("runtime, no handler: kept, answer " + ReportAppletError(args[0], args[1]));
        return 0;
    }

    /// <summary>
    /// The IDE's handler of applet load errors: prints the error and takes it.
    /// </summary>
    class AppletErrors : IASLInit
    {
        public bool Error(string applet, AppletLoadError code)
        {
            return Error(applet, code.ToString());
        }

        public bool Error(string applet, string cause)
        {
            Console.WriteLine("IDE: applet " + applet + " failed to load: " + cause);
            return true;
        }
    }
}
