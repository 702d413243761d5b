/*
 * Tests WinOptions, a sections-and-entries view over the IDE's global PropertyService store. Each
 * test seeds groups with the helpers below, reads them through a fresh WinOptions, and checks that
 * writes land back in the stored Properties. Entry names differ from stored keys: an underscore
 * shows as a space and ':us:' as an underscore. The Versions group is exposed under fixed names.
 * All tests share the global store, so each seeds its own top-level group.
 */
using System;
using System.Linq;
using Clarion.ASL;
using Clarion.Base;
using ICSharpCode.Core;
using Xunit;

public class WinOptionsTests
{
    // Puts a group into the IDE's store as the IDE loads its options file (keys as stored).
    static Properties Group(Properties parent, string name, params string[] keyValues)
    {
        Properties group = new Properties();
        // Arguments are read as key then value, so keyValues must have an even length; an odd
        // count reads past the end and throws.
        for (int i = 0; i < keyValues.Length; i += 2)
            group[keyValues[i]] = keyValues[i + 1];
        // A null parent stores the group at the top level of the global PropertyService under
        // name.
        if (parent == null)
            PropertyService.Set(name, group);
        else
            parent.Set(name, group);
        return group;
    }

    // A fresh Versions group: the internal version and, if named, one external version.
    static Properties Versions(string external = null)
    {
        Properties versions = Group(null, "Versions");
        // Internal holds path, libsrc and CWVersion, its RedirectionFile holds Name, and Macros
        // under that holds root; these are the values later read as bin, red and root.
        Properties inner = Group(versions, "Internal", "path", "/t/bin", "libsrc", "/t/src", "CWVersion", "11000");
        Group(Group(inner, "RedirectionFile", "Name", "t.red"), "Macros", "root", "/t");
        if (external != null)
            Group(Group(versions, "External"), external, "path", "/old/bin");
        return inner;
    }

    [Fact]
    public void OptionsAreReadAndChangedThroughTheStore()
    {
        Properties stored = Group(null, "Job", "Back_Color", "navy");
        // Back_Color is listed as Back Color because stored underscores read as spaces.
        IWinOptionSection section = new WinOptions().Section("Job");
        Assert.Equal(new[] { "Back Color" }, section.Entries.ToArray());
        Assert.Equal("navy", section.Entries["Back Color"].Value(false));

        section.Entries["Back Color"].Store("red", false);
        section.CreateEntry("Tab Size").ValueL = 4;
        section.CreateEntry("Key").Data = new byte[] { 0, 1, 255 };
        Assert.Equal("red", stored["Back_Color"]);
        Assert.Equal("4", stored["Tab_Size"]);

        // A fresh WinOptions proves the writes persisted: ValueL 4 was stored as the text "4", and
        // Data round-trips its bytes.
        IReadOnlyEntries again = new WinOptions().Section("Job").Entries;
        Assert.Equal(4, again["Tab Size"].ValueL);
        Assert.Equal(new byte[] { 0, 1, 255 }, again["Key"].Data);
    }

    [Fact]
    public void KeysEscapeUnderscoreThenSpaceAndBack()
    {
        // ':us:' decodes to an underscore and a plain underscore to a space, so x:us:y_z lists as
        // x_y z; writing a_b c stores a:us:b_c.
        Properties stored = Group(null, "Keys", "x:us:y_z", "1");
        IWinOptionSection section = new WinOptions().Section("Keys");
        Assert.True(section.Entries.ContainsEntry("x_y z"));

        section.CreateEntry("a_b c").Store("v", false);
        Assert.Equal("v", stored["a:us:b_c"]);
        Assert.Equal("v", new WinOptions().Section("Keys").Entries["a_b c"].Value(false));

        section.RemoveEntry("x_y z");
        Assert.Equal(new[] { "a:us:b_c" }, stored.Elements);
    }

