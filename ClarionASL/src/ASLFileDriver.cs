/*
 * Enumerations naming file attributes, key attributes and key kinds, which the Supports and
 * GetSupportedAttributes members of IASLFileDriver take and return.
 */
using System;

using Clarion.FileIO;

using ICSharpCode.Core;

using Clarion.Compiler.Forms;


namespace Clarion.ASL {
   public enum FileAttribute {
      Create,
      Owner,
      Encrypt,
      Reclaim,
      OEM,
      /// <summary>
      /// Values are explicit here: OEM is 4, SQL is 5 and Locale is 6.
      /// </summary>
      Locale = 6,
      SQL = 5
   }

   public enum KeyAttribute {
      Descending,
      MixedOrder,
      Unique,
      Case,
      Nulls,
      Primary,
      AutoNumber
   }

   public enum KeyType {
      Key,
      Index,
      DynamicIndex,
      Order
   }

}
