/*
 * Builds, at run time, a new class derived from CFile out of a file description, then returns one
 * instance of it. The description comes from an XML file or a native file block. CreateClarionFile
 * drives every step. It defines the type and builds the record group through DynRecordMaker, which
 * also sets prefix. It then adds one field per memo and key, the static name fields, the
 * constructor and the methods the CFile runtime calls. Order matters: prefix must be known before
 * memo and key names are trimmed, and the memos and keys lists must be filled before the
 * constructor and setup methods loop over them.
 */
namespace Clarion.Dct
{
   using System;
   using System.Collections.Generic;
   using System.Reflection;
   using System.Reflection.Emit;
   using System.Runtime.InteropServices;
   using System.Threading;

   internal class DynFileMaker
   {
      /// <summary>
      /// Source of the description, either XML or a native file block, chosen by the constructor
      /// used.
      /// </summary>
      IDynFileInput fileDef;
      /// <summary>
      /// Filled by DynRecordMaker through ref. It is then used to trim memo and key names, to pick
      /// the record constructor and to add the prefix attribute.
      /// </summary>
      string prefix;
      /// <summary>
      /// Memo and blob fields in the input's index order; the constructor numbers them from 1 in
      /// this order.
      /// </summary>
      List<FieldBuilder> memos;
      List<FieldBuilder> keys;
      /// <summary>
      /// Instance field holding the record group. Its name must match the single entry the
      /// constructor writes into the fldNames array.
      /// </summary>
      FieldBuilder record;

      TypeBuilder builder;
      DynRecordMaker recordMaker;
      /// <summary>
      /// Static fields shared by every instance; each constructed instance stores a fresh array and
      /// Hashtable into fldNames and extNames.
      /// </summary>
      FieldBuilder extNames;
      FieldBuilder fldNames;
      FieldBuilder name;
      FieldBuilder owner;

      void AddRecordStructure()
      {
         TypeBuilder rec = DynGroupMaker.DefineGroup("record", builder);
         recordMaker = new DynRecordMaker(fileDef, rec);
         // The record maker may set prefix here from the description, so later steps see it.
         recordMaker.DefineRecordStructure(ref prefix);
         record = builder.DefineField("__CLA_CVar_RECORD", rec, FieldAttributes.Public);
      }

      string TrimName (string name)
      {
         // Strips "prefix:" from the front of a name. With prefix "CUS", "CUS:Name" becomes
         // "Name", while "ORD:Name" and names under an empty prefix stay as given.
         if (!string.IsNullOrEmpty(prefix) && name.StartsWith(prefix + ':'))
            return name.Substring(prefix.Length + 1);
         return name;
      }

      void AddMemos()
      {
         // The list capacity is taken from the byte count; fields are added for indexes 0 up to
         // Memos minus 1.
         memos = new List<FieldBuilder>(fileDef.Memos);
         uint m = 0;
         while (m < fileDef.Memos)
         {
            IMemoDesc desc = fileDef.Memo(m);
            // The field type comes from the description, for example CMemo or CBlob for XML input.
            memos.Add(builder.DefineField(TrimName(desc.Name), desc.Type, FieldAttributes.Public));
            ++m;
         }
      }

      void AddKeys()
      {
         keys = new List<FieldBuilder>(fileDef.Keys);
        
         uint k = 0;
         while (k < fileDef.Keys)
         {
            IKeyDesc key = fileDef.Key(k);
            // Every key field is typed CKey, whatever the description holds besides its name.
            keys.Add(builder.DefineField(TrimName(key.Name), typeof(CKey), FieldAttributes.Public));
            ++k;
         }
      }

      void AddFields()
      {
         extNames = builder.DefineField("__CLA____FldExtNames", typeof(System.Collections.Hashtable), FieldAttributes.Static | FieldAttributes.Public);
		 fldNames = builder.DefineField("__CLA____FldNames", typeof(string[]), FieldAttributes.Static | FieldAttributes.Public);
		 name = builder.DefineField("__CLA_Name", typeof(ClaString), FieldAttributes.Static | FieldAttributes.Public);
		 owner = builder.DefineField("__CLA_Owner", typeof(ClaString), FieldAttributes.Static | FieldAttributes.Public);
      }