    [Fact]
    public void VersionsAndPathsUseTheirFixedNames()
    {
        Properties inner = Versions("Old");
        IReadOnlySections versions = new WinOptions().Section("Versions").Sections;
        // The internal version is listed under the empty name, and each External child under its
        // own name.
        Assert.Equal(new[] { "", "Old" }, versions.ToArray());
        IReadOnlyEntries internal_ = versions[""].Entries;
        Assert.Equal("/t/bin", internal_["bin"].Value(false));
        Assert.Equal("t.red", internal_["red"].Value(false));
        Assert.Equal("/t", internal_["root"].Value(false));
        Assert.Equal("t.red", versions[""].Sections["Redirection Macros"].Entries["redname"].Value(false));
        Assert.Equal("/old/bin", versions["Old"].Entries["bin"].Value(false));

        internal_["CWVersion"].ValueL = 9000;
        Assert.Equal("9000", inner["CWVersion"]);

        IWinOptionSection paths = new WinOptions().Section("paths");
        Assert.Equal(new[] { "bin", "libsrc", "root" }, paths.Entries.ToArray());
        paths.Entries["bin"].Store("/u/bin", false);
        Assert.Equal("/u/bin", inner["path"]);
        // paths offers only its fixed entries, so creating another throws.
        Assert.Throws<NotImplementedException>(() => paths.CreateEntry("other"));
    }

    [Theory]
    [InlineData("comp.EXE", "Compiler EXEs")]
    [InlineData("comp.dll", "Compiler DLLs")]
    public void CompilerSectionIsNamedByTheClwCompiler(string clw, string name)
    {
        // The clw compiler's file type picks the section name: comp.EXE gives Compiler EXEs, and
        // comp.dll gives Compiler DLLs.
        Properties compilers = Group(Versions(), "Compilers", "asm", "asm.exe");
        compilers["clw"] = clw;
        IReadOnlySections sections = new WinOptions().Section("Versions").Sections[""].Sections;
        Assert.Equal(new[] { "Redirection Macros", name, "paths" }, sections.ToArray());
        Assert.Equal("asm.exe", sections[name].Entries["asm"].Value(false));
    }

    [Fact]
    public void Type32DefaultsAreWrittenBackButKeptWhenStored()
    {
        // With no stored group, opening Type32 writes its defaults in the order signed, unsigned,
        // handle, bool; the read by SIGNED shows that names match regardless of case.
        PropertyService.Remove("Type32");
        new WinOptions().Section("Type32");
        Properties stored = PropertyService.Get<Properties>("Type32", null);
        Assert.Equal(new[] { "signed", "unsigned", "handle", "bool" }, stored.Elements);
        Assert.Equal("long", new WinOptions().Section("Type32").Entries["SIGNED"].Value(false));

        // On later reads, a stored value takes precedence over the default.
        stored["signed"] = "short";
        Assert.Equal("short", new WinOptions().Section("Type32").Entries["SIGNED"].Value(false));
    }

    [Fact]
    public void IsStringAndValueLParseTheText()
    {
        Group(null, "Numbers", "n", "-12", "big", "5000000000", "t", "TRUE", "yes", "yes", "u", "4000000000");
        IReadOnlyEntries entries = new WinOptions().Section("Numbers").Entries;
        // IsString is false for numeric text, even 5000000000; TRUE counts as a string yet reads
        // as 1, while yes reads as 0.
        Assert.False(entries["n"].IsString);
        Assert.Equal(-12, entries["n"].ValueL);
        Assert.False(entries["big"].IsString);
        Assert.True(entries["t"].IsString);
        Assert.Equal(1, entries["t"].ValueL);
        Assert.Equal(0, entries["yes"].ValueL);
        Assert.Equal(4000000000u, entries["u"].ValueUL);
    }

    [Fact]
    public void UnknownSectionIsNullUntilCreated()
    {
        WinOptions options = new WinOptions();
        // Section returns null for a group absent from the store instead of creating it.
        Assert.Null(options.Section("Unknown"));

        options.CreateSection("Unknown").CreateEntry("k").Store("v", false);
        Assert.Equal("v", options.Section("Unknown").Entries["k"].Value(false));
        options.RemoveSection("Unknown");
        Assert.Null(options.Section("Unknown"));
    }

    [Fact]
    public void EntriesAndSectionsAreRemovedApart()
    {
        Properties stored = Group(null, "Both", "a", "1", "b", "2");
        Group(stored, "Sub", "c", "3");
        Group(stored, "My Sub_1");
        IWinOptionSection section = new WinOptions().Section("Both");
        // RemoveSection leaves a plain value such as a untouched, and RemoveSections drops only
        // child groups, keeping a and b.
        section.RemoveSection("a");
        section.RemoveSection("My Sub_1");
        Assert.Equal(new[] { "a", "b", "Sub" }, stored.Elements);
        section.RemoveSections();
        Assert.Equal(new[] { "a", "b" }, stored.Elements);
    }
}
