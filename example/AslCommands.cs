// Commands of the runtime link (ClarionASL): attach and string values, file drivers, database engines.
// Where a native applet would add or remove a driver or engine, the example calls the runtime
// stand-in's entry point (stubs/native/asl.cpp) itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Clarion.ASL;
using __Clarion;
using static Applet;

/// <summary>
/// Each public method is one command: it takes its command-line arguments and returns 0 as its exit
/// code. Drivers, DriverEvents and Engines go through Connect, so the registry path is set before
/// the runtime attaches. Attach attaches without a registry.
/// </summary>
static unsafe class AslCommands
{
    // Connects as the IDE does; the runtime reads its registry from the file the user names.
    static void Connect(string registry)
    {
        // The variable must be set before AttachToClarion and Init, because those are the calls
        // that read the registry. GetFullPath resolves a relative argument against the current
        // directory at this point.
        Environment.SetEnvironmentVariable("ASL_REGISTRY", Path.GetFullPath(registry));
        Commands.AttachToClarion();
        Win32ASL.Init();
    }

    /// <summary>
    /// args[0] is the text wrapped into a string value. The command prints whether the thread is
    /// attached and the text read back out of the value.
    /// </summary>
    public static int Attach(string[] args)
    {
        Commands.AttachToClarion();
        Console.WriteLine("thread attached: " + (ThreadAttached() != 0));
        IStringValEx* value = Commands.MakeIStringVal(args[0]);
        // IStringVal::GetValue and IStringValEx::Release (stubs/native/clarion.h)
        void** vtable = *(void***)value;
        // Slot 0 returns a char pointer, and new string copies its text up to the terminating
        // zero. The copy is made before slot 2 releases the value on the next line.
        Console.WriteLine("string value: " + new string(((delegate* unmanaged[Cdecl]<IStringValEx*, sbyte*>)vtable[0])(value)));
        ((delegate* unmanaged[Cdecl]<IStringValEx*, void>)vtable[2])(value);
        return 0;
    }

    public static int Drivers(string[] args)
    {
        Connect(args[0]);
        foreach (IASLFileDriver d in FileDriverRegistry.FileDriverList)
        {
            Console.WriteLine(d.Name + ": " + d.Description);
            Console.WriteLine("  extensions " + d.Extensions + " (" + d.ExtensionName + "), id " + d.Id + ", dll " + d.DLLName + ", lib " + d.LibName + ", dsi " + d.DSI);
            Console.WriteLine("  SQL " + d.IsSQLDriver + ", import " + d.CanImport + ", binary memos " + d.SupportsBinaryMemos + ", driver string builder " + d.HasDriverStringBuilder);
            Console.WriteLine("  max keys " + d.MaxKeys + ", max memos " + d.MaxMemos + ", max record length " + d.MaxRecordLength + ", max dims " + d.MaxDims);
            // For each data type the driver supports, prints that type's maximum size.
            Console.WriteLine("  data types: " + string.Join(", ", d.GetSupportedDataTypes().Select(t => t + " " + d.MaxSize(t))));
            Console.WriteLine("  keys: " + string.Join(", ", d.GetSupportedKeyTypes().Select(k => k + " (" + string.Join(" ", d.GetSupportedAttributes(k)) + ")")));
            Console.WriteLine("  file attributes: " + string.Join(", ", d.GetSupportedAttributes()));
            string driverString = "/TAB=on";
            // driverString is passed by ref, and the rewritten string is printed only when the
            // call returns true.
            if (d.ShowDriverStringDialog(ref driverString))
                Console.WriteLine("  driver string built from /TAB=on: " + driverString);
        }
        return 0;
    }

    /// <summary>
    /// args[1] names a file whose whole text is added to the registry. The names reported as added
    /// are collected so that exactly those drivers are removed again, and the list is printed
    /// before and after.
    /// </summary>
    public static int DriverEvents(string[] args)
    {
        Connect(args[0]);
        FileDriverList list = FileDriverRegistry.FileDriverList;
        List<string> added = new List<string>();
        // Both handlers are attached before AddToRegistry, so the added events raised during that
        // call are caught.
        list.FileDriverAdded += d => { Console.WriteLine("added: " + d.Name + " (" + d.Description + ")"); added.Add(d.Name); };
        list.FileDriverRemoved += d => Console.WriteLine("removed: " + d.Name);
        // What a native applet does when it brings its drivers, and when it goes.
        AddToRegistry(File.ReadAllText(args[1]));
        Console.WriteLine("drivers: " + Names(list));
        // Loops over the collected names rather than over list, so only drivers added by this
        // command are removed.
        foreach (string name in added)
            RemoveFileDriver(name);
        Console.WriteLine("drivers: " + Names(list));
        return 0;
    }

    /// <summary>
    /// Joins the names of the current drivers with ", ". An empty list gives an empty string.
    /// </summary>
    static string Names(FileDriverList list)
    {
        List<string> names = new List<string>();
        foreach (IASLFileDriver d in list)
            names.Add(d.Name);
        return string.Join(", ", names);
    }

    /// <summary>
    /// args[1] is optional. Without it the command only counts the engines; with it, it adds that
    /// engine, counts, removes it and counts again.
    /// </summary>
    public static int Engines(string[] args)
    {
        Connect(args[0]);
        // The using block disposes the list on the early return as well.
        using (DatabaseEngineList list = DatabaseEngineRegistry.DatabaseEngineList)
        {
            Console.WriteLine("engines: " + Count(list));
            if (args.Length < 2)
                return 0;
            list.DatabaseEngineAdded += e => Console.WriteLine("engine added");
            list.DatabaseEngineRemoved += e => Console.WriteLine("engine removed");
            // The registry text is a single "[engine name]" section built from args[1].
            AddToRegistry("[engine " + args[1] + "]");
            Console.WriteLine("engines: " + Count(list));
            RemoveDatabaseEngine(args[1]);
            Console.WriteLine("engines: " + Count(list));
        }
        return 0;
    }

    /// <summary>
    /// The list has no count property, so the engines are counted by enumerating them.
    /// </summary>
    static int Count(DatabaseEngineList list)
    {
        int count = 0;
        foreach (DatabaseEngine e in list)
            count++;
        return count;
    }
}