      /// <summary>
      /// Emits this.item = new T(i, this): it pushes this, then i, then this again, constructs with
      /// the (int, CFile) constructor given, and stores the result in the field.
      /// </summary>
      void AddKeyOrMemo(ILGenerator ctorIL, int i, FieldBuilder item, ConstructorInfo constructor)
      {
         ctorIL.Emit(OpCodes.Ldarg_0);
         DynGroupMaker.EmitLdcI4(ctorIL, i);
         ctorIL.Emit(OpCodes.Ldarg_0);
         ctorIL.Emit(OpCodes.Newobj, constructor);
         ctorIL.Emit(OpCodes.Stfld, item);
      }

      void AddConstructors()
      {
         // The emitted constructor first runs CFile's parameterless constructor on this, then sets
         // up the statics, keys, memos and record.
         ConstructorInfo cfileConstructor = typeof(CFile).GetConstructor(Type.EmptyTypes);
         ILGenerator ctorIL = builder.DefineConstructor(MethodAttributes.Public | MethodAttributes.HideBySig,
            CallingConventions.HasThis | CallingConventions.Standard, Type.EmptyTypes).GetILGenerator();

         ctorIL.DeclareLocal(typeof(string[]));
         ctorIL.Emit(OpCodes.Ldarg_0);
         ctorIL.Emit(OpCodes.Call, cfileConstructor);

         // Builds new string[1] { "__CLA_CVar_RECORD" } in local 0 and stores it in the static
         // fldNames, then stores a new empty Hashtable in extNames.
         ctorIL.Emit(OpCodes.Ldc_I4_1);
         ctorIL.Emit(OpCodes.Newarr, typeof(string));
         ctorIL.Emit(OpCodes.Stloc_0);
         ctorIL.Emit(OpCodes.Ldloc_0);
         ctorIL.Emit(OpCodes.Ldc_I4_0);
         ctorIL.Emit(OpCodes.Ldstr, "__CLA_CVar_RECORD");
         ctorIL.Emit(OpCodes.Stelem_Ref);
         ctorIL.Emit(OpCodes.Ldloc_0);
         ctorIL.Emit(OpCodes.Stsfld, fldNames);
         ctorIL.Emit(OpCodes.Newobj, typeof(System.Collections.Hashtable).GetConstructor(Type.EmptyTypes));
         ctorIL.Emit(OpCodes.Stsfld, extNames);

         // CKey, CMemo and CBlob are each constructed with an index and the owning file.
         Type[] types = new Type[] { typeof(int), typeof(CFile) };

         if (keys != null)
         {
            // Keys are numbered from 1 in list order, so three keys get 1, 2 and 3.
            int index = 1;
            ConstructorInfo keyConstructor = typeof(CKey).GetConstructor(types);
            foreach (FieldBuilder item in keys)
            {
               AddKeyOrMemo(ctorIL, index, item, keyConstructor);
               ++index;
            }
         }

         if (memos != null)
         {
            // Memos and blobs share one counter from 1, separate from the key numbers. For memo,
            // blob, memo the indexes are 1, 2 and 3.
            int index = 1;
            ConstructorInfo memoConstructor = typeof(CMemo).GetConstructor(types);
            ConstructorInfo blobConstructor = typeof(CBlob).GetConstructor(types);
            foreach (FieldBuilder item in memos)
            {
               if (item.FieldType == typeof(CMemo))
               {
                  AddKeyOrMemo(ctorIL, index, item, memoConstructor);
                  ++index;
               }
               else
               {
                  AddKeyOrMemo(ctorIL, index, item, blobConstructor);
                  ++index;
                  // After a blob is constructed, the emitted code loads it back from its field and
                  // sets its IsBlob field to 1.
                  ctorIL.Emit(OpCodes.Ldarg_0);
                  ctorIL.Emit(OpCodes.Ldfld, item);
                  ctorIL.Emit(OpCodes.Ldc_I4_1);
                  FieldInfo flag = typeof(CBlob).GetField("IsBlob");
                  ctorIL.Emit(OpCodes.Stfld, flag);
               }
            }
         }

         // this is pushed first so that the record built next can be stored into this.record. With
         // a prefix, the record's string constructor gets it; otherwise its default constructor
         // runs.
         ctorIL.Emit(OpCodes.Ldarg_0);
         if (!string.IsNullOrEmpty(prefix))
         {
            ctorIL.Emit(OpCodes.Ldstr, prefix);
            ctorIL.Emit(OpCodes.Newobj, recordMaker.StringConstructor);
         }
         else
            ctorIL.Emit(OpCodes.Newobj, recordMaker.DefaultConstructor);
         ctorIL.Emit(OpCodes.Stfld, record);

         // Sets record.__CLA____File to this, so the record's __CLA____GetFile returns its owning
         // file.
         ctorIL.Emit(OpCodes.Ldarg_0);
         ctorIL.Emit(OpCodes.Ldfld, record);
         ctorIL.Emit(OpCodes.Ldarg_0);
         ctorIL.Emit(OpCodes.Stfld, recordMaker.file);

         ctorIL.Emit(OpCodes.Ret);
      }

