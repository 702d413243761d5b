// Stand-in for the managed runtime library (namespace Clarion), which is not available here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace Clarion
{
    public interface IClaClass
    {
        void __CLA_CopyFrom(object source);
    }

    /// <summary>
    /// The base of a file class: its record buffer, set up from the structure, and the keys and
    /// memos it registers, in registration order.
    /// </summary>
    public abstract class CFile
    {
        public readonly List<CKey> Keys = new List<CKey>();
        public readonly List<CMemo> Memos = new List<CMemo>();
        public CGroupBuffer RecordBuffer;
        public CFile() { }
        public abstract CGroup __CLA_GetRecord();
        public abstract void __CLA_Retrieve(CGroupBuffer buffer);
        public abstract void __CLA_Store(CGroupBuffer buffer);
        // The layout itself is in the emitted record; this stand-in needs only the size.
        public void SetupFile(XmlDocument structure, int recordSize) { RecordBuffer = new CGroupBuffer(recordSize); }
        public void RegKey(CKey key) { Keys.Add(key); }
        public void RegMemo(CMemo memo) { Memos.Add(memo); }
    }

    /// <summary>
    /// The base of a group or record class; the emitted classes store and retrieve their fields.
    /// </summary>
    public abstract class CGroup
    {
        public CGroup() { }
        public CGroup(string prefix) { }
        public virtual CGroup __CLA____Clone() { return (CGroup)MemberwiseClone(); }
        // Nothing here listens for changes.
        public void OnPropertyChanged() { }
        // CGroup holds no field values itself; each emitted group calls this, then copies its own.
        public virtual void ___CLA_CopyFrom(object source) { }
        public void __CLA_CopyFrom(object source) { ___CLA_CopyFrom(source); }
    }

    /// <summary>
    /// A record buffer: each Set writes a value at an offset in the field's stored form, each Get
    /// reads it back (into the given string object, or through the reference).
    /// </summary>
    public class CGroupBuffer
    {
        public readonly byte[] Bytes;
        public CGroupBuffer(int size) { Bytes = new byte[size]; }

        void Put(byte[] value, int offset) { Array.Copy(value, 0, Bytes, offset, value.Length); }
        public void SetSystem_Byte(byte value, int offset) { Bytes[offset] = value; }
        public void GetSystem_Byte(ref byte value, int offset) { value = Bytes[offset]; }
        public void SetSystem_Int16(short value, int offset) { Put(BitConverter.GetBytes(value), offset); }
        public void GetSystem_Int16(ref short value, int offset) { value = BitConverter.ToInt16(Bytes, offset); }
        public void SetSystem_UInt16(ushort value, int offset) { Put(BitConverter.GetBytes(value), offset); }
        public void GetSystem_UInt16(ref ushort value, int offset) { value = BitConverter.ToUInt16(Bytes, offset); }
        public void SetSystem_Int32(int value, int offset) { Put(BitConverter.GetBytes(value), offset); }
        public void GetSystem_Int32(ref int value, int offset) { value = BitConverter.ToInt32(Bytes, offset); }
        public void SetSystem_UInt32(uint value, int offset) { Put(BitConverter.GetBytes(value), offset); }
        public void GetSystem_UInt32(ref uint value, int offset) { value = BitConverter.ToUInt32(Bytes, offset); }
        public void SetSystem_Single(float value, int offset) { Put(BitConverter.GetBytes(value), offset); }
        public void GetSystem_Single(ref float value, int offset) { value = BitConverter.ToSingle(Bytes, offset); }
        public void SetSystem_Double(double value, int offset) { Put(BitConverter.GetBytes(value), offset); }
        public void GetSystem_Double(ref double value, int offset) { value = BitConverter.ToDouble(Bytes, offset); }

        // DATE as day, month, year (2 bytes); TIME as hundredths, seconds, minutes, hours; zero is "none".
        public void SetClarion_ClaDate(ClaDate value, int offset)
        {
            DateTime d = value.Value;
            SetSystem_Int32(d == default(DateTime) ? 0 : d.Day | d.Month << 8 | d.Year << 16, offset);
        }
        public void GetClarion_ClaDate(ref ClaDate value, int offset)
        {
            int d = BitConverter.ToInt32(Bytes, offset);
            value.Value = (d == 0) ? default(DateTime) : new DateTime(d >> 16, (d >> 8) & 0xFF, d & 0xFF);
        }
        public void SetClarion_ClaTime(ClaTime value, int offset)
        {
            TimeSpan t = value.Value;
            SetSystem_Int32(t.Milliseconds / 10 | t.Seconds << 8 | t.Minutes << 16 | t.Hours << 24, offset);
        }
        public void GetClarion_ClaTime(ref ClaTime value, int offset)
        {
            int t = BitConverter.ToInt32(Bytes, offset);
            value.Value = new TimeSpan(0, t >> 24, (t >> 16) & 0xFF, (t >> 8) & 0xFF, (t & 0xFF) * 10);
        }

        // Packed decimals: one nibble a digit, DECIMAL with the sign nibble first (F negative),
        // PDECIMAL with it last (C positive, D negative).
        void PutDecimal(ClaDecimal value, int offset, bool signLast)
        {
            int size = (value.Digits + 1) / 2;
            string digits = decimal.Truncate(Math.Abs(value.Value) * (decimal)Math.Pow(10, value.Places)).ToString(CultureInfo.InvariantCulture).PadLeft(size * 2 - 1, '0');
            string sign = (value.Value < 0) ? (signLast ? "D" : "F") : (signLast ? "C" : "0");
            string nibbles = signLast ? digits + sign : sign + digits;
            for (int i = 0; i < size; i++)
                Bytes[offset + i] = Convert.ToByte(nibbles.Substring(2 * i, 2), 16);
        }
        void GetDecimal(ref ClaDecimal value, int offset, bool signLast)
        {
            string nibbles = BitConverter.ToString(Bytes, offset, (value.Digits + 1) / 2).Replace("-", "");
            char sign = signLast ? nibbles[nibbles.Length - 1] : nibbles[0];
            decimal v = decimal.Parse(signLast ? nibbles.Substring(0, nibbles.Length - 1) : nibbles.Substring(1), CultureInfo.InvariantCulture) / (decimal)Math.Pow(10, value.Places);
            value.Value = (sign == (signLast ? 'D' : 'F')) ? -v : v;
        }
        public void SetClarion_ClaDecimal(ClaDecimal value, int offset) { PutDecimal(value, offset, false); }
        public void GetClarion_ClaDecimal(ref ClaDecimal value, int offset) { GetDecimal(ref value, offset, false); }
        public void SetClarion_PDecimal(ClaDecimal value, int offset) { PutDecimal(value, offset, true); }
        public void GetClarion_PDecimal(ref ClaDecimal value, int offset) { GetDecimal(ref value, offset, true); }

        // BFLOAT4 and BFLOAT8: the BASIC binary format, exponent byte last (bias 129), then the
        // sign bit and the mantissa without its leading 1.
        void PutBFloat(double value, int offset, int size)
        {
            long bits = BitConverter.DoubleToInt64Bits(value);
            int mantissaBits = size * 8 - 9;
            ulong mantissa = (ulong)bits & 0xFFFFFFFFFFFFFUL;
            mantissa = (mantissaBits >= 52) ? mantissa << (mantissaBits - 52) : mantissa >> (52 - mantissaBits);
            ulong b = (value == 0) ? 0 : (ulong)(((bits >> 52) & 0x7FF) - 1023 + 129) << (size * 8 - 8) | (ulong)(bits < 0 ? 1 : 0) << mantissaBits | mantissa;
            for (int i = 0; i < size; i++)
                Bytes[offset + i] = (byte)(b >> (8 * i));
        }
        double GetBFloat(int offset, int size)
        {
            ulong b = 0;
            for (int i = 0; i < size; i++)
                b |= (ulong)Bytes[offset + i] << (8 * i);
            int mantissaBits = size * 8 - 9;
            long exponent = (long)(b >> (size * 8 - 8));
            ulong mantissa = b & ((1UL << mantissaBits) - 1);
            mantissa = (mantissaBits >= 52) ? mantissa >> (mantissaBits - 52) : mantissa << (52 - mantissaBits);
            return (exponent == 0) ? 0 : BitConverter.Int64BitsToDouble((long)((b >> mantissaBits) & 1) << 63 | (exponent - 129 + 1023) << 52 | (long)mantissa);
        }
        public void SetClarion_BFloat4(double value, int offset) { PutBFloat(value, offset, 4); }
        public void GetClarion_BFloat4(ref double value, int offset) { value = GetBFloat(offset, 4); }
        public void SetClarion_BFloat8(double value, int offset) { PutBFloat(value, offset, 8); }
        public void GetClarion_BFloat8(ref double value, int offset) { value = GetBFloat(offset, 8); }

        // Strings, one byte a character: STRING blank-padded, CSTRING ended by a zero byte, PSTRING
        // with its length in the first byte.
        void PutChars(string text, int offset, int count)
        {
            for (int i = 0; i < count; i++)
                Bytes[offset + i] = (i < text.Length) ? (byte)text[i] : (byte)0;
        }
        string GetChars(int offset, int count)
        {
            char[] chars = new char[count];
            for (int i = 0; i < count; i++)
                chars[i] = (char)Bytes[offset + i];
            return new string(chars);
        }
        public void SetClarion_ClaString(ClaString value, int offset) { PutChars(value.Value, offset, value.Size); }
        public void GetClarion_ClaString(ClaString value, int offset) { value.Value = GetChars(offset, value.Size); }
        public void SetClarion_CString(ClaString value, int offset) { PutChars(value.Value, offset, value.Size); }
        public void GetClarion_CString(ClaString value, int offset) { value.Value = GetChars(offset, value.Size).Split('\0')[0]; }
        public void SetClarion_PString(ClaString value, int offset)
        {
            Bytes[offset] = (byte)value.Value.Length;
            PutChars(value.Value, offset + 1, value.Size - 1);
        }
        public void GetClarion_PString(ClaString value, int offset) { value.Value = GetChars(offset + 1, Bytes[offset]); }
    }

    public class CKey
    {
        public readonly int Index;
        public CKey(int index, CFile file) { Index = index; }
    }

    public class CMemo
    {
        public readonly int Index;
        public CMemo(int index, CFile file) { Index = index; }
    }

    public class CBlob : CMemo
    {
        public bool IsBlob;
        public CBlob(int index, CFile file) : base(index, file) { }
    }

    /// <summary>
    /// A string of a fixed size in bytes: a STRING holds that many characters, blank-padded; a
    /// CSTRING or PSTRING one fewer (the zero byte or the length byte takes the other).
    /// </summary>
    public class ClaString
    {
        public enum EStringKind { CSTRING = 0, PSTRING = 2, STRING = 3 }
        public readonly int Size;
        readonly EStringKind kind;
        string value;
        public ClaString(int size, EStringKind kind) { Size = size; this.kind = kind; Value = ""; }
        public string Value
        {
            get { return value; }
            set
            {
                int length = (kind == EStringKind.STRING) ? Size : Size - 1;
                this.value = (value.Length > length) ? value.Substring(0, length) : value;
                if (kind == EStringKind.STRING)
                    this.value = this.value.PadRight(Size);
            }
        }
        public object Clone() { return MemberwiseClone(); }
        public void AssignString(ClaString source) { Value = source.Value; }
        public override string ToString() { return value; }
    }

    /// <summary>
    /// A decimal of a number of digits, places of them after the point.
    /// </summary>
    public struct ClaDecimal
    {
        public enum EDecimalKind { PDEC = 0, UDEC = 1 }
        public readonly int Digits, Places;
        decimal value;
        public ClaDecimal(int digits, int places, EDecimalKind kind) { Digits = digits; Places = places; value = 0; }
        public decimal Value
        {
            get { return value; }
            set { this.value = Math.Round(value, Places); }
        }
        public override string ToString() { return value.ToString("F" + Places, CultureInfo.InvariantCulture); }
    }

    public struct ClaDate
    {
        public DateTime Value;
        public override string ToString() { return (Value == default(DateTime)) ? "0" : Value.ToString("yyyy-MM-dd"); }
    }

    public struct ClaTime
    {
        public TimeSpan Value;
        public override string ToString() { return Value.ToString(@"hh\:mm\:ss\.ff"); }
    }

    public static class FieldTypes
    {
        public const byte BYTE = 1, SHORT = 2, USHORT = 3, DATE = 4, TIME = 5, LONG = 6, ULONG = 7,
            SREAL = 8, REAL = 9, UDEC = 10, PDEC = 11, BFLOAT4 = 13, BFLOAT8 = 14,
            STRING = 18, CSTRING = 19, PSTRING = 20, GROUP = 22;
    }

    public enum EClaType { ecsPdec, ecsUdec, ecsDf4, ecsDf8, ecsCString, ecsPString, ecsString }

    public enum EFieldValueType { }

    /// <summary>
    /// Reads a Field element: type="LONG" (a FieldTypes name, DECIMAL and PDECIMAL for the
    /// decimals), size= the digits of a decimal or the bytes of a string, dim1= the elements of an
    /// array. Sizes are in bytes; a group's is the sum of its fields that are not over another.
    /// </summary>
    public static class ClaXmlField
    {
        static readonly string[] types = { null, "BYTE", "SHORT", "USHORT", "DATE", "TIME", "LONG", "ULONG", "SREAL", "REAL",
            "DECIMAL", "PDECIMAL", null, "BFLOAT4", "BFLOAT8", null, null, null, "STRING", "CSTRING", "PSTRING", null, "GROUP" };
        static readonly uint[] sizes = { 0, 1, 2, 2, 4, 4, 4, 4, 4, 8, 0, 0, 0, 4, 8 };

        static uint Number(XmlNode node, string name)
        {
            XmlAttribute attribute = node.Attributes[name];
            return (attribute == null) ? 0 : uint.Parse(attribute.Value);
        }

        public static byte FldType(XmlNode field)
        {
            int type = Array.IndexOf(types, field.Attributes["type"].Value.ToUpperInvariant());
            if (type < 0)
                throw new FormatException("Unknown field type " + field.Attributes["type"].Value);
            return (byte)type;
        }

        public static uint Size(XmlNode field)
        {
            byte type = FldType(field);
            if (type == FieldTypes.GROUP)
                return GroupSize(field);
            if (type == FieldTypes.UDEC || type == FieldTypes.PDEC)
                return Number(field, "size") / 2 + 1;
            return (type < sizes.Length) ? sizes[type] : Number(field, "size");
        }

        public static uint GroupSize(XmlNode field)
        {
            uint size = 0;
            foreach (XmlNode inner in field.SelectNodes("Field"))
                if (inner.Attributes["over"] == null)
                    size += FieldSize(inner);
            return size;
        }

        public static uint FieldSize(XmlNode field) { return Size(field) * Math.Max(1, Dims(field)); }
        public static uint Dims(XmlNode field) { return Number(field, "dim1"); }
    }

    public static class RTLProcs
    {
        /// <summary>
        /// The third character of an icon's code form 255, 1, index, 127: nonzero and below 128, as
        /// a native applet passes it in one byte.
        /// </summary>
        public const char ICONHANDIDX = (char)1, ICONQUESTIONIDX = (char)2, ICONEXCLAMATIONIDX = (char)3, ICONASTERISKIDX = (char)4;
        static readonly System.Windows.Forms.MessageBoxIcon[] icons = { System.Windows.Forms.MessageBoxIcon.None,
            System.Windows.Forms.MessageBoxIcon.Hand, System.Windows.Forms.MessageBoxIcon.Question,
            System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxIcon.Asterisk };
        // The button sets in the order of MessageBoxButtons, each the sum of its button codes (1 OK,
        // 2 Yes, 4 No, 8 Abort, 16 Retry, 32 Ignore, 64 Cancel); a set shows its buttons in the
        // order of their codes.
        static readonly int[] buttonSets = { 1, 65, 56, 70, 6, 80 };
        // The code of each DialogResult's button.
        static readonly int[] resultCodes = { 0, 1, 64, 8, 16, 32, 2, 4 };

        /// <summary>
        /// A message box with the button set given as the sum of its codes (another sum gives OK),
        /// no icon or one in the code form, and the button of code defaultButton first focused (the
        /// first button when it is not in the set). Returns the code of the button pressed. An icon
        /// given in another form (a file) is not known here: ArgumentException.
        /// </summary>
        public static int MESSAGE(string text, string caption, string icon, string buttons, int defaultButton)
        {
            System.Windows.Forms.MessageBoxIcon image = System.Windows.Forms.MessageBoxIcon.None;
            if (!string.IsNullOrEmpty(icon))
            {
                if (icon.Length != 4 || icon[0] != '\u00FF' || icon[1] != '\u0001' || icon[3] != '\u007F' || icon[2] == 0 || icon[2] >= icons.Length)
                    throw new ArgumentException("no such icon: " + icon, "icon");
                image = icons[icon[2]];
            }
            int set = Math.Max(0, Array.IndexOf(buttonSets, int.Parse(buttons, CultureInfo.InvariantCulture)));
            int position = 0;
            for (int code = 1; code < defaultButton && (buttonSets[set] & defaultButton) != 0; code <<= 1)
                if ((buttonSets[set] & code) != 0)
                    position++;
            return resultCodes[(int)System.Windows.Forms.MessageBox.Show(text, caption, (System.Windows.Forms.MessageBoxButtons)set,
                image, (System.Windows.Forms.MessageBoxDefaultButton)(position << 8))];
        }
        /// <summary>
        /// Numbers, decimals, dates and times to zero, STRINGs to blanks and other strings to
        /// empty, each element of an array and each field of a nested group.
        /// </summary>
        public static void CLEAR(CGroup group)
        {
            foreach (FieldInfo field in group.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                field.SetValue(group, Cleared(field.GetValue(group)));
        }

        static object Cleared(object value)
        {
            Array array = value as Array;
            if (array != null)
                for (int i = 0; i < array.Length; i++)
                    array.SetValue(Cleared(array.GetValue(i)), i);
            else if (value is CGroup)
                CLEAR((CGroup)value);
            else if (value is ClaString)
                ((ClaString)value).Value = "";
            else if (value is ClaDecimal)
            {
                ClaDecimal d = (ClaDecimal)value;
                d.Value = 0;
                return d;
            }
            else if (value is ValueType)
                return Activator.CreateInstance(value.GetType());
            return value;
        }
    }

    public class ClarionCompilerFile
    {
        public enum FieldType { BYTE = 1, SHORT, USHORT, DATE, TIME, LONG, ULONG, SREAL, REAL, DECIMAL, PDECIMAL, BFLOAT4 = 13, BFLOAT8, STRING = 18, CSTRING, PSTRING, GROUP = 22 }
    }

    /// <summary>
    /// The attributes on the emitted types and fields; each keeps the value it was given.
    /// </summary>
    public abstract class ClaAttribute : Attribute
    {
        public readonly object Value;
        protected ClaAttribute(object value) { Value = value; }
    }

    [AttributeUsage(AttributeTargets.All)] public class NotTypeOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class PreAttribute : ClaAttribute { public PreAttribute(string prefix) : base(prefix) { } }
    [AttributeUsage(AttributeTargets.All)] public class NameAttribute : ClaAttribute { public NameAttribute(string name) : base(name) { } }
    [AttributeUsage(AttributeTargets.All)] public class PictureAttribute : ClaAttribute { public PictureAttribute(string picture) : base(picture) { } }
    [AttributeUsage(AttributeTargets.All)] public class ClaOffsetAttribute : ClaAttribute { public ClaOffsetAttribute(int offset) : base(offset) { } }
    [AttributeUsage(AttributeTargets.All)] public class FieldValueTypeAttribute : ClaAttribute { public FieldValueTypeAttribute(EFieldValueType type) : base(type) { } }
    [AttributeUsage(AttributeTargets.All)] public class ClaTypeAttribute : ClaAttribute { public ClaTypeAttribute(EClaType type) : base(type) { } }
    [AttributeUsage(AttributeTargets.All)] public class ArrDimsAttribute : ClaAttribute { public ArrDimsAttribute(int[] dims) : base(dims) { } }
}
