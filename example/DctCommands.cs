// The jobs of ClarionDct: a file class from an XML structure (FileGenerator.NewFile as the dictionary calls
// it, the record stored into the file's buffer and retrieved into the record of a fresh file) or
// from the engine's file block; a dictionary opened or created (Win32Dictionary), where the
// dictionary editor would add a file or change a field the host calls the engine's entry.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Clarion;
using Clarion.Dct;
using static Applet;

/// <summary>
/// Commands return 0 on success, 1 when the work fails, and 2 for wrong usage.
/// </summary>
static class DctCommands
{
    public static int NewFile(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: newfile <structure.xml> [field=value ...]   (field: Label, Group.Label, Label[n])");
            return 2;
        }
        string xml = File.ReadAllText(args[0]);
        // The XML is read once and captured by the lambda. The printed file and the fresh copy are
        // therefore built from the same text.
        return Print(FileGenerator.NewFile(xml), () => FileGenerator.NewFile(xml), args.Skip(1));
    }

    // Prints the fields, keys and memos of a file class, stores the assignments into its buffer
    // and retrieves the buffer into another file of the class that fresh makes.
    static int Print(CFile file, Func<CFile> fresh, IEnumerable<string> assignments)
    {
        CGroup record = file.__CLA_GetRecord();
        Console.WriteLine("file {0} {1}", file.GetType().Name, Attributes(file.GetType()));
        Walk(record.GetType(), null, "");
        foreach (CKey key in file.Keys)
            Console.WriteLine("key {0} {1}", key.Index, NameOf(file, key));
        foreach (CMemo memo in file.Memos)
            Console.WriteLine("{0} {1} {2}", (memo is CBlob && ((CBlob)memo).IsBlob) ? "blob" : "memo", memo.Index, NameOf(file, memo));

        foreach (string assignment in assignments)
            Assign(record, assignment);
        // Store copies the record, assignments included, into RecordBuffer. It must run after the
        // assignments or the buffer would miss them.
        file.__CLA_Store(file.RecordBuffer);
        byte[] bytes = file.RecordBuffer.Bytes;
        Console.WriteLine("buffer ({0} bytes):", bytes.Length);
        // Prints 16 bytes per line: a 4-digit hex offset, hex pairs padded to 47 characters (16 ×
        // 3 − 1), then bytes 32 to 126 as text with '.' for the rest. For example, a 20-byte
        // buffer prints a line at 0000 and a line at 0010 holding 4 bytes.
        for (int line = 0; line < bytes.Length; line += 16)
        {
            byte[] part = bytes.Skip(line).Take(16).ToArray();
            Console.WriteLine("  {0:x4}  {1,-47}  {2}", line, BitConverter.ToString(part).Replace('-', ' '),
                new string(part.Select(b => b >= 32 && b < 127 ? (char)b : '.').ToArray()));
        }
        // other is a separate instance, so every value printed below comes only from the buffer
        // through Retrieve.
        CFile other = fresh();
        other.__CLA_Retrieve(file.RecordBuffer);
        Console.WriteLine("retrieved into a fresh record:");
        Walk(other.__CLA_GetRecord().GetType(), other.__CLA_GetRecord(), "");
        return 0;
    }

    // Where the dictionary editor would: the engine's entries (stubs/native/dct.cpp), the error or null.

    static Win32Dictionary Open(string path, string user)
    {
        string message = null;
        // The "" and "1.0" arguments are passed as they stand. When Create returns null, the
        // reason arrives through message.
        Win32Dictionary dictionary = Win32Dictionary.Create(path, user, "", "1.0", ref message);
        if (dictionary == null)
            Console.Error.WriteLine(message);
        else
            dictionary.DictionaryCausedWarning += (sender, e) => Console.WriteLine("warning {0}: {1}: {2}", e.Item, e.Changed, e.Reason);
        return dictionary;
    }

    static int Done(IntPtr error)
    {
        // A zero pointer means success: nothing is printed and 0 is returned. Otherwise the ANSI
        // text at the pointer is printed with a newline and 1 is returned.
        Console.Error.Write((error == IntPtr.Zero) ? "" : Marshal.PtrToStringAnsi(error) + "\n");
        return (error == IntPtr.Zero) ? 0 : 1;
    }

    static bool Usage(bool wrong, string usage)
    {
        if (wrong)
            Console.Error.WriteLine("usage: " + usage);
        // Returns the same flag it was given, so callers can write if (Usage(...)) return 2.
        return wrong;
    }

    public static int DctCreate(string[] args)
    {
        if (Usage(args.Length != 2, "dct-create <dictionary> <file description>"))
            return 2;
        using (Win32Dictionary dictionary = Open(args[0], ""))
        {
            // Short-circuiting means DctAddFile is not called when Open failed. A using block on a
            // null resource skips Dispose.
            if (dictionary == null || Done(DctAddFile(args[0], File.ReadAllText(args[1]))) != 0)
                return 1;
        }
        Console.WriteLine("added the file of {0} to {1}", args[1], args[0]);
        return 0;
    }

    public static int DctSync(string[] args)
    {
        // Accepts exactly 2 arguments or 5 and more; 3 or 4 arguments print the usage. For
        // example, "d u f" has 3 arguments and is rejected.
        if (Usage(args.Length != 2 && args.Length < 5, "dct-sync <dictionary> <user> [<file> <field> attribute=value ...]"))
            return 2;
        using (Win32Dictionary dictionary = Open(args[0], args[1]))
        {
            // A field is changed only when a file is given. The attribute=value arguments are
            // passed to DctChangeField as one space-separated string.
            if (dictionary == null || (args.Length > 2 && Done(DctChangeField(args[0], args[2], args[3], string.Join(" ", args.Skip(4)))) != 0))
                return 1;
            List<KeyValuePair<Guid, Guid>> changed;
            // Each pair is printed as its key followed by "of file" and its value, then the count
            // of pairs.
            dictionary.SetupSynchronise(out changed);
            foreach (KeyValuePair<Guid, Guid> pair in changed)
                Console.WriteLine("changed {0} of file {1}", pair.Key, pair.Value);
            Console.WriteLine("{0} changed since {1}'s last synchronise", changed.Count, args[1]);
        }
        return 0;
    }

    public static int DctFile(string[] args)
    {
        if (Usage(args.Length < 2, "dct-file <dictionary> <file> [field=value ...]"))
            return 2;
        FileGenerator generator = new FileGenerator();
        CFile file = generator.FromDictionary(args[0], args[1]);
        if (file == null)
        {
            // A null file is explained as a cancellation when UserCancelled is set, and as a file
            // not found otherwise.
            Console.Error.WriteLine(generator.UserCancelled ? "cancelled" : "no file " + args[1] + " in " + args[0]);
            return 1;
        }
        // The same generator and arguments build the fresh file that the buffer is retrieved into.
        return Print(file, () => generator.FromDictionary(args[0], args[1]), args.Skip(2));
    }

    // Prints the fields of a group type in the order of its field-name table (obj null), or the
    // values of a group object.
    static void Walk(Type group, object obj, string path)
    {
        // The static name table fixes the order of the fields. Each name is then looked up as a
        // public field of the group type.
        foreach (string fieldName in (string[])group.GetField("__CLA____FldNames").GetValue(null))
        {
            FieldInfo field = group.GetField(fieldName);
            string label = path + fieldName.Replace("__CLA_CVar_", "");
            Type element = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
            bool isGroup = typeof(CGroup).IsAssignableFrom(element);
            if (obj == null)
            {
                // In type mode a nested group is shown as GROUP or GROUP[] and walked with
                // "label." as its prefix, so nested labels read Group.Label.
                Console.WriteLine("  {0,-18} {1,-12} {2}", label, isGroup ? (field.FieldType.IsArray ? "GROUP[]" : "GROUP") : field.FieldType.Name, Attributes(field));
                if (isGroup)
                    Walk(element, null, label + ".");
                continue;
            }
            object value = field.GetValue(obj);
            Array array = value as Array;
            // A field that is not an array runs the loop once. Array elements are numbered from 1,
            // so a 3-element field Items prints Items[1] to Items[3].
            for (int i = 0; i < (array == null ? 1 : array.Length); i++)
            {
                object item = (array == null) ? value : array.GetValue(i);
                string itemPath = (array == null) ? label : label + "[" + (i + 1) + "]";
                if (isGroup)
                    Walk(element, item, itemPath + ".");
                else
                    Console.WriteLine("  {0,-18} {1}", itemPath, Show(item));
            }
        }
    }

    static string Attributes(MemberInfo member)
    {
        // Each attribute is shown by its class name without "Attribute". A ClaAttribute also shows
        // its Value in parentheses, formatted by Show.
        return string.Join(" ", member.GetCustomAttributes(false).Select(a => a.GetType().Name.Replace("Attribute", "")
            + (a is ClaAttribute ? "(" + Show(((ClaAttribute)a).Value) + ")" : "")));
    }

    static string Show(object value)
    {
        // Text values are quoted, int arrays are joined with commas, and anything else is
        // formatted with the invariant culture.
        if (value is string || value is ClaString)
            return "'" + value + "'";
        if (value is int[])
            return string.Join(",", (int[])value);
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    static string NameOf(CFile file, object item)
    {
        // Returns the name of the first field of the file that holds this very object. First
        // throws InvalidOperationException when no field matches.
        return file.GetType().GetFields().First(f => f.GetValue(file) == item).Name;
    }

    // field=value, the field named by labels: Group.Label, and Label[n] for element n (from 1).
    static void Assign(object obj, string assignment)
    {
        // Without an '=' IndexOf returns -1 and the Substring call throws
        // ArgumentOutOfRangeException.
        int equals = assignment.IndexOf('=');
        string[] path = assignment.Substring(0, equals).Split('.');
        string text = assignment.Substring(equals + 1);
        // Every segment except the last moves obj down one level. For example, "Addr.Lines[2]=x"
        // enters Addr, then splits the last segment into "Lines" and "2" and sets element index 1.
        for (int i = 0; i < path.Length; i++)
        {
            string[] parts = path[i].TrimEnd(']').Split('[');
            BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            // The name is tried as written and then with the "__CLA_CVar_" prefix, ignoring case
            // both times.
            FieldInfo field = obj.GetType().GetField(parts[0], flags) ?? obj.GetType().GetField("__CLA_CVar_" + parts[0], flags);
            if (field == null)
                throw new ArgumentException("no field " + path[i] + " in " + assignment);
            object value = field.GetValue(obj);
            Array array = value as Array;
            int index = (parts.Length > 1) ? int.Parse(parts[1]) - 1 : 0;
            if (i < path.Length - 1)
                obj = (array != null) ? array.GetValue(index) : value;
            else if (array != null)
                array.SetValue(Parse(array.GetValue(index), text), index);
            else
                field.SetValue(obj, Parse(value, text));
        }
    }

    /// <summary>
    /// ClaString and ClaDecimal are updated in place, while ClaDate and ClaTime are built new.
    /// Anything else goes through Convert.ChangeType with the invariant culture. The result is
    /// always returned so the caller can store it back.
    /// </summary>
    static object Parse(object current, string text)
    {
        CultureInfo invariant = CultureInfo.InvariantCulture;
        if (current is ClaString)
        {
            ((ClaString)current).Value = text;
            return current;
        }
        if (current is ClaDecimal)
        {
            ClaDecimal d = (ClaDecimal)current;
            d.Value = decimal.Parse(text, invariant);
            return d;
        }
        if (current is ClaDate)
            return new ClaDate { Value = DateTime.Parse(text, invariant) };
        if (current is ClaTime)
            return new ClaTime { Value = TimeSpan.Parse(text, invariant) };
        return Convert.ChangeType(text, current.GetType(), invariant);
    }
}
