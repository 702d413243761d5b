/*
 * Interfaces for a tree of named option sections, each holding named entries and nested sections.
 * A root IWinOptions looks up, creates or removes top-level sections. A section exposes read-only
 * views of its entries and subsections, which are enumerable and indexed by name, while creation
 * and removal go through the section itself. An entry holds a string, raw bytes or a signed or
 * unsigned 32-bit number.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Clarion.ASL
{
   public interface IWinOptions
   {
      IWinOptionSection Section(string name);
      IWinOptionSection CreateSection(string name);
      void RemoveSection(string name);
   }

   public interface IReadOnlySections : IEnumerable<string>
   {
      [return: MarshalAs(UnmanagedType.U1)]
      bool ContainsSection(string section);

      IWinOptionSection this[string section] { get; }
   }

   public interface IWinOptionSection
   {
      IReadOnlyEntries Entries { get; }
      IReadOnlySections Sections { get; }

      IWinOptionSection CreateSection(string section);
      IWinOptionEntry CreateEntry(string entry);

      void RemoveEntry(string entry);
      void RemoveEntries();

      void RemoveSection(string name);
      void RemoveSections();
   }

   public interface IWinOptionEntry
   {
      bool IsString { [return: MarshalAs(UnmanagedType.U1)] get; }

      /// <summary>
      /// The string accessors take a one-byte bool that selects decryption on read and encryption
      /// on store.
      /// </summary>
      string Value([MarshalAs(UnmanagedType.U1)] bool decrypt);
      void Store(string value, [MarshalAs(UnmanagedType.U1)] bool encrypt);

      byte[] Data { get; set; }
      int ValueL { get; set; }
      uint ValueUL { get; set; }
   }

   public interface IReadOnlyEntries : IEnumerable<string>
   {
      [return: MarshalAs(UnmanagedType.U1)]
      bool ContainsEntry(string entry);

      IWinOptionEntry this[string entry] { get; }
   }
}
