// Stand-in for the managed runtime library (namespace Clarion), which is not available here.
// Placeholder bodies until the issue that owns this stand-in fills them in.
using System;
using System.Xml;

namespace Clarion
{
    public interface IClaClass
    {
        void __CLA_CopyFrom(object source);
    }

    public class CFile
    {
        public CFile() { }
        public virtual CGroup __CLA_GetRecord() { throw new NotImplementedException(); }
        public virtual void __CLA_Retrieve(CGroupBuffer buffer) { throw new NotImplementedException(); }
        public virtual void __CLA_Store(CGroupBuffer buffer) { throw new NotImplementedException(); }
        public void SetupFile(XmlDocument structure, int recordSize) { throw new NotImplementedException(); }
        public void RegKey(CKey key) { throw new NotImplementedException(); }
        public void RegMemo(CMemo memo) { throw new NotImplementedException(); }
    }

    public class CGroup
    {
        public CGroup() { }
        public CGroup(string prefix) { }
        public virtual CGroup __CLA____Clone() { throw new NotImplementedException(); }
        public virtual CFile __CLA____GetFile() { return null; }
        public void OnPropertyChanged() { throw new NotImplementedException(); }
        public virtual void ___CLA_CopyFrom(object source) { throw new NotImplementedException(); }
        public void __CLA_CopyFrom(object source) { throw new NotImplementedException(); }
        public virtual void __CLA___Retrieve(CGroupBuffer buffer) { throw new NotImplementedException(); }
        public virtual void __CLA___Store(CGroupBuffer buffer) { throw new NotImplementedException(); }
        public virtual int __CLA___GetSize() { throw new NotImplementedException(); }
    }

    public class CGroupBuffer
    {
    }

    public class CKey
    {
        public CKey(int index, CFile file) { }
    }

    public class CMemo
    {
        public CMemo(int index, CFile file) { }
    }

    public class CBlob : CMemo
    {
        public bool IsBlob;
        public CBlob(int index, CFile file) : base(index, file) { }
    }

    public class ClaString
    {
        public enum EStringKind { CSTRING = 0, PSTRING = 2, STRING = 3 }
        public ClaString(int size, EStringKind kind) { }
        public object Clone() { throw new NotImplementedException(); }
        public void AssignString(ClaString source) { throw new NotImplementedException(); }
    }

    public struct ClaDecimal
    {
        public enum EDecimalKind { PDEC = 0, UDEC = 1 }
        public ClaDecimal(int digits, int places, EDecimalKind kind) { throw new NotImplementedException(); }
    }

    public struct ClaDate
    {
    }

    public struct ClaTime
    {
    }

    public static class FieldTypes
    {
        public const byte BYTE = 1, SHORT = 2, USHORT = 3, DATE = 4, TIME = 5, LONG = 6, ULONG = 7,
            SREAL = 8, REAL = 9, UDEC = 10, PDEC = 11, BFLOAT4 = 13, BFLOAT8 = 14,
            STRING = 18, CSTRING = 19, PSTRING = 20, GROUP = 22;
    }

    public enum EClaType { ecsPdec, ecsUdec, ecsDf4, ecsDf8, ecsCString, ecsPString, ecsString }

    public enum EFieldValueType { }

    public static class ClaXmlField
    {
        public static byte FldType(XmlNode field) { throw new NotImplementedException(); }
        public static uint Size(XmlNode field) { throw new NotImplementedException(); }
        public static uint GroupSize(XmlNode field) { throw new NotImplementedException(); }
        public static uint FieldSize(XmlNode field) { throw new NotImplementedException(); }
        public static uint Dims(XmlNode field) { throw new NotImplementedException(); }
    }

    public static class RTLProcs
    {
        public const char ICONHANDIDX = (char)1, ICONQUESTIONIDX = (char)2, ICONEXCLAMATIONIDX = (char)3, ICONASTERISKIDX = (char)4;
        public static int MESSAGE(string text, string caption, string icon, string buttons, int defaultButton) { throw new NotImplementedException(); }
        public static void CLEAR(CGroup group) { throw new NotImplementedException(); }
    }

    public class ClarionCompilerFile
    {
        public enum FieldType { BYTE = 1, SHORT, USHORT, DATE, TIME, LONG, ULONG, SREAL, REAL, DECIMAL, PDECIMAL, BFLOAT4 = 13, BFLOAT8, STRING = 18, CSTRING, PSTRING, GROUP = 22 }
    }

    [AttributeUsage(AttributeTargets.All)] public class NotTypeOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class PreAttribute : Attribute { public PreAttribute(string prefix) { } }
    [AttributeUsage(AttributeTargets.All)] public class NameAttribute : Attribute { public NameAttribute(string name) { } }
    [AttributeUsage(AttributeTargets.All)] public class PictureAttribute : Attribute { public PictureAttribute(string picture) { } }
    [AttributeUsage(AttributeTargets.All)] public class ClaOffsetAttribute : Attribute { public ClaOffsetAttribute(int offset) { } }
    [AttributeUsage(AttributeTargets.All)] public class FieldValueTypeAttribute : Attribute { public FieldValueTypeAttribute(EFieldValueType type) { } }
    [AttributeUsage(AttributeTargets.All)] public class ClaTypeAttribute : Attribute { public ClaTypeAttribute(EClaType type) { } }
    [AttributeUsage(AttributeTargets.All)] public class ArrDimsAttribute : Attribute { public ArrDimsAttribute(int[] dims) { } }
}
