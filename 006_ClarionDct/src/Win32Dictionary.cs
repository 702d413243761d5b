namespace Clarion.Dct
{
    using Clarion.ASL;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Resources;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using System.Windows.Forms;
 
    using global::__Clarion;

public partial class Win32Dictionary : IDisposable
   {
      string dictionary;
      string directory;
      unsafe sbyte* userGuid;
      unsafe IStringVal* dct;
      unsafe sbyte* dctName;

      /// <summary>
      /// Stays null until SetupSynchronise runs, so callbacks before that are ignored.
      /// </summary>
      List<KeyValuePair<Guid,Guid>> changedFields;
      public EventHandler<DictionaryWarningEventArgs> DictionaryCausedWarning;

      /// <summary>
      /// Each pair stores the field GUID as the key and the file GUID as the value.
      /// </summary>
      static unsafe void AddCB (Win32Dictionary self, _GUID* fieldId, _GUID* fileId)
      {
         if (self.changedFields != null)
         {
            Guid changed = Helper.ToGuid(fileId);
            Guid field = Helper.ToGuid(fieldId);
            KeyValuePair<Guid,Guid> kvp = new KeyValuePair<Guid,Guid>(field, changed);
            self.changedFields.Add(kvp);
         }
      }

      /// <summary>
      /// The caller receives the same live list, so it grows as callbacks arrive. This also changes
      /// the process's current directory.
      /// </summary>
      public void SetupSynchronise (out List<KeyValuePair<Guid,Guid>> changedFields)
      {
         this.changedFields = new List<KeyValuePair<Guid, Guid>>();
         changedFields = this.changedFields;
         Directory.SetCurrentDirectory(directory);
      }

      /// <summary>
      /// Overload that passes two empty strings for the middle arguments.
      /// </summary>
      static public Win32Dictionary Create (string fileName, string initialVersion, ref string errMessage)
      {
         return Create(fileName, string.Empty, string.Empty, initialVersion, ref errMessage);
      }

      static public Win32Dictionary Create (string fileName, string userName, string password, string initialVersion, ref string errMessage)
      {
         throw new NotImplementedException();
      }

      protected virtual void Dispose (bool disposing)
      {
         throw new NotImplementedException();
      }

      #region IDisposable Members
      
      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      #endregion
   }
}
