/*
 * Description source for the dynamic file makers. DynFileMaker reads IsGroup, RecordFields, the
 * memo and key counts and accessors, and FileName. It calls Finish once, with the constructed
 * file. Memo and key indexes run from 0 to the count minus 1.
 */
namespace Clarion.Dct
{
   using System;
   using System.Runtime.InteropServices;

   internal interface IDynFileInput
   {
       bool IsGroup { [return: MarshalAs(UnmanagedType.U1)] get; }

       uint RecordFields { get; }

       uint Fields { get; }
       byte Type { get; }
       byte Properties { get; }
       uint Size { get; }
       uint GroupSize { get; }
       uint GroupInfo { get; }
       uint DecimalPlaces { get; }
       string Picture { get; }
       string Label { get; }
       string Name { get; }
       int Offset { get; }
       int Dimensions { get; }

       object Mark ();
       void Rewind (object marker);

       byte Memos { get; }
       IMemoDesc Memo (uint m);

       byte Keys { get; }
       IKeyDesc Key (uint k);

       string FileName { get; }

       void Finish(CFile newFile);
   }
}
