// The job "build a file class from an XML structure": FileGenerator.NewFile as the dictionary calls
// it, the record stored into the file's buffer and retrieved into the record of a fresh file.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Clarion;
using Clarion.Dct;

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
        CFile file = FileGenerator.NewFile(xml);
        CGroup record = file.__CLA_GetRecord();
        Console.WriteLine("file {0} {1}", file.GetType().Name, Attributes(file.GetType()));
        Walk(record.GetType(), null, "");
        foreach (CKey key in file.Keys)
            Console.WriteLine("key {0} {1}", key.Index, NameOf(file, key));
        foreach (CMemo memo in file.Memos)
            Console.WriteLine("{0} {1} {2}", (memo is CBlob && ((CBlob)memo).IsBlob) ? "blob" : "memo", memo.Index, NameOf(file, memo));

        for (int i = 1; i < args.Length; i++)
            Assign(record, args[i]);
        file.__CLA_Store(file.RecordBuffer);
        byte[] bytes = file.RecordBuffer.Bytes;
        Console.WriteLine("buffer ({0} bytes):", bytes.Length);
        for (int line = 0; line < bytes.Length; line += 16)
        {
            byte[] part = bytes.Skip(line).Take(16).ToArray();
            Console.WriteLine("  {0:x4}  {1,-47}  {2}", line, BitConverter.ToString(part).Replace('-', ' '),
                new string(part.Select(b => b >= 32 && b < 127 ? (char)b : '.').ToArray()));
        }
        CFile fresh = FileGenerator.NewFile(xml);
        fresh.__CLA_Retrieve(file.RecordBuffer);
        Console.WriteLine("retrieved into a fresh record:");
        Walk(fresh.__CLA_GetRecord().GetType(), fresh.__CLA_GetRecord(), "");
        return 0;
    }

    // Prints the fields of a group type in the order of its field-name table (obj null), or the
    // values of a group object.
    static void Walk(Type group, object obj, string path)
    {
        foreach (string fieldName in (string[])group.GetField("__CLA____FldNames").GetValue(null))
        {
            FieldInfo field = group.GetField(fieldName);
            string label = path + fieldName.Replace("__CLA_CVar_", "");
            Type element = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
            bool isGroup = typeof(CGroup).IsAssignableFrom(element);
            if (obj == null)
            {
                Console.WriteLine("  {0,-18} {1,-12} {2}", label, isGroup ? (field.FieldType.IsArray ? "GROUP[]" : "GROUP") : field.FieldType.Name, Attributes(field));
                if (isGroup)
                    Walk(element, null, label + ".");
                continue;
            }
            object value = field.GetValue(obj);
            Array array = value as Array;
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
        return string.Join(" ", member.GetCustomAttributes(false).Select(a => a.GetType().Name.Replace("Attribute", "")
            + (a is ClaAttribute ? "(" + Show(((ClaAttribute)a).Value) + ")" : "")));
    }

    static string Show(object value)
    {
        if (value is string || value is ClaString)
            return "'" + value + "'";
        if (value is int[])
            return string.Join(",", (int[])value);
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    static string NameOf(CFile file, object item)
    {
        return file.GetType().GetFields().First(f => f.GetValue(file) == item).Name;
    }

    // field=value, the field named by labels: Group.Label, and Label[n] for element n (from 1).
    static void Assign(object obj, string assignment)
    {
        int equals = assignment.IndexOf('=');
        string[] path = assignment.Substring(0, equals).Split('.');
        string text = assignment.Substring(equals + 1);
        for (int i = 0; i < path.Length; i++)
        {
            string[] parts = path[i].TrimEnd(']').Split('[');
            BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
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
