/*
 * Wraps a dictionary opened through the native DictionaryEngine. Create copies the name and user
 * id to native ANSI strings and allocates a GCHandle to the new instance. It passes that handle to
 * the engine with static callback delegates, and Of maps each callback back to its instance.
 * Warnings are raised as DictionaryCausedWarning events. SetupSynchronise collects the field and
 * file Guid pairs reported during Synchronise into a list shared with the caller. Dispose closes
 * the engine's dictionary and frees the strings and the handle.
 */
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
      /// <summary>
      /// Native ANSI strings owned by this instance; Dispose frees them.
      /// </summary>
      unsafe sbyte* userGuid;
      unsafe IStringVal* dct;
      unsafe sbyte* dctName;

      /// <summary>
      /// Filled by AddChangedField. It stays null until SetupSynchronise, so changes reported
      /// before that are dropped.
      /// </summary>
      List<KeyValuePair<Guid,Guid>> changedFields;
      public EventHandler<DictionaryWarningEventArgs> DictionaryCausedWarning;

      /// <summary>
      /// This dictionary as the engine's callbacks give it back.
      /// </summary>
      GCHandle self;

      /// <summary>
      /// Declared Cdecl so the engine can call them through function pointers; the first argument
      /// is the handle from self.
      /// </summary>
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      unsafe delegate void ChangedCall (IntPtr handle, _GUID* fieldId, _GUID* fileId);
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      unsafe delegate void WarningCall (IntPtr handle, _GUID* item, sbyte* changed, sbyte* reason);

      // The engine's callbacks, kept alive for the native side.
      static readonly unsafe ChangedCall changedCall = (handle, fieldId, fileId) => AddChangedField(Of(handle), fieldId, fileId);
      /// <summary>
      /// Converts the item to a Guid and the two native ANSI strings to strings, then raises the
      /// event with the owner as sender, only when a handler is attached.
      /// </summary>
      static readonly unsafe WarningCall warningCall = (handle, item, changed, reason) =>
      {
         Win32Dictionary owner = Of(handle);
         if (owner.DictionaryCausedWarning != null)
            owner.DictionaryCausedWarning(owner, new DictionaryWarningEventArgs(Helper.ToGuid(item), new string(changed), new string(reason)));
      };

      /// <summary>
      /// The handle must come from a still-allocated self; Target is the instance it was allocated
      /// for.
      /// </summary>
      static Win32Dictionary Of (IntPtr handle)
      {
         return (Win32Dictionary)GCHandle.FromIntPtr(handle).Target;
      }

      /// <summary>
      /// Each pair stores the field id as key and the file id as value, in the order the engine
      /// reports them.
      /// </summary>
      static unsafe void AddChangedField (Win32Dictionary self, _GUID* fieldId, _GUID* fileId)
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
      /// Each call starts a fresh list and hands the same list to the caller, who sees the entries
      /// the callback adds during Synchronise. It also changes the process's current directory to
      /// the dictionary's folder.
      /// </summary>
      public unsafe void SetupSynchronise (out List<KeyValuePair<Guid,Guid>> changedFields)
      {
         this.changedFields = new List<KeyValuePair<Guid, Guid>>();
         changedFields = this.changedFields;
         Directory.SetCurrentDirectory(directory);
         new DictionaryEngine().Synchronise(dct, userGuid, Marshal.GetFunctionPointerForDelegate(changedCall), GCHandle.ToIntPtr(self));
      }

      static public Win32Dictionary Create (string fileName, string initialVersion, ref string errMessage)
      {
         // Opens with an empty user id and password.
         return Create(fileName, string.Empty, string.Empty, initialVersion, ref errMessage);
      }

      /// <summary>
      /// Opens the dictionary, or creates it with initialVersion; the user's synchronises are
      /// told apart by userGuid. Null, and the engine's message, when it fails.
      /// </summary>
      static public unsafe Win32Dictionary Create (string fileName, string userGuid, string password, string initialVersion, ref string errMessage)
      {
         DictionaryEngine engine = new DictionaryEngine();
         Win32Dictionary result = new Win32Dictionary();
         // dctName and userGuid live until Dispose, while the password and version copies are
         // freed right after Open.
         result.dctName = (sbyte*)Marshal.StringToHGlobalAnsi(fileName);
         result.userGuid = (sbyte*)Marshal.StringToHGlobalAnsi(userGuid);
         // The handle must exist before Open, which receives it with the warning callback.
         result.self = GCHandle.Alloc(result);
         IntPtr pass = Marshal.StringToHGlobalAnsi(password);
         IntPtr version = Marshal.StringToHGlobalAnsi(initialVersion);
         sbyte* message = null;
         result.dct = engine.Open(result.dctName, (sbyte*)pass, (sbyte*)version, Marshal.GetFunctionPointerForDelegate(warningCall), GCHandle.ToIntPtr(result.self), &message);
         Marshal.FreeHGlobal(pass);
         Marshal.FreeHGlobal(version);
         // On failure the engine's message is returned and Dispose releases the strings and the
         // handle.
         if (result.dct == null)
         {
            errMessage = new string(message);
            result.Dispose();
            return null;
         }
         // The engine's dictionary value is its full path (IStringVal::GetValue).
         result.dictionary = new string(((delegate* unmanaged[Cdecl]<IStringVal*, sbyte*>)(*(void***)result.dct)[0])(result.dct));
         // The directory is taken from the full path; "dir/app.dct" gives "dir".
         result.directory = Path.GetDirectoryName(result.dictionary);
         return result;
      }

      /// <summary>
      /// Can be called more than once: dct is closed and set to null, the pointers are set to null
      /// after freeing, since FreeHGlobal on zero does nothing, and the handle is freed only while
      /// allocated.
      /// </summary>
      protected virtual unsafe void Dispose (bool disposing)
      {
         if (dct != null)
         {
            new DictionaryEngine().Close(dct);
            dct = null;
         }
         Marshal.FreeHGlobal((IntPtr)dctName);
         Marshal.FreeHGlobal((IntPtr)userGuid);
         dctName = userGuid = null;
         if (self.IsAllocated)
            self.Free();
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