      void AddCopyFrom()
      {
         Type[] copyArgs = new Type[] { typeof(object) };
         MethodBuilder copyMethod = builder.DefineMethod("__CLA_CopyFrom",
                     MethodAttributes.Virtual | MethodAttributes.NewSlot | MethodAttributes.HideBySig | MethodAttributes.Final |
                     MethodAttributes.Public, typeof(void),
                     copyArgs);
         ILGenerator il = copyMethod.GetILGenerator();
         // Any call to __CLA_CopyFrom throws NotSupportedException, whatever the argument.
         il.ThrowException(typeof(NotSupportedException));
      }

      void AddGetRecord()
      {
         // __CLA_GetRecord returns the record field typed as CGroup; CreateClarionFile uses it to
         // clear a new instance.
         MethodBuilder getRecord = builder.DefineMethod("__CLA_GetRecord",
                     MethodAttributes.Virtual | MethodAttributes.HideBySig |
                     MethodAttributes.Public, typeof(CGroup),
                     Type.EmptyTypes);
         ILGenerator il = getRecord.GetILGenerator();
         il.Emit(OpCodes.Ldarg_0);
         il.Emit(OpCodes.Ldfld, record);
         il.Emit(OpCodes.Ret);
      }

      /// <summary>
      /// Emits __CLA_Retrieve or __CLA_Store taking a CGroupBuffer. Each forwards to the record's
      /// retrieve or store method with the buffer and 0, and pops the value that method returns.
      /// </summary>
      void AddStoreRetrieve([MarshalAs(UnmanagedType.U1)]bool doRetrieve)
      {
         Type[] parms = new Type[] { typeof(CGroupBuffer) };
         string name = (doRetrieve) ? "__CLA_Retrieve" : "__CLA_Store";
         MethodBuilder retrieveStore = builder.DefineMethod(name,
            MethodAttributes.Virtual | MethodAttributes.HideBySig |
            MethodAttributes.Public, typeof(void),
            parms);
         ILGenerator il = retrieveStore.GetILGenerator();
         il.Emit(OpCodes.Ldarg_0);
         il.Emit(OpCodes.Ldfld, record);
         il.Emit(OpCodes.Ldarg_1);
         il.Emit(OpCodes.Ldc_I4_0);
         MethodBuilder recordMethod = (doRetrieve) ? recordMaker.RetrieveMethod : recordMaker.StoreMethod;
         il.Emit(OpCodes.Callvirt, recordMethod);
         il.Emit(OpCodes.Pop);
         il.Emit(OpCodes.Ret);
      }

      void AddRetrieve()
      {
         AddStoreRetrieve(true);
      }

      void AddStore()
      {
         AddStoreRetrieve(false);
      }

      /// <summary>
      /// Emits __CLA_SetupKeys, which calls this.RegKey(this.key) for each key in list order; dup
      /// leaves this on the stack as the receiver under the loaded field.
      /// </summary>
      void AddSetupKeys()
      {
         MethodBuilder setupKeys = builder.DefineMethod("__CLA_SetupKeys",
            MethodAttributes.Virtual | MethodAttributes.HideBySig |
            MethodAttributes.Public, typeof(void),
            Type.EmptyTypes);
         ILGenerator il = setupKeys.GetILGenerator();

         if (keys != null)
         {
            foreach (FieldBuilder key in keys)
            {
               il.Emit(OpCodes.Ldarg_0);
               il.Emit(OpCodes.Dup);
               il.Emit(OpCodes.Ldfld, key);
               il.Emit(OpCodes.Call, typeof(CFile).GetMethod("RegKey"));
            }
         }
         il.Emit(OpCodes.Ret);
      }

