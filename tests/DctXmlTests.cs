/*
 * Builds file classes from XML structure descriptions with FileGenerator.NewFile and checks the
 * generated types: field types and attributes, external names, overlays, arrays, nested groups,
 * keys, memos and version checks. Values are written into a generated record through reflection
 * and stored into the file's record buffer. They are then retrieved into a new file made from the
 * same XML, so a match shows the bytes alone carry each value. Byte offsets are asserted directly
 * to pin down the layout: in these cases fields lie packed with no gaps, and integers are
 * little-endian.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Clarion;
using Clarion.Dct;
using Xunit;

public class DctXmlTests
{
    /// <summary>
    /// Every element gets compatible='1', the only version NewFile accepts.
    /// </summary>
    static string F(string attributes) { return "<Field compatible='1' " + attributes + "/>"; }
    static string G(string attributes, string fields) { return "<Field compatible='1' type='GROUP' " + attributes + ">" + fields + "</Field>"; }
    /// <summary>
    /// root is inserted right after the compatible attribute, so it must begin with a space.
    /// </summary>
    static string Xml(string body, string root = "") { return "<File compatible='1'" + root + ">" + body + "</File>"; }
    /// <summary>
    /// Group fields are generated under the label prefixed with __CLA_CVar_, so a plain lookup
    /// falls back to that name.
    /// </summary>
    static FieldInfo Fld(object group, string label) { return group.GetType().GetField(label) ?? group.GetType().GetField("__CLA_CVar_" + label); }
    static object Get(object group, string label) { return Fld(group, label).GetValue(group); }
    static void Set(object group, string label, object value) { Fld(group, label).SetValue(group, value); }
    /// <summary>
    /// Invariant culture keeps the text of decimals and reals independent of the machine's
    /// settings.
    /// </summary>
    static string Text(object group, string label) { return Convert.ToString(Get(group, label), CultureInfo.InvariantCulture); }
    static object Attr<T>(MemberInfo member)
    {
        // Gives the Value of the first attribute of type T, or null when the member has none.
        ClaAttribute attribute = (ClaAttribute)member.GetCustomAttributes(typeof(T), false).FirstOrDefault();
        return (attribute == null) ? null : attribute.Value;
    }

    // Stores the file's record into its buffer and retrieves the buffer into the record of a fresh file.
    static CGroup StoreAndRetrieve(string xml, CFile file)
    {
        file.__CLA_Store(file.RecordBuffer);
        // A separate file made from the same XML shares no objects with the first, so only the
        // buffer links them.
        CFile fresh = FileGenerator.NewFile(xml);
        fresh.__CLA_Retrieve(file.RecordBuffer);
        return fresh.__CLA_GetRecord();
    }

    [Fact]
    public void RecordOfEveryTypeComesBackFromTheBuffer()
    {
        // Extras such as "' size='9' places='2" close the type attribute and add size and places,
        // since F wraps it in single quotes.
        string[] types = { "BYTE", "SHORT", "USHORT", "DATE", "TIME", "LONG", "ULONG", "SREAL", "REAL",
            "DECIMAL' size='9' places='2", "PDECIMAL' size='7' places='3", "BFLOAT4", "BFLOAT8", "STRING' size='6", "CSTRING' size='6", "PSTRING' size='6" };
        string xml = Xml(string.Concat(types.Select((t, i) => F("label='F" + i + "' type='" + t + "'"))));
        CFile file = FileGenerator.NewFile(xml);
        CGroup record = file.__CLA_GetRecord();
        // One value per entry in types, in the same order. Each is boxed as the field's exact
        // type, for example a byte for BYTE, because reflection's SetValue does not convert.
        object[] values = { (byte)200, (short)-2, (ushort)60000, new ClaDate { Value = new DateTime(2024, 3, 1) },
            new ClaTime { Value = new TimeSpan(0, 13, 45, 10, 500) }, -70000, 4000000000u, 1.5f, -2.25, -1234567.89m, 1234.567m, -0.375, 12345.678, "abc", "abc", "abc" };
        for (int i = 0; i < values.Length; i++)
        {
            object value = values[i], field = Get(record, "F" + i);
            // String fields are objects set through Value, so the instance the record made is
            // kept.
            if (field is ClaString)
                ((ClaString)field).Value = (string)value;
            else
            {
                if (field is ClaDecimal)
                {
                    // The record's decimal instance is kept and only its value set, so its size
                    // and places stay; it is then written back.
                    ClaDecimal d = (ClaDecimal)field;
                    d.Value = (decimal)value;
                    value = d;
                }
                Set(record, "F" + i, value);
            }
        }

        CGroup fresh = StoreAndRetrieve(xml, file);
        for (int i = 0; i < types.Length; i++)
            Assert.Equal(Text(record, "F" + i), Text(fresh, "F" + i));
        // DECIMAL and PDECIMAL are told apart by their ClaType, ecsUdec and ecsPdec.
        Assert.Equal(EClaType.ecsUdec, Attr<ClaTypeAttribute>(Fld(record, "F9")));
        Assert.Equal(EClaType.ecsPdec, Attr<ClaTypeAttribute>(Fld(record, "F10")));
    }

    [Fact]
    public void PrefixComesFromTheRootAndExternalNamesFromNameAttributes()
    {
        string body = F("label='Id' type='LONG'") + F("label='Nm' type='STRING' size='5' name='CustName'") + G("label='Adr'", F("label='City' type='STRING' size='4'"))
            + "<Key label='K' name='CUS:ByName' compatible='1'/>";
        CFile file = FileGenerator.NewFile(Xml(body, " prefix='CUS' name='cust.tps'"));
        CGroup record = file.__CLA_GetRecord();
        // The root's prefix and name go onto the file type itself.
        Assert.Equal("CUS", Attr<PreAttribute>(file.GetType()));
        Assert.Equal("cust.tps", Attr<NameAttribute>(file.GetType()));
        Assert.Equal("CustName", Attr<NameAttribute>(Fld(record, "Nm")));
        // Only fields with a name attribute get a NameAttribute.
        Assert.Null(Attr<NameAttribute>(Fld(record, "Id")));
        // The record type's static table maps field index to external name: Nm is index 1 after
        // Id, and Id, having no name, has no entry.
        Hashtable extNames = (Hashtable)record.GetType().GetField("__CLA____FldExtNames").GetValue(null);
        Assert.Equal(new object[] { 1 }, extNames.Keys.Cast<object>());
        Assert.Equal("CustName", extNames[1]);
        // With prefix CUS, the key's "CUS:" is dropped to make its field name.
        Assert.NotNull(file.GetType().GetField("ByName"));

        CFile plain = FileGenerator.NewFile(Xml(body));
        Assert.Null(Attr<PreAttribute>(plain.GetType()));
        // Without a prefix the key's name stays whole, colon included.
        Assert.NotNull(plain.GetType().GetField("CUS:ByName"));

        // A declaration and a comment before the root are skipped.
        CFile declared = FileGenerator.NewFile("<?xml version='1.0'?><!-- customers -->" + Xml(body, " prefix='CUS'"));
        Assert.Equal("CUS", Attr<PreAttribute>(declared.GetType()));
        Assert.Equal("CustName", Attr<NameAttribute>(Fld(declared.__CLA_GetRecord(), "Nm")));
        Assert.NotNull(declared.GetType().GetField("ByName"));
    }

    [Fact]
    public void OverlayLiesOverTheNamedFieldAndTakesNoRoom()
    {
        string xml = Xml(F("label='A' type='LONG'") + F("label='Phone' type='STRING' size='10'")
            + G("label='Parts' over='Phone'", F("label='Area' type='STRING' size='3'") + F("label='Num' type='STRING' size='7'"))
            + F("label='AView' type='LONG' over='A'") + F("label='After' type='SHORT'"));
        CFile file = FileGenerator.NewFile(xml);
        CGroup record = file.__CLA_GetRecord();
        // Offsets count back from the position reached so far. Phone ends at 14, after A's 4 bytes
        // and its own 10, so Parts over Phone lies 10 back. Parts takes no room, so AView over A,
        // which starts at 0, lies 14 back.
        Assert.Equal(-10, Attr<ClaOffsetAttribute>(Fld(record, "Parts")));
        Assert.Equal(-14, Attr<ClaOffsetAttribute>(Fld(record, "AView")));
        CGroup parts = (CGroup)Get(record, "Parts");
        ((ClaString)Get(parts, "Area")).Value = "555";
        ((ClaString)Get(parts, "Num")).Value = "0123456";
        Set(record, "A", 1);
        // AView shares A's four bytes and is set last, so the stored and retrieved A holds 99, not
        // 1.
        Set(record, "AView", 99);
        Set(record, "After", (short)7);

        CGroup fresh = StoreAndRetrieve(xml, file);
        byte[] bytes = file.RecordBuffer.Bytes;
        // A's 4 bytes plus Phone's 10 plus After's 2 make 16; the overlays add nothing.
        Assert.Equal(16, bytes.Length);
        // Area and Num fill Phone's bytes 4 to 13 through the overlay.
        Assert.Equal("5550123456", Encoding.ASCII.GetString(bytes, 4, 10));
        Assert.Equal(7, BitConverter.ToInt16(bytes, 14));
        Assert.Equal("5550123456", Text(fresh, "Phone"));
        Assert.Equal(99, Get(fresh, "A"));
    }

    [Fact]
    public void DimensionedFieldsAreArraysStoredElementAfterElement()
    {
        string xml = Xml(F("label='N' type='SHORT' dim1='3'") + G("label='Lines' dim1='2'", F("label='Qty' type='LONG'") + F("label='Code' type='STRING' size='2'"))
            + F("label='End' type='BYTE'"));
        CFile file = FileGenerator.NewFile(xml);
        CGroup record = file.__CLA_GetRecord();
        // dim1 gives the array length, recorded in ArrDims.
        Assert.Equal(new[] { 3 }, Attr<ArrDimsAttribute>(Fld(record, "N")));
        short[] n = (short[])Get(record, "N");
        n[0] = 1;
        n[2] = 3;
        Array lines = (Array)Get(record, "Lines");
        // Each group element is its own instance.
        Assert.NotSame(lines.GetValue(0), lines.GetValue(1));
        Set(lines.GetValue(1), "Qty", 5);
        ((ClaString)Get(lines.GetValue(1), "Code")).Value = "ab";
        Set(record, "End", (byte)9);

        CGroup fresh = StoreAndRetrieve(xml, file);
        byte[] bytes = file.RecordBuffer.Bytes;
        // N's three shorts fill bytes 0 to 5, so N[2] sits at 4. Lines follows at 6 with 6-byte
        // elements (LONG 4 plus STRING 2), putting Lines[1].Qty at 12, its Code at 16 and End at
        // 18.
        Assert.Equal(3, BitConverter.ToInt16(bytes, 4));
        Assert.Equal(5, BitConverter.ToInt32(bytes, 12));
        Assert.Equal("ab", Encoding.ASCII.GetString(bytes, 16, 2));
        Assert.Equal(9, bytes[18]);
        Assert.Equal(new short[] { 1, 0, 3 }, Get(fresh, "N"));
        Assert.Equal(5, Get(((Array)Get(fresh, "Lines")).GetValue(1), "Qty"));
    }

    [Fact]
    public void NestedGroupsBecomeNestedTypes()
    {
        string xml = Xml(G("label='Outer'", G("label='Inner'", F("label='X' type='LONG'")) + F("label='Y' type='SHORT'")) + F("label='Z' type='BYTE'"));
        CFile file = FileGenerator.NewFile(xml);
        CGroup record = file.__CLA_GetRecord();
        // Only top-level fields are listed, the group under its __CLA_CVar_ name.
        Assert.Equal(new[] { "__CLA_CVar_Outer", "Z" }, record.GetType().GetField("__CLA____FldNames").GetValue(null));
        CGroup outer = (CGroup)Get(record, "Outer");
        CGroup inner = (CGroup)Get(outer, "Inner");
        // Each group type is nested in the type of the group or record that holds it.
        Assert.Equal(record.GetType(), outer.GetType().DeclaringType);
        Assert.Equal(outer.GetType(), inner.GetType().DeclaringType);
        // Inner's LONG of 4 plus Y's SHORT of 2 gives 6.
        Assert.Equal(6, outer.GetType().GetMethod("__CLA___GetSize").Invoke(outer, null));
        Set(inner, "X", 1);
        Set(outer, "Y", (short)2);
        Set(record, "Z", (byte)3);

        CGroup fresh = StoreAndRetrieve(xml, file);
        // X = 1 in four bytes, then Y = 2 in two, then Z = 3: seven bytes in declaration order.
        Assert.Equal(new byte[] { 1, 0, 0, 0, 2, 0, 3 }, file.RecordBuffer.Bytes);
        Assert.Equal(1, Get(Get(Get(fresh, "Outer"), "Inner"), "X"));
        Assert.Equal((byte)3, Get(fresh, "Z"));
    }

    [Fact]
    public void KeysAndMemosAreRegisteredInDeclaredOrderAndBlobsMarked()
    {
        CFile file = FileGenerator.NewFile(Xml(F("label='A' type='LONG'")
            + "<Memo label='M1' compatible='1'/><Memo label='B1' blob='0' compatible='1'/><Memo label='M2' compatible='1'/>"
            + "<Key label='K1' compatible='1'/><Key label='K2' compatible='1'/><Key label='K3' compatible='1'/>"));
        // Keys and memos keep declaration order and get 1-based indexes, counted separately for
        // each list.
        Assert.Equal(new object[] { Get(file, "K1"), Get(file, "K2"), Get(file, "K3") }, file.Keys);
        Assert.Equal(new[] { 1, 2, 3 }, file.Keys.Select(k => k.Index));
        Assert.Equal(new object[] { Get(file, "M1"), Get(file, "B1"), Get(file, "M2") }, file.Memos);
        Assert.Equal(new[] { 1, 2, 3 }, file.Memos.Select(m => m.Index));
        Assert.Equal(typeof(CMemo), Fld(file, "M1").FieldType);
        // A Memo carrying a blob attribute becomes a CBlob field, the others CMemo.
        Assert.Equal(typeof(CBlob), Fld(file, "B1").FieldType);
        Assert.True(((CBlob)file.Memos[1]).IsBlob);
    }

    [Theory]
    [InlineData("<File compatible='2'><Field compatible='1' label='A' type='LONG'/></File>")]
    [InlineData("<File compatible='1'><Field compatible='0' label='A' type='LONG'/></File>")]
    [InlineData("<File compatible='1'><Field compatible='1' label='A' type='LONG'/><Memo label='M' compatible='2'/></File>")]
    [InlineData("<File compatible='1'><Field compatible='1' label='A' type='LONG'/><Key label='K' compatible='1'/><Key label='L' compatible='2'/></File>")]
    public void OnlyVersion1StructuresAreRead(string xml)
    {
        // The version is checked on the root and on each field, memo and key; the last case shows
        // a key after a valid one is still checked.
        Assert.Throws<InvalidOperationException>(() => FileGenerator.NewFile(xml));
    }

    [Fact]
    public void CloneAndCopyFromGiveIndependentEqualRecords()
    {
        CGroup record = FileGenerator.NewFile(Xml(F("label='Id' type='LONG'") + F("label='Nm' type='STRING' size='5'")
            + F("label='Days' type='DATE' dim1='2'") + G("label='Adr'", F("label='City' type='STRING' size='4'")))).__CLA_GetRecord();
        Set(record, "Id", 7);
        ((ClaString)Get(record, "Nm")).Value = "Smith";
        ClaDate[] days = (ClaDate[])Get(record, "Days");
        days[1].Value = new DateTime(2020, 1, 2);

        CGroup clone = record.__CLA____Clone();
        // A new instance filled by CopyFrom is checked the same way as Clone.
        CGroup copy = (CGroup)Activator.CreateInstance(record.GetType());
        ((IClaClass)copy).__CLA_CopyFrom(record);
        ((ClaString)Get(record, "Nm")).Value = "Jones";
        days[1].Value = new DateTime(2021, 1, 2);
        ((ClaString)Get(Get(record, "Adr"), "City")).Value = "Rome";

        foreach (CGroup other in new[] { clone, copy })
        {
            Assert.Equal(7, Get(other, "Id"));
            Assert.Equal("Smith", Text(other, "Nm"));
            Assert.Equal(new DateTime(2020, 1, 2), ((ClaDate[])Get(other, "Days"))[1].Value);
            // City was never set before copying, so both copies hold the cleared four spaces.
            Assert.Equal("    ", Text(Get(other, "Adr"), "City"));
        }
    }
}
