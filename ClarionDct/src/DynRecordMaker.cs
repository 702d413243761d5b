/*
 * Fills in the record type of a dynamic file. It adds a public __CLA____File field and a virtual
 * __CLA____GetFile method that returns it. When the description is a group, DynGroupMaker defines
 * the record's fields and may set prefix. The constructor, Retrieve and Store members are taken
 * from that group maker. They should be read only after DefineRecordStructure has run on a group
 * description.
 */
namespace Clarion.Dct
{
   using System;
   using System.Reflection;
   using System.Reflection.Emit;

   internal class DynRecordMaker
   {
      IDynFileInput fileDef;
      TypeBuilder builder;
      DynGroupMaker groupMaker;
      /// <summary>
      /// The owning CFile; the emitted file constructor sets it after building the record.
      /// </summary>
      public FieldBuilder file;

      void AddFields (ref string prefix)
      {
         file = builder.DefineField("__CLA____File", typeof(CFile), FieldAttributes.Public);
         if (fileDef.IsGroup)
         {
            uint len = fileDef.RecordFields;
            groupMaker = new DynGroupMaker(builder, fileDef);
            // RecordFields gives the number of fields the group maker defines for the record.
            groupMaker.DefineGroup(ref prefix, len);
         }
      }

      void AddMethods ()
      {
         MethodBuilder getfile = builder.DefineMethod("__CLA____GetFile", MethodAttributes.Public | MethodAttributes.Virtual, typeof(CFile), Type.EmptyTypes);
         ILGenerator il = getfile.GetILGenerator();

         il.Emit(OpCodes.Ldarg_0);
         il.Emit(OpCodes.Ldfld, file);
         il.Emit(OpCodes.Ret);
      }

      public DynRecordMaker(IDynFileInput fileDef, TypeBuilder builder)
      {
          this.fileDef = fileDef;
          this.builder = builder;
      }

      public void DefineRecordStructure (ref string prefix)
      {
         AddFields(ref prefix);
         AddMethods();
      }

      public MethodBuilder RetrieveMethod { get { return groupMaker.RetrieveMethod; } }
      public MethodBuilder StoreMethod { get { return groupMaker.StoreMethod; } }

      public ConstructorBuilder DefaultConstructor { get { return groupMaker.DefaultConstructor; } }
      public ConstructorBuilder StringConstructor { get { return groupMaker.StringConstructor; } }

      /// <summary>
      /// Completes the group types; DynFileMaker calls this after creating the file type.
      /// </summary>
      public Type CreateType ()
      {
         return groupMaker.CompleteGroups();
      }
   }
}
