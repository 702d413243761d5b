// The example host: does the IDE's part (and, where only the native runtime starts a job, the
// runtime's part) and calls the parts. One command per job; see the README.
using System;
using System.Collections.Generic;

static class Program
{
    /// <summary>
    /// Maps the first command-line word to its handler; the lookup uses the default comparer, so
    /// names match exactly, case included, and the value a handler returns becomes the process exit
    /// code.
    /// </summary>
    static readonly Dictionary<string, Func<string[], int>> commands = new Dictionary<string, Func<string[], int>>
    {
        { "winoptions", OptionsCommands.WinOptions },
        { "prj-parse", PrjCommands.Parse },
        { "prj-make", PrjCommands.Make },
        { "attach", AslCommands.Attach },
        { "drivers", AslCommands.Drivers },
        { "driver-events", AslCommands.DriverEvents },
        { "engines", AslCommands.Engines },
        { "newfile", DctCommands.NewFile },
        { "symbols", GenCommands.Symbols },
        { "ui-events", UiEventCommands.UiEvents },
        { "dct-create", DctCommands.DctCreate },
        { "dct-sync", DctCommands.DctSync },
        { "dct-file", DctCommands.DctFile },
        { "message", AslMessagesCommands.Message },
        { "message-buttons", AslMessagesCommands.MessageButtons },
        { "file-dialog", AslMessagesCommands.FileDialog },
        { "runtime-options", AslMessagesCommands.Options },
        { "applet-error", AslMessagesCommands.AppletError },
        { "window-message", AslMessagesCommands.WindowMessage },
    };

    static int Main(string[] args)
    {
        Func<string[], int> command;
        // No arguments, or a first word that is not a key here, print the list of commands and
        // exit with 2.
        if (args.Length == 0 || !commands.TryGetValue(args[0], out command))
        {
            Console.Error.WriteLine("usage: example <command> [arguments]; commands: " + string.Join(", ", commands.Keys));
            return 2;
        }
        // Drops the command word, so "example symbols a=1 b=2" hands the handler { "a=1", "b=2" }.
        string[] rest = new string[args.Length - 1];
        Array.Copy(args, 1, rest, 0, rest.Length);
        return command(rest);
    }
}
