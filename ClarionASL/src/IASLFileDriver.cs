/*
 * Describes what one file driver can do, covering its names and library files, the field types,
 * key kinds and key or file attributes it accepts, and its size limits, so callers can query
 * capabilities before using it. Every bool result is marshalled as a one-byte value, which both
 * sides must agree on when the interface crosses the native boundary.
 */
using System.Runtime.InteropServices;

using Clarion.FileIO;

using Clarion.Compiler.Forms;



namespace Clarion.ASL {
   // Each driver exposes a single instance of this object
   public interface IASLFileDriver
   {
      string Name { get; }
      string Description { get; }
      string Extensions { get; }
      string ExtensionName { get; }
      string Id { get; }
      string DLLName { get; }
      string LibName { get; }
      string DSI { get; }

      bool CanImport { [return: MarshalAs(UnmanagedType.U1)] get; }
      bool HasDriverStringBuilder { [return: MarshalAs(UnmanagedType.U1)] get; }
      [return: MarshalAs(UnmanagedType.U1)]
      bool ShowDriverStringDialog(ref string driverString);

      [return: MarshalAs(UnmanagedType.U1)]
      bool Supports(ClarionCompilerFile.FieldType type);

      /// <summary>
      /// Supports is overloaded by argument: a field type, a key kind with an attribute, a key kind
      /// alone, or a file attribute; GetSupportedAttributes likewise has a per-key-kind form and a
      /// file-level form.
      /// </summary>
      [return: MarshalAs(UnmanagedType.U1)]
      bool Supports(KeyType type, KeyAttribute attr);

      [return: MarshalAs(UnmanagedType.U1)]
      bool Supports(KeyType type);

      [return: MarshalAs(UnmanagedType.U1)]
      bool Supports(FileAttribute attr);

      KeyAttribute[] GetSupportedAttributes(KeyType type);
      FileAttribute[] GetSupportedAttributes();

      bool IsSQLDriver { [return: MarshalAs(UnmanagedType.U1)] get; }

      KeyType[] GetSupportedKeyTypes();

      short MaxKeys { get; }

      bool SupportsBinaryMemos { [return: MarshalAs(UnmanagedType.U1)] get; }
      short MaxMemos { get; }

      ClarionCompilerFile.FieldType[] GetSupportedDataTypes();
      /// <summary>
      /// The per-type size limit is a signed int, while the record length and dimension limits
      /// below are unsigned.
      /// </summary>
      int MaxSize(ClarionCompilerFile.FieldType type);

      uint MaxRecordLength { get; }
      uint MaxDims { get; }

   }
}
