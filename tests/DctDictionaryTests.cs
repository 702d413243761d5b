/*
 * Makes a fresh dictionary file per test in a shared temporary folder and fills it through
 * DctAddFile. The description is line-based: file, field, group, memo, blob, key and end lines
 * with key=value attributes. Each dictionary is then read back through Win32Dictionary or
 * FileGenerator. Synchronisation tests compare the change pairs reported to each user. Class
 * generation is checked by reducing two generated file classes to one text layout each and
 * comparing them. Engine loading failures are provoked in separate application domains over a copy
 * of the output folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Clarion;
using Clarion.Dct;
using Xunit;
using static Applet;

// The dictionary jobs of ClarionDct over the native dictionary engine stand-in, joined as the example host
// joins them; where the dictionary editor would add a file or change a field, the test calls the
// engine's entry.
public class DctDictionaryTests
{
    static readonly string Folder = Path.Combine(Path.GetTempPath(), "dct-tests");

    /// <summary>
    /// The folder is emptied once per run, so files left by an earlier run cannot be opened by
    /// mistake; every dictionary gets a new Guid name inside it.
    /// </summary>
    static DctDictionaryTests()
    {
        if (Directory.Exists(Folder))
            Directory.Delete(Folder, true);
        Directory.CreateDirectory(Folder);
    }

    static string NewDictionary(string description)
    {
        string path = Path.Combine(Folder, Guid.NewGuid() + ".dct"), message = null;
        // The file is added while the new dictionary is open; DctAddFile gives IntPtr.Zero on
        // success, and anything else fails the test.
        using (Win32Dictionary dictionary = Win32Dictionary.Create(path, "1.0", ref message))
            Assert.Equal(IntPtr.Zero, DctAddFile(path, description));
        return path;
    }

    static List<KeyValuePair<Guid, Guid>> Synchronise(Win32Dictionary dictionary)
    {
        List<KeyValuePair<Guid, Guid>> changed;
        // The list holds one pair per change not yet reported to this dictionary's user; see the
        // reopened-dictionary test.
        dictionary.SetupSynchronise(out changed);
        return changed;
    }

    /// <summary>
    /// Finds the public field whose value is that very object, so generated keys and memos can be
    /// checked by the name their field got.
    /// </summary>
    static string Name(CFile file, object item) { return file.GetType().GetFields().First(f => f.GetValue(file) == item).Name; }

    // The fields of a class, their types, attributes and nested groups, and the stored cleared record.
    static string Layout(Type type)
    {
        // Each field gives its name, its type name and its attribute values: a ClaAttribute's
        // Value, otherwise the attribute's type name, with int arrays joined by commas. Group
        // types, also as array elements, recurse inside braces. Two classes give equal text only
        // if fields, types, attributes and nesting all match.
        return string.Join(";", type.GetFields().Select(f =>
        {
            Type element = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
            object[] values = f.GetCustomAttributes(false).Select(a => a is ClaAttribute ? ((ClaAttribute)a).Value : a.GetType().Name).ToArray();
            return f.Name + " " + f.FieldType.Name + " " + string.Join(",", values.Select(v => v is int[] ? string.Join(",", (int[])v) : v))
                + (typeof(CGroup).IsAssignableFrom(element) ? "{" + Layout(element) + "}" : "");
        }));
    }

    static string Layout(CFile file)
    {
        // Storing first puts the cleared record into the buffer, so the byte dump compares initial
        // contents rather than whatever the buffer held.
        file.__CLA_Store(file.RecordBuffer);
        return Layout(file.GetType()) + Layout(file.__CLA_GetRecord().GetType()) + BitConverter.ToString(file.RecordBuffer.Bytes);
    }

    [Fact]
    public void ReopenedDictionaryReportsEachChangeOnceToEachUser()
    {
        string path = NewDictionary("file F prefix=P\nfield A type=LONG\nfield B type=STRING size=4\nmemo M\nend\n"), message = null;
        List<DictionaryWarningEventArgs> warnings = new List<DictionaryWarningEventArgs>();
        List<KeyValuePair<Guid, Guid>> all;
        using (Win32Dictionary ann = Win32Dictionary.Create(path, "ann", "", "1.0", ref message))
        {
            ann.DictionaryCausedWarning += (sender, e) => warnings.Add(e);
            all = Synchronise(ann);
            // Three items give three distinct keys, all paired with one value; they come in the
            // order A, B, M, so all[1] belongs to B.
            Assert.Equal(3, all.Select(p => p.Key).Distinct().Count());
            Assert.Single(all.Select(p => p.Value).Distinct());
            // A second call by the same user reports nothing new.
            Assert.Empty(Synchronise(ann));
            Assert.Equal(IntPtr.Zero, DctChangeField(path, "F", "B", "size=2"));
            // Changing B reports exactly its pair again, and the DictionaryCausedWarning handler
            // gets one warning naming B's key.
            Assert.Equal(all[1], Assert.Single(Synchronise(ann)));
            Assert.Equal(all[1].Key, Assert.Single(warnings).Item);
            // Opening the dictionary has made its folder the current directory.
            Assert.Equal(Path.GetDirectoryName(path), Directory.GetCurrentDirectory());
        }
        using (Win32Dictionary bob = Win32Dictionary.Create(path, "bob", "", "1.0", ref message))
            Assert.Equal(all, Synchronise(bob));
    }

    [Fact]
    public void FileClassFromTheEnginesBlockMatchesTheOneFromTheSameXml()
    {
        // Describes the same file as the XML below: group...end lines become nested GROUP fields
        // and dim becomes dim1. The lower-case "cust" asked for below still finds Cust.
        string path = NewDictionary("file Cust prefix=C name=c.dat\nfield Id type=LONG picture=@n_6\nfield Nm type=STRING size=5 name=Nm2\n"
            + "group G\nfield S type=CSTRING size=4\nfield P type=PSTRING size=3\nend\ngroup O over=Nm\nfield A type=STRING size=2\nend\n"
            + "field D type=DECIMAL size=7 places=2 dim=2\nfield T type=TIME\nend\n");
        string xml = "<File compatible='1' prefix='C' name='c.dat'><Field compatible='1' label='Id' type='LONG' picture='@n_6'/>"
            + "<Field compatible='1' label='Nm' type='STRING' size='5' name='Nm2'/><Field compatible='1' label='G' type='GROUP'>"
            + "<Field compatible='1' label='S' type='CSTRING' size='4'/><Field compatible='1' label='P' type='PSTRING' size='3'/></Field>"
            + "<Field compatible='1' label='O' type='GROUP' over='Nm'><Field compatible='1' label='A' type='STRING' size='2'/></Field>"
            + "<Field compatible='1' label='D' type='DECIMAL' size='7' places='2' dim1='2'/><Field compatible='1' label='T' type='TIME'/></File>";
        Assert.Equal(Layout(FileGenerator.NewFile(xml)), Layout(new FileGenerator().FromDictionary(path, "cust")));
    }

    [Fact]
    public void KeysAndMemosTakeTheirNameElseTheirLabelAndOnlyBlobsAreBlobs()
    {
        string path = NewDictionary("file F prefix=P\nfield A type=LONG\nmemo M1 name=P:Notes\nblob M2\nkey K1\nkey K2 name=P:ByA\nend\n");
        CFile file = new FileGenerator().FromDictionary(path, "F");
        // A name's part after the prefix and colon becomes the field name, otherwise the label is
        // used: K1 has no name, and K2's P:ByA gives ByA; memo M1's P:Notes likewise gives Notes.
        Assert.Equal(new[] { "K1", "ByA" }, file.Keys.Select(k => Name(file, k)));
        Assert.Equal(new[] { "Notes", "M2" }, file.Memos.Select(m => Name(file, m)));
        Assert.IsType<CMemo>(file.Memos[0]);
        // Only the blob line yields a CBlob with IsBlob set; the memo line yields a plain CMemo.
        Assert.True(Assert.IsType<CBlob>(file.Memos[1]).IsBlob);
    }

    [Fact]
    public void OnlyTheCancelledCodeSaysTheUserCancelled()
    {
        string path = NewDictionary("file F\nfield A type=LONG\nend\n");
        FileGenerator generator = new FileGenerator();
        // An empty file name counts as cancelled. The flag is set anew on every call, so a later
        // success clears it, and an unknown file G gives null without setting it.
        Assert.Null(generator.FromDictionary(path, ""));
        Assert.True(generator.UserCancelled);
        Assert.NotNull(generator.FromDictionary(path, "F"));
        Assert.False(generator.UserCancelled);
        Assert.Null(generator.FromDictionary(path, "G"));
        Assert.False(generator.UserCancelled);
    }

    [Fact]
    public void AMissingDictionaryGivesNullAndTheEnginesMessage()
    {
        string path = Path.Combine(Folder, "missing", "x.dct"), message = null;
        Assert.Null(Win32Dictionary.Create(path, "1.0", ref message));
        // The engine's reason comes back through message, and Create itself gives null rather than
        // throwing.
        Assert.Contains("cannot create " + path, message);
        Assert.Null(new FileGenerator().FromDictionary(path, "F"));
    }

    [Fact]
    public void AnEngineThatCannotBeLoadedOrLacksTheFactoryGivesItsException()
    {
        // With no engine library the test expects DictionaryAppletFailedException; with another
        // library in its place it expects DictionaryLoaderFailedException.
        Assert.Equal(typeof(DictionaryAppletFailedException).Name, CreateIn(null));
        Assert.Equal(typeof(DictionaryLoaderFailedException).Name, CreateIn("libwin32.so"));
    }

    // Creates a dictionary in a new domain over a copy of this folder, with no engine or with
    // another library as the engine; gives the name of the exception.
    static string CreateIn(string engine)
    {
        string bin = AppDomain.CurrentDomain.BaseDirectory, copy = Directory.CreateDirectory(Path.Combine(Folder, Guid.NewGuid().ToString())).FullName;
        // Leaves the engine library out, so with engine null the new domain has none to load.
        foreach (string file in Directory.GetFiles(bin).Where(f => Path.GetFileName(f) != "ClaDCT90.dll"))
            File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
        if (engine != null)
            File.Copy(Path.Combine(bin, engine), Path.Combine(copy, "ClaDCT90.dll"));
        AppDomain domain = AppDomain.CreateDomain("engine", null, new AppDomainSetup { ApplicationBase = copy });
        // Runs Probe.Create inside the new domain; only its exception's type name comes back, as a
        // string in the domain's data.
        domain.DoCallBack(Probe.Create);
        string result = (string)domain.GetData("exception");
        AppDomain.Unload(domain);
        // The result is null when Create raised nothing, since no data was set.
        return result;
    }

    // Apart from the test class, whose type initializer would empty the folder.
    static class Probe
    {
        public static void Create()
        {
            string message = null;
            try
            {
                // A relative path in the new domain; only whether and what it throws matters here.
                Win32Dictionary.Create("x.dct", "1.0", ref message);
            }
            catch (Exception e)
            {
                // Stored on the domain so CreateIn can read it after the callback returns.
                AppDomain.CurrentDomain.SetData("exception", e.GetType().Name);
            }
        }
    }
}
