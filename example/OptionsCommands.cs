// The "winoptions" command: loads an options file into the IDE's property store as the IDE loads
// its options, then reads and changes the options through WinOptions and prints the store.
using System;
using System.Collections.Generic;
using System.IO;
using Clarion.ASL;
using Clarion.Base;
using ICSharpCode.Core;

static class OptionsCommands
{
    /// <summary>
    /// winoptions FILE [SECTION/.../ENTRY=VALUE | -SECTION/.../ENTRY] ...
    /// FILE: "[a/b]" opens the group at that path from the store's root (made when missing);
    /// "key=value" stores a value in the open group, the key as the store keeps it; "#" comments.
    /// </summary>
    public static int WinOptions(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: winoptions FILE [SECTION/.../ENTRY=VALUE | -SECTION/.../ENTRY] ...");
            return 2;
        }
        List<string> top = Load(args[0]);

        Console.WriteLine("== read through WinOptions");
        WinOptions options = new WinOptions();
        foreach (string name in top)
            Print(name, options.Section(name), "");

        Console.WriteLine("== changed through WinOptions, read back through a new WinOptions");
        for (int i = 1; i < args.Length; i++)
        {
            bool remove = args[i].StartsWith("-");
            string change = remove ? args[i].Substring(1) : args[i];
            int eq = change.IndexOf('=');
            string path = remove || eq < 0 ? change : change.Substring(0, eq);
            int slash = path.LastIndexOf('/');
            string entry = path.Substring(slash + 1);
            IWinOptionSection section = Find(options, path.Substring(0, Math.Max(slash, 0)), true);
            if (remove)
                section.RemoveEntry(entry);
            else
            {
                string value = change.Substring(eq + 1);
                int number;
                IWinOptionEntry target = section.Entries.ContainsEntry(entry) ? section.Entries[entry] : section.CreateEntry(entry);
                if (int.TryParse(value, out number))
                    target.ValueL = number;
                else
                    target.Store(value, false);
            }
            IReadOnlyEntries now = Find(new WinOptions(), path.Substring(0, Math.Max(slash, 0)), false).Entries;
            Console.WriteLine(args[i] + "  ->  " + path + (now.ContainsEntry(entry) ? " = " + Show(now[entry]) : " is gone"));
        }

        Console.WriteLine("== in the property store (keys as stored)");
        foreach (string name in top)
            if (name != "paths" && name != "Project System")
                Dump(name, PropertyService.Get<Properties>(name, null), "");
        return 0;
    }

    /// <summary>
    /// Loads an options file into the property store as the IDE loads its options; returns the top
    /// sections it names, then the built ones.
    /// </summary>
    internal static List<string> Load(string file)
    {
        List<string> top = new List<string> { "Versions", "paths", "Project System", "Type32" };
        Properties group = null;
        foreach (string raw in File.ReadAllLines(file))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            if (line.StartsWith("[") && line.EndsWith("]"))
            {
                string[] path = line.Substring(1, line.Length - 2).Split('/');
                group = PropertyService.Get(path[0], new Properties());
                for (int i = 1; i < path.Length; i++)
                    group = group.Get(path[i], new Properties());
                if (!top.Contains(path[0]))
                    top.Insert(0, path[0]);
                continue;
            }
            int eq = line.IndexOf('=');
            if (eq < 0 || group == null)
                throw new FormatException("not a [group] or a key=value in a group: " + line);
            group[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
        }
        return top;
    }

    /// <summary>Walks "section/sub/..." through WinOptions; with create, makes what is missing.</summary>
    static IWinOptionSection Find(WinOptions options, string path, bool create)
    {
        string[] names = path.Split('/');
        IWinOptionSection section = options.Section(names[0]) ?? (create ? options.CreateSection(names[0]) : null);
        for (int i = 1; i < names.Length; i++)
            section = section.Sections.ContainsSection(names[i]) || !create ? section.Sections[names[i]] : section.CreateSection(names[i]);
        return section;
    }

    static string Show(IWinOptionEntry entry)
    {
        return entry.IsString ? "\"" + entry.Value(false) + "\"" : entry.Value(false);
    }

    static void Print(string name, IWinOptionSection section, string indent)
    {
        Console.WriteLine(indent + "[" + name + "]");
        foreach (string entry in section.Entries)
            Console.WriteLine(indent + "  " + entry + " = " + Show(section.Entries[entry]));
        foreach (string sub in section.Sections)
            Print(sub, section.Sections[sub], indent + "  ");
    }

    static void Dump(string name, Properties group, string indent)
    {
        Console.WriteLine(indent + "[" + name + "]");
        foreach (string key in group.Elements)
        {
            Properties sub = group.Get(key) as Properties;
            if (sub != null)
                Dump(key, sub, indent + "  ");
            else
                Console.WriteLine(indent + "  " + key + "=" + group[key]);
        }
    }
}