      /// <summary>
      /// Emits __CLA_SetupMemos, which calls this.RegMemo(this.memo) for each memo or blob in list
      /// order, the same way keys are registered.
      /// </summary>
      void AddSetupMemos()
      {
         MethodBuilder setupMemos = builder.DefineMethod("__CLA_SetupMemos",
            MethodAttributes.Virtual | MethodAttributes.HideBySig |
            MethodAttributes.Public, typeof(void),
            Type.EmptyTypes);
         ILGenerator il = setupMemos.GetILGenerator();

         if (memos != null)
         {
            foreach (FieldBuilder memo in memos)
            {
               il.Emit(OpCodes.Ldarg_0);
               il.Emit(OpCodes.Dup);
               il.Emit(OpCodes.Ldfld, memo);
               il.Emit(OpCodes.Call, typeof(CFile).GetMethod("RegMemo"));
            }
         }
         il.Emit(OpCodes.Ret);
      }

      void AddMethods()
      {
         AddConstructors();
         AddCopyFrom();
         AddGetRecord();
         AddStoreRetrieve(true);
         AddStoreRetrieve(false);
         AddSetupKeys();
         AddSetupMemos();
      }

      public DynFileMaker (string xmlFile)
      {
         fileDef = new XmlFileInput(xmlFile);
      }

      public unsafe DynFileMaker (Cla_FCBBLK* winFile)
      {
         fileDef = new ClaFileFileInput(winFile);
      }

      /// <summary>
      /// Each call defines its own in-memory dynamic assembly and module. The type name ends in a
      /// new Guid, so repeated calls never produce clashing type names.
      /// </summary>
      public CFile CreateClarionFile ()
      {
         AppDomain domain = Thread.GetDomain();
         AssemblyName assemblyName = new AssemblyName();
         assemblyName.Name = "DynFileAssembly";
         ModuleBuilder module = domain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run).DefineDynamicModule("DynFileModule", true);
         Guid guid = Guid.NewGuid();
         builder = module.DefineType("DynFile" + guid.ToString(), TypeAttributes.Public, typeof(CFile));
         builder.AddInterfaceImplementation(typeof(IClaClass));
         builder.AddInterfaceImplementation(typeof(IDynamicFileStartup));
         // Marks the type as not type-only and, when the description names a file, attaches that
         // name.
         builder.SetCustomAttribute(ClarionStructureMaker.NotTypeOnlyBuilder);

         string fileName = fileDef.FileName;
         if (fileName != null)
            builder.SetCustomAttribute(ClarionStructureMaker.NameBuilder(fileName));

         // The record goes first because it sets prefix, which AddMemos and AddKeys use to trim
         // names.
         AddRecordStructure();
         AddMemos();
         AddKeys();

         AddFields();
         AddConstructors();
         AddCopyFrom();
         AddGetRecord();
         AddStoreRetrieve(true);
         AddStoreRetrieve(false);
         AddSetupKeys();
         AddSetupMemos();

         // The prefix attribute is added only once prefix is known, and only when it is not empty.
         if(!string.IsNullOrEmpty(prefix))
            builder.SetCustomAttribute(ClarionStructureMaker.PrefixBuilder(prefix));

         // The file type is created first, then the record group types, before the instance is
         // constructed.
         Type finished = builder.CreateType();
         recordMaker.CreateType();
         CFile dynFile = (CFile) finished.GetConstructor(Type.EmptyTypes).Invoke(null);
         // Finish gets the live instance, then its record is cleared, and only then are keys and
         // memos registered through IDynamicFileStartup.
         fileDef.Finish(dynFile);
         RTLProcs.CLEAR(dynFile.__CLA_GetRecord());
         ((IDynamicFileStartup)dynFile).__CLA_SetupKeys();
         ((IDynamicFileStartup)dynFile).__CLA_SetupMemos();

         return dynFile;
      }
   }
}
