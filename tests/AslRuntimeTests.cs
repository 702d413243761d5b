/*
 * Exercises the runtime's driver and engine registry, thread attachment, string values and library
 * loading against one registry file written before anything queries it. Driver and engine lists
 * are read from that shared registry. Tests that add entries through AddToRegistry remove them
 * again, so the others still see exactly FLAT, SQLDB, E1 and E2. Events are checked in three
 * steps: subscribe, change the registry, then dispose the list and change it once more, which must
 * raise nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Clarion.ASL;
using __Clarion;
using Xunit;
using static Applet;

// The runtime link of ClarionASL over the native stand-ins, joined as the example host joins it; where
// a native applet would add or remove a driver or engine, the test calls the stand-in's entry.
public unsafe class AslRuntimeTests
{
    // The runtime reads its registry at the first query, so every test sees this file.
    static AslRuntimeTests()
    {
        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "asl-registry.txt");
        // FLAT carries a builder string and SQLDB a description, which the capability and
        // description tests read back; E1 and E2 give the engine list its starting count of two.
        File.WriteAllText(path, "[driver FLAT]\nbuilder=/A=1 /B=2\n[driver SQLDB]\ndescription=sql\n[engine E1]\n[engine E2]\n");
        // The variable is set before attaching and initialising, so the first registry query finds
        // this file.
        Environment.SetEnvironmentVariable("ASL_REGISTRY", path);
        Commands.AttachToClarion();
        Win32ASL.Init();
    }

    /// <summary>
    /// Copies a fresh enumeration into a list so tests can index it; each call yields new driver
    /// objects, which the equality test relies on.
    /// </summary>
    static List<IASLFileDriver> Drivers(FileDriverList list)
    {
        List<IASLFileDriver> drivers = new List<IASLFileDriver>();
        foreach (IASLFileDriver d in list)
            drivers.Add(d);
        return drivers;
    }

    /// <summary>
    /// Counts by enumerating afresh, so a registry change shows up in the next count.
    /// </summary>
    static int Count(DatabaseEngineList list)
    {
        int count = 0;
        foreach (DatabaseEngine e in list)
            count++;
        return count;
    }

    [Fact]
    public void AttachToClarionAttachesTheThreadAndStringValuesKeepACopy()
    {
        int attached = -1;
        // A new thread starts unattached; ThreadAttached reports 1 only after AttachToClarion has
        // run on that same thread.
        Thread thread = new Thread(() => { Commands.AttachToClarion(); attached = ThreadAttached(); });
        thread.Start();
        thread.Join();
        Assert.Equal(1, attached);

        IStringValEx* value = Commands.MakeIStringVal("text");
        // Calls the first slot of the value's function table, a Cdecl function taking the value
        // and returning its ANSI text, to read back the stored copy.
        Assert.Equal("text", new string(((delegate* unmanaged[Cdecl]<IStringValEx*, sbyte*>)(*(void***)value)[0])(value)));
        // A null string gives a null pointer, not an empty value.
        Assert.True(Commands.MakeIStringVal(null) == null);
    }

    [Fact]
    public void FileDriverListsEnumerateTheRegisteredDrivers()
    {
        Assert.Equal(new[] { "FLAT", "SQLDB" }, Drivers(FileDriverRegistry.FileDriverList).Select(d => d.Name));
        using (FileDriverList list = FileConverter.FileDriverList)
            Assert.Equal("sql", Drivers(list)[1].Description);
    }

    [Fact]
    public void DatabaseEngineListEnumeratesAndHearsOfChangesUntilDisposed()
    {
        List<string> events = new List<string>();
        DatabaseEngineList list = DatabaseEngineRegistry.DatabaseEngineList;
        list.DatabaseEngineAdded += e => events.Add("added");
        list.DatabaseEngineRemoved += e => events.Add("removed");
        Assert.Equal(2, Count(list));
        AddToRegistry("[engine E3]");
        Assert.Equal(3, Count(list));
        // The test expects 1 from the removal, and the list, still undisposed, sees the count drop
        // back to two.
        Assert.Equal(1, RemoveDatabaseEngine("E3"));
        Assert.Equal(2, Count(list));
        list.Dispose();
        // After Dispose the handlers are still attached but the list no longer hears of changes,
        // so E4 adds nothing to events.
        AddToRegistry("[engine E4]");
        RemoveDatabaseEngine("E4");
        Assert.Equal(new[] { "added", "removed" }, events);
    }

    [Fact]
    public void CapabilitiesAreAnsweredPerDriver()
    {
        List<IASLFileDriver> drivers = Drivers(FileDriverRegistry.FileDriverList);
        IASLFileDriver flat = drivers[0], sql = drivers[1];
        string driverString = "/B=5";
        // Worked example: the builder holds "/A=1 /B=2" and the input is "/B=5"; the dialog keeps
        // the /B already given and appends only the missing /A=1, giving "/B=5 /A=1".
        Assert.True(flat.HasDriverStringBuilder && flat.ShowDriverStringDialog(ref driverString));
        Assert.Equal("/B=5 /A=1", driverString);
        // HasDriverStringBuilder is false, so the || also calls ShowDriverStringDialog, which must
        // return false and leave the string as it was.
        Assert.False(sql.HasDriverStringBuilder || sql.ShowDriverStringDialog(ref driverString));
        Assert.Equal("/B=5 /A=1", driverString);
    }

    [Fact]
    public void EqualsComparesDriverNamesIgnoringCase()
    {
        IASLFileDriver flat = Drivers(FileDriverRegistry.FileDriverList)[0];
        IASLFileDriver again = Drivers(FileDriverRegistry.FileDriverList)[0];
        IASLFileDriver lower = null;
        using (FileDriverList list = FileConverter.FileDriverList)
        {
            list.FileDriverAdded += d => lower = d;
            // A lower-case section name makes a separate driver entry; the added event hands out
            // its object so it can be compared with FLAT.
            AddToRegistry("[driver flat]");
            Assert.True(lower.Equals(flat));
            // Removed inside the using block so the registry is back to two drivers for later
            // tests.
            RemoveFileDriver("flat");
        }
        Assert.NotSame(flat, again);
        Assert.True(flat.Equals(again));
        Assert.False(flat.Equals(Drivers(FileDriverRegistry.FileDriverList)[1]));
        // A string with the driver's name is not a driver, so Equals gives false.
        Assert.False(flat.Equals("FLAT"));
    }

    [Fact]
    public void AddAndRemoveRaiseEventsUntilTheListIsDisposed()
    {
        List<string> events = new List<string>();
        FileDriverList list = FileConverter.FileDriverList;
        list.FileDriverAdded += d => events.Add("added " + d.Name + " " + d.MaxKeys);
        list.FileDriverRemoved += d => events.Add("removed " + d.Name);
        // maxKeys in the section becomes the driver's MaxKeys, seen as 5 in the event text.
        AddToRegistry("[driver THIRD]\nmaxKeys=5\n");
        Assert.Equal(3, Drivers(list).Count);
        Assert.Equal(1, RemoveFileDriver("THIRD"));
        list.Dispose();
        AddToRegistry("[driver LATE]");
        RemoveFileDriver("LATE");
        Assert.Equal(new[] { "added THIRD 5", "removed THIRD" }, events);
    }

    [Fact]
    public void EnumeratorsOverOneListKeepTheirOwnPositions()
    {
        FileDriverList list = FileDriverRegistry.FileDriverList;
        FileDriverEnumerator first = list.GetEnumerator(), second = list.GetEnumerator();
        Assert.True(first.MoveNext());
        // The second enumerator runs to its end while the first still stands before FLAT, so
        // positions belong to each enumerator, not to the list.
        Assert.True(second.MoveNext() && second.MoveNext());
        Assert.False(second.MoveNext());
        Assert.Equal("FLAT", ((IASLFileDriver)first.Current).Name);
        Assert.True(first.MoveNext());
        Assert.Equal("SQLDB", ((IASLFileDriver)first.Current).Name);
        // Reset puts the enumerator before the first driver again.
        first.Reset();
        Assert.True(first.MoveNext());
        Assert.Equal("FLAT", ((IASLFileDriver)first.Current).Name);
    }

    [Fact]
    public void AMissingLibraryGivesFileLoadExceptionWithTheSystemsText()
    {
        IntPtr name = Marshal.StringToHGlobalAnsi("NoSuchLibrary.dll");
        // The constructor takes an ANSI name pointer; the exception's FileName carries that name,
        // and its message carries the system's text after it.
        FileLoadException e = Assert.Throws<FileLoadException>(() => new Win32DLL((sbyte*)name));
        Assert.Equal("NoSuchLibrary.dll", e.FileName);
        Assert.Contains("NoSuchLibrary.dll: cannot open", e.Message);
        Marshal.FreeHGlobal(name);
    }
}
