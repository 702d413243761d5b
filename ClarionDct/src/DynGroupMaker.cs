/*
 * Builds, with System.Reflection.Emit, a CGroup subclass for one group of fields read from an
 * IDynFileInput. DefineGroup reads each field's type, size, places, names and flag-selected
 * extras, then defines a public field with descriptive attributes. For each inner group it
 * recurses into a fresh maker that owns a nested type. AddMethods then emits the constructors with
 * a shared init method, a copy-from pair, a clone, store and retrieve methods that walk a
 * CGroupBuffer at a running offset, and a size getter, all driven by the field list, dimsNeeded
 * and prefix. CompleteGroups creates the outer type, then each nested one.
 */
namespace Clarion.Dct {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Reflection.Emit;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Holds the state for one group type under construction; a nested group gets its own maker
	/// over the same input.
	/// </summary>
	internal unsafe class DynGroupMaker {

		/// <summary>
		/// The type being emitted; a parent maker reads a nested maker's builder as the declared
		/// type of that group's field.
		/// </summary>
		TypeBuilder builder;
		/// <summary>
		/// Static Hashtable on the emitted type, which the init method fills with field position to
		/// external name.
		/// </summary>
		FieldBuilder extNames;
		/// <summary>
		/// Static string array on the emitted type, which the init method fills with the emitted
		/// field names in declaration order.
		/// </summary>
		FieldBuilder fldNames;
		IDynFileInput fileDef;
		Hashtable externalNames; 
		/// <summary>
		/// Fields in declaration order; every emitter walks this list, so this order is the order
		/// of the name array and of the buffer walk in store and retrieve.
		/// </summary>
		List<FieldInformation> fields;
		/// <summary>
		/// Set once any field is an array; each emitted method then declares the int local that
		/// DoDimLoop uses as its counter.
		/// </summary>
		bool dimsNeeded;

		/// <summary>
		/// Group size from the input, returned as a constant by the emitted size getter.
		/// </summary>
		int size;
		/// <summary>
		/// Mode switch read by DoStoreOrRetrieveFld and StoreOrRetrieveDimCode while
		/// AddStoreOrRetrieve emits: true gives retrieve code, false gives store code.
		/// </summary>
		bool doingRetrieve;
		/// <summary>
		/// Set by AddInit before it emits field initialisers; DoFld passes it to nested group
		/// constructors when it is not null.
		/// </summary>
		string prefix;

		/// <summary>
		/// Only captures the target type and the input; nothing is read from the input until
		/// DefineGroup.
		/// </summary>
		public DynGroupMaker(TypeBuilder builder, IDynFileInput fileDef) {
			this.builder = builder;
			this.fileDef = fileDef;
			this.externalNames = new Hashtable();
		}

		/// <summary>
		/// Reads len fields from the input (the fields inside a nested group count among them) and
		/// defines a field for each, with a nested group type for each group, then the methods.
		/// A name the input made as "prefix:label" gives the prefix if none is known yet.
		/// </summary>
		public void DefineGroup(ref string prefix, uint len) {
			// Starts a fresh field list for this type and reads the group size once, before any
			// field is read.
			fields = new List<FieldInformation>();
			size = (int) fileDef.GroupSize;
			// Defines the two static name tables that the emitted init method fills.
			extNames = builder.DefineField("__CLA____FldExtNames", typeof(Hashtable), FieldAttributes.Static | FieldAttributes.Public);
			fldNames = builder.DefineField("__CLA____FldNames", typeof(string[]), FieldAttributes.Static | FieldAttributes.Public);
			// done counts input fields consumed, including a group's inner ones. With len 5 and a
			// two-field group in second place: field (done 0), group (done 1, nested maker reads
			// 2, done becomes 3), field (done 4). This type gets three entries from five input
			// fields.
			for (uint done = 0; done < len; done++) {
				FieldInformation fld = new FieldInformation();
				fld.type = fileDef.Type;
				// Property bits choose which optional values are read: 2 marks an external name, 4
				// a picture, 8 an explicit offset and 16 dimensions; with a bit clear, that value
				// is not read from the input.
				byte props = fileDef.Properties;
				fld.size = fileDef.Size;
				fld.places = fileDef.DecimalPlaces;
				fld.name = fileDef.Label;
				string name = fileDef.Name;
				// An external name never sets the prefix, and a colon at position 0 yields none,
				// because IndexOf must be greater than zero.
				if ((props & 2) != 0)
					fld.extName = name;
				else if (string.IsNullOrEmpty(prefix) && name.IndexOf(':') > 0)
					prefix = name.Substring(0, name.IndexOf(':'));
				// The picture is kept only for the attribute added below, not stored in the field
				// information.
				string picture = ((props & 4) != 0) ? fileDef.Picture : null;
				if ((props & 8) != 0)
					fld.offset = fileDef.Offset;
				if ((props & 16) != 0)
					fld.dims = fileDef.Dimensions;
				// Groups are stored under a "__CLA_CVar_" name, which AddInit builds again for the
				// name array, so the two must change together.
				string fieldName = fld.name;
				if (fld.type == FieldTypes.GROUP) {
					uint groupFields = fileDef.Fields;
					// The nested maker reads the group's own fields from the same input, so when
					// it returns, its constructors and store/retrieve builders already exist for
					// this type's code to call. Passing prefix by ref lets a prefix found inside
					// the group reach later fields and this type's methods.
					fld.groupMaker = new DynGroupMaker(DefineGroup(fld.name, builder), fileDef);
					fld.groupMaker.DefineGroup(ref prefix, groupFields);
					// The field is declared with the nested TypeBuilder, and the nested retrieve
					// and store builders become its getter and setter calls.
					fld.netType = fld.groupMaker.builder;
					fld.GetValue = fld.groupMaker.RetrieveMethod;
					fld.SetValue = fld.groupMaker.StoreMethod;
					fieldName = "__CLA_CVar_" + fld.name;
					done += groupFields;
				}
				else
					fld.netType = GetType(fld.type);
				// An array field is declared with the array type; its element count goes into the
				// attribute below, and the init method creates the array itself.
				fld.builder = builder.DefineField(fieldName, (fld.dims > 0) ? fld.GetArrayType() : fld.netType, FieldAttributes.Public);
				if (fld.extName != null)
					fld.builder.SetCustomAttribute(ClarionStructureMaker.NameBuilder(fld.extName));
				if (picture != null)
					fld.builder.SetCustomAttribute(ClarionStructureMaker.PictureBuilder(picture));
				if (fld.offset != 0)
					fld.builder.SetCustomAttribute(ClarionStructureMaker.OffsetBuilder(fld.offset));
				if (fld.dims > 0) {
					dimsNeeded = true;
					fld.builder.SetCustomAttribute(ClarionStructureMaker.ArrayBuilder(new int[] { fld.dims }));
				}
				// 500 is the value GetClaType returns for codes it does not list; those fields get
				// no type attribute.
				if (GetClaType(fld.type) != (EClaType) 500)
					fld.builder.SetCustomAttribute(ClarionStructureMaker.ClaTypeBuilder(GetClaType(fld.type)));
				fields.Add(fld);
			}
			// Methods are emitted only after every field exists, because they reference each field
			// builder and read dimsNeeded.
			AddMethods(prefix);
		}

		/// <summary>
		/// Null until DefineGroup has run AddMethods; a parent uses it as the group field's
		/// retrieve call, which takes a buffer and offset and returns the offset after the group.
		/// </summary>
		public MethodBuilder RetrieveMethod {
			get {
				return this.retrieveWithIntMethod;
			}
		}

		/// <summary>
		/// Null until AddMethods has run; a parent uses it as the group field's store call, with
		/// the same buffer, offset and returned offset as retrieve.
		/// </summary>
		public MethodBuilder StoreMethod {
			get {
				return this.storeWithIntMethod;
			}
		}

		public MethodBuilder CloneMethod {
			get {
				return this.cloneMethod;
			}
		}

		/// <summary>
		/// Built by AddConstructors; a parent maker's DoFld uses it when a prefix is known, and
		/// DefaultConstructor otherwise.
		/// </summary>
		public ConstructorBuilder StringConstructor {
			get {
				return this.stringConstructor;
			}
		}

		public ConstructorBuilder DefaultConstructor {
			get {
				return this.defaultConstructor;
			}
		}

		/// <summary>
		/// Reflection handles looked up on first use and then reused by every maker.
		/// </summary>
		static ConstructorInfo decimalConstructor = null;
		static ConstructorInfo claStringConstructor = null;
		static MethodInfo loadTypeMethod = null;
		static MethodInfo createInstanceMethod = null;
		
		static ConstructorInfo ClaStringConstructor {
			get {
				if (claStringConstructor == null)
					claStringConstructor = typeof(ClaString).GetConstructor(new Type[] { typeof(int), typeof(ClaString.EStringKind)});
				return claStringConstructor;
			}
		}
		
		MethodBuilder retrieveWithIntMethod;
		MethodBuilder storeWithIntMethod;
		MethodBuilder cloneMethod;
		ConstructorBuilder stringConstructor;
		ConstructorBuilder defaultConstructor;
		/// <summary>
		/// Maps an input type code, used as the index, to the runtime type of its field; null
		/// entries have no direct mapping here.
		/// </summary>
		static Type[] netTypes = {
									 null,				// 0
									 typeof(byte),		// 1
									 typeof(short),		// 2
									 typeof(ushort), 	// 3
									 typeof(ClaDate),	// 4
									 typeof(ClaTime), 	// 5
									 typeof(int), 		// 6
									 typeof(uint), 		// 7
									 typeof(float), 	// 8 
									 typeof(double), 	// 9
									 typeof(ClaDecimal), // 10
									 typeof(ClaDecimal), 	// 11
									 null, 				// 12
									 typeof(double),	// 13
									 typeof(double),	// 14
									 null,				// 15
									 null,				// 16
									 null, 				// 17
									 typeof(ClaString),	// 18
									 typeof(ClaString), // 19
									 typeof(ClaString) 	// 20
								 };

		/// <summary>
		/// Codes past the end of the table give null rather than throwing.
		/// </summary>
		static Type GetType(byte t) {
			if (t < netTypes.Length)
				return netTypes[t];
			return null;
		}
		
		/// <summary>
		/// Returns a type tag for the attribute only for the listed codes; any other code gets
		/// (EClaType) 500, which DefineGroup checks before adding the attribute.
		/// </summary>
		static EClaType GetClaType(byte t) {
			switch (t) {
				case FieldTypes.PDEC:
					return EClaType.ecsPdec;
				case FieldTypes.UDEC:
					return EClaType.ecsUdec;
				case FieldTypes.BFLOAT4:
					return EClaType.ecsDf4;
				case FieldTypes.BFLOAT8:
					return EClaType.ecsDf8;
				case FieldTypes.CSTRING:
					return EClaType.ecsCString;
				case FieldTypes.PSTRING:
					return EClaType.ecsPString;
				case FieldTypes.STRING:
					return EClaType.ecsString;
			}
			return (EClaType) 500;
		}

		static MethodInfo CloneArrayMethod {
			get {
				if (cloneArrayFunc == null)
					cloneArrayFunc = typeof(System.Array).GetMethod("Clone");
				return cloneArrayFunc;
			}
		}

		static MethodInfo CloneStringMethod {
			get {
				if (cloneStringFunc == null)
					cloneStringFunc = typeof(ClaString).GetMethod("Clone");
				return cloneStringFunc;
			}
		}

		/// <summary>
		/// Resolved on CGroup; AddClone uses it with Call to run the CGroup clone itself, and with
		/// Callvirt on nested group objects.
		/// </summary>
		static MethodInfo CloneGroupMethod {
			get {
				if (cloneGroupFunc == null)
					cloneGroupFunc = typeof(CGroup).GetMethod("__CLA____Clone");
				return cloneGroupFunc;
			}
		}
		
		/// <summary>
		/// Emits the private init method that both constructors call after the base constructor.
		/// Local 0 must be the string array declared first, because the name loop uses Ldloc_0 and
		/// Stloc_0. The method rebuilds both static tables on each construction, then gives every
		/// instance field its starting value.
		/// </summary>
		MethodBuilder AddInit(string prefix) {
			MethodBuilder meth = this.builder.DefineMethod("__CLA___ClaInit",
														   MethodAttributes.Private | MethodAttributes.HideBySig);
			ILGenerator generator = meth.GetILGenerator();
			generator.DeclareLocal(typeof(string[]));
			LocalBuilder dimCounter;
			if (this.dimsNeeded)
				dimCounter = generator.DeclareLocal(typeof(int));
			else
				dimCounter = null;

			LocalBuilder savedOffset = generator.DeclareLocal(typeof(int));
			
			// The array length is the field count of this type, so a nested group's inner fields
			// are not listed here, only the group field itself.
			EmitLdcI4(generator, fields.Count);
			generator.Emit(OpCodes.Newarr, typeof(string));
			generator.Emit(OpCodes.Stloc_0);
			
			int index = 0;
			foreach (FieldInformation fld in fields) {
				generator.Emit(OpCodes.Ldloc_0);
				EmitLdcI4(generator, index++);
				if (fld.type == FieldTypes.GROUP)
					generator.Emit(OpCodes.Ldstr, "__CLA_CVar_" + fld.name);
				else
					generator.Emit(OpCodes.Ldstr, fld.name);
				generator.Emit(OpCodes.Stelem_Ref);
			}
			generator.Emit(OpCodes.Ldloc_0);
			generator.Emit(OpCodes.Stsfld, fldNames);
			
			// A new Hashtable is created on each call and replaces the previous one in the static
			// field.
			generator.Emit(OpCodes.Newobj, typeof(System.Collections.Hashtable).GetConstructor(Type.EmptyTypes));
			generator.Emit(OpCodes.Stsfld, extNames);
			Type[] parms = new Type[2]{typeof(object),typeof(object)};
			MethodInfo add = typeof(System.Collections.Hashtable).GetMethod("Add", parms);
			
			index = 0;
			// The table maps a field's position in the name array to its external name; groups are
			// never added, but index still advances so later positions keep lining up.
			foreach (FieldInformation fld in fields) {
				if (fld.extName != null) {
					if (fld.type != FieldTypes.GROUP) {
						generator.Emit(OpCodes.Ldsfld, extNames);
						EmitLdcI4(generator, index);
						// Keys are boxed ints because Hashtable.Add takes object parameters.
						generator.Emit(OpCodes.Box, typeof(int));
						generator.Emit(OpCodes.Ldstr, fld.extName);
						generator.Emit(OpCodes.Callvirt, add);
					}
				}
				index++;
			}
			
			// Must be set before the loop below, because DoFld reads it when it emits nested group
			// construction.
			this.prefix = prefix;
			foreach (FieldInformation fld in fields) {
				// The this pointer goes first for every kind: the Stfld after it consumes it, or
				// DoDimmedFld's array store, or for DATE and TIME the Ldflda in DoFld, after which
				// Initobj zeroes the field in place and no store follows.
				generator.Emit(OpCodes.Ldarg_0);
				if (fld.dims > 0)
					DoDimmedFld(generator, fld, dimCounter, savedOffset);
				else {
					DoFld(generator, fld);
					switch(fld.type) {
						case FieldTypes.DATE:
						case FieldTypes.TIME:
							// these have been put directly into the field
							break;
						default:
							generator.Emit(OpCodes.Stfld, fld.builder);
							break;
					}
				}
			}
			
			generator.Emit(OpCodes.Ret);
			return meth;
		}

		LocalBuilder GetDimCounter(ILGenerator generator) {
			LocalBuilder dimCounter;
			if (this.dimsNeeded)
				dimCounter = generator.DeclareLocal(typeof(int));
			else
				dimCounter = null;
			return dimCounter;
		}

		void DoNonDimmedFld(ILGenerator generator, FieldInformation fld) {
			DoFld(generator, fld);
			switch(fld.type) {
				case FieldTypes.DATE:
				case FieldTypes.TIME:
					// these have been put directly into the field
					break;
				default:
					generator.Emit(OpCodes.Stfld, fld.builder);
					break;
			}
		}

		private delegate void DimCode (ILGenerator generator, FieldInformation fld, LocalBuilder dimCounter, LocalBuilder savedOffset);
		
		/// <summary>
		/// Emits a counted loop: counter = 0, jump to the test, body, counter + 1, and branch back
		/// while counter &lt; dims. The body emitter runs once at emit time, and its code runs dims
		/// times, so with dims 3 it runs for 0, 1 and 2. It needs the counter local, which exists
		/// only when dimsNeeded is set.
		/// </summary>
		void DoDimLoop(ILGenerator generator, FieldInformation fld, LocalBuilder dimCounter, LocalBuilder savedOffset, DimCode code) {
				Label WhileTest = generator.DefineLabel();
				Label WhileBody = generator.DefineLabel();
				generator.Emit(OpCodes.Ldc_I4_0);
				generator.Emit(OpCodes.Stloc_S, dimCounter);
				generator.Emit(OpCodes.Br, WhileTest);
				generator.MarkLabel(WhileBody);
				code(generator, fld, dimCounter, savedOffset);
				generator.Emit(OpCodes.Ldloc_S, dimCounter);
				generator.Emit(OpCodes.Ldc_I4_1);
				generator.Emit(OpCodes.Add);
				generator.Emit(OpCodes.Stloc_S, dimCounter);
				generator.MarkLabel(WhileTest);
				generator.Emit(OpCodes.Ldloc_S, dimCounter);
				EmitLdcI4(generator, fld.dims);
				generator.Emit(OpCodes.Blt, WhileBody);
		}

		/// <summary>
		/// Loop body for array setup: loads the array and index, DoFld pushes the starting value
		/// (for DATE, TIME and decimal codes it takes the element address first), and
		/// FieldInformation.SetElement, with false, emits the store.
		/// </summary>
		void InitDimCode(ILGenerator generator, FieldInformation fld, LocalBuilder dimCounter, LocalBuilder savedOffset) {
				generator.Emit(OpCodes.Ldarg_0);
				generator.Emit(OpCodes.Ldfld, fld.builder);
				generator.Emit(OpCodes.Ldloc_S, dimCounter);
				DoFld(generator, fld);
				fld.SetElement(generator, false);
		}

		/// <summary>
		/// Expects this on the stack; emits this.field = (T[]) Array.CreateInstance(typeof(T),
		/// dims), then sets each element in a loop. Both reflection handles are resolved once and
		/// cached.
		/// </summary>
		void DoDimmedFld(ILGenerator generator, FieldInformation fld, LocalBuilder dimCounter, LocalBuilder savedOffset) {
			if (loadTypeMethod == null)
				loadTypeMethod = typeof(Type).GetMethod("GetTypeFromHandle", new Type[]
																			{typeof(RuntimeTypeHandle)});
			if (createInstanceMethod == null)
				createInstanceMethod = typeof(Array).GetMethod("CreateInstance", new Type[]
																				   {typeof(Type), typeof(int)});

			generator.Emit(OpCodes.Ldtoken, fld.netType);
			generator.Emit(OpCodes.Call, loadTypeMethod);
			EmitLdcI4(generator, fld.dims);
			generator.Emit(OpCodes.Call, createInstanceMethod);
			generator.Emit(OpCodes.Castclass, fld.GetArrayType());
			generator.Emit(OpCodes.Stfld, fld.builder);

			DoDimLoop(generator, fld, dimCounter, savedOffset, new DimCode(InitDimCode));
		}
		
		/// <summary>
		/// Pushes the starting value for one field or element: zero for integer and floating codes,
		/// and a new ClaDecimal, ClaString or nested group object for the others. For DATE and TIME
		/// it zeroes the storage in place instead, so the caller must not store afterwards.
		/// </summary>
		void DoFld(ILGenerator generator, FieldInformation fld) {
			
			switch (fld.type) {
				case FieldTypes.BYTE:
				case FieldTypes.SHORT:
				case FieldTypes.USHORT:
				case FieldTypes.LONG:
				case FieldTypes.ULONG:
					generator.Emit(OpCodes.Ldc_I4_0);
					break;
				case FieldTypes.DATE:
				case FieldTypes.TIME:
					if (fld.dims > 0)
						generator.Emit(OpCodes.Ldelema, fld.netType);
					else
						generator.Emit(OpCodes.Ldflda, fld.builder);
					Type t = fld.type == FieldTypes.DATE ? typeof(ClaDate) : typeof(ClaTime);
					generator.Emit(OpCodes.Initobj, t);
					break;
				case FieldTypes.SREAL:
					generator.Emit(OpCodes.Ldc_R4, (float)0.0);
					break;
				case FieldTypes.REAL:
				case FieldTypes.BFLOAT8:
				case FieldTypes.BFLOAT4:
					generator.Emit(OpCodes.Ldc_R8, 0.0);
					break;
				case FieldTypes.PDEC:
				case FieldTypes.UDEC:
					if (fld.dims > 0)
						generator.Emit(OpCodes.Ldelema, typeof(ClaDecimal));
					// The ClaDecimal arguments are size*2-1, so a size of 5 gives 9, then places,
					// then kind 0 for PDEC or 1 for UDEC.
					EmitLdcI4(generator, (int) fld.size*2-1);
					EmitLdcI4(generator, (int) fld.places);
					if (fld.type == FieldTypes.PDEC)
						generator.Emit(OpCodes.Ldc_I4_0);
					else
						generator.Emit(OpCodes.Ldc_I4_1);
					if (decimalConstructor == null) {
						Type[] parms = new Type[]{typeof(int), typeof(int), typeof(ClaDecimal.EDecimalKind)};
						decimalConstructor = typeof(ClaDecimal).GetConstructor(parms);
					}
					generator.Emit(OpCodes.Newobj, decimalConstructor);
					break;
				case FieldTypes.CSTRING:
				case FieldTypes.PSTRING:
				case FieldTypes.STRING:
					// ClaString takes the size and a kind constant, 0, 2 or 3 by string code,
					// passed as EStringKind.
					EmitLdcI4(generator, (int) fld.size);
					switch (fld.type) {
						case FieldTypes.CSTRING:
							generator.Emit(OpCodes.Ldc_I4_0);
							break;
						case FieldTypes.PSTRING:
							generator.Emit(OpCodes.Ldc_I4_2);
							break;
						case FieldTypes.STRING:
							generator.Emit(OpCodes.Ldc_I4_3);
							break;
					}
					generator.Emit(OpCodes.Newobj, ClaStringConstructor);
					break;
				// The nested maker's constructors already exist, because its DefineGroup ran while
				// this type's fields were being read.
				case FieldTypes.GROUP:
				default:
					if (prefix != null) {
						generator.Emit(OpCodes.Ldstr, prefix);
						ConstructorBuilder str = fld.groupMaker.StringConstructor;
						generator.Emit(OpCodes.Newobj, str);
					}
					else {
						ConstructorBuilder def = fld.groupMaker.DefaultConstructor;
						generator.Emit(OpCodes.Newobj, def);
					}
					break;
			}
		}
		
		static MethodInfo cloneArrayFunc = null;
		static MethodInfo cloneStringFunc = null;
		static MethodInfo cloneGroupFunc = null;

		/// <summary>
		/// Both constructors run the matching CGroup base constructor and then the init method, so
		/// the field starting values are the same either way; the string form passes its argument
		/// on to CGroup(string).
		/// </summary>
		void AddConstructors(string prefix) {
			MethodInfo init = AddInit(prefix);
			ConstructorBuilder def = this.builder.DefineConstructor(MethodAttributes.Public |
																	 MethodAttributes.HideBySig,
																	 CallingConventions.Standard | CallingConventions.HasThis,
																	 Type.EmptyTypes);
			defaultConstructor = def;
			ILGenerator generator = def.GetILGenerator();
			generator.Emit(OpCodes.Ldarg_0);
			generator.Emit(OpCodes.Call, typeof(CGroup).GetConstructor(Type.EmptyTypes));
			generator.Emit(OpCodes.Ldarg_0);
			generator.Emit(OpCodes.Call, init);
			generator.Emit(OpCodes.Ret);

			Type[] parms = new Type[1]{typeof(string)};
			ConstructorBuilder str = this.builder.DefineConstructor(MethodAttributes.Public |
																	 MethodAttributes.HideBySig,
																	 CallingConventions.Standard | CallingConventions.HasThis,
																	 parms);
			stringConstructor = str;
			generator = str.GetILGenerator();
			generator.Emit(OpCodes.Ldarg_0);
			generator.Emit(OpCodes.Ldarg_1);
			generator.Emit(OpCodes.Call, typeof(CGroup).GetConstructor(parms));
			generator.Emit(OpCodes.Ldarg_0);
			generator.Emit(OpCodes.Call, init);
			generator.Emit(OpCodes.Ret);
		}

		/// <summary>
		/// Copies one field that is not an array from the source held in local 0. Strings go
		/// through AssignString and groups through CopyFrom on this instance's existing object, so
		/// that field reference is not replaced; other fields are assigned by value.
		/// </summary>
		void DoCopyFld(ILGenerator generator, FieldInformation fld) {
			generator.Emit(OpCodes.Ldarg_0);
			switch (fld.type) {
				case FieldTypes.CSTRING:
				case FieldTypes.PSTRING:
				case FieldTypes.STRING:
				case FieldTypes.GROUP:
					generator.Emit(OpCodes.Ldfld, fld.builder);
					generator.Emit(OpCodes.Ldloc_0);
					generator.Emit(OpCodes.Ldfld, fld.builder);
					if (fld.type == FieldTypes.GROUP) {
						generator.Emit(OpCodes.Callvirt, FieldInformation.CopyFromMethod);
					}
					else {
						generator.Emit(OpCodes.Callvirt, FieldInformation.AssignStringMethod);
					}
					break;
				default:			
					generator.Emit(OpCodes.Ldloc_0);
					generator.Emit(OpCodes.Ldfld, fld.builder);
					generator.Emit(OpCodes.Stfld, fld.builder);
					break;
			}
		}

		/// <summary>
		/// Per element: loads this array and the index, then the element itself for reference codes
		/// or its address for DATE, TIME and decimal codes, then the source element, and SetElement
		/// with true emits the copy.
		/// </summary>
		void CopyDimCode(ILGenerator generator, FieldInformation fld, LocalBuilder dimCounter, LocalBuilder savedOffset) {
			generator.Emit(OpCodes.Ldarg_0);
			generator.Emit(OpCodes.Ldfld, fld.builder);
			generator.Emit(OpCodes.Ldloc_S, dimCounter);
			switch (fld.type) {
				case FieldTypes.CSTRING:
				case FieldTypes.PSTRING:
				case FieldTypes.STRING:
				case FieldTypes.GROUP:
					generator.Emit(OpCodes.Ldelem_Ref);
					break;
				case FieldTypes.DATE:
				case FieldTypes.TIME:
				case FieldTypes.PDEC:
				case FieldTypes.UDEC:
					generator.Emit(OpCodes.Ldelema, fld.netType);
					break;
			} 
			generator.Emit(OpCodes.Ldloc_0);
			generator.Emit(OpCodes.Ldfld, fld.builder);
			generator.Emit(OpCodes.Ldloc_S, dimCounter);
			fld.GetElement(generator);
			fld.SetElement(generator, true);
		}
		
		/// <summary>
		/// Emits the public copy method: it casts the argument to this type into local 0, lets
		/// CGroup copy its own state, then copies each field. The cast throws InvalidCastException
		/// for an argument of another type. Local 0 must be declared first, because the copy
		/// helpers read it with Ldloc_0.
		/// </summary>
		void AddCopyFrom() {
			Type[] parms = new Type[1]{typeof(object)};
			MethodBuilder meth = this.builder.DefineMethod("___CLA_CopyFrom",
														   MethodAttributes.Public |
														   MethodAttributes.Virtual |
														   MethodAttributes.HideBySig,
														   typeof(void), parms);
			ILGenerator generator = meth.GetILGenerator();
			generator.DeclareLocal(builder);
			LocalBuilder dimCounter;
			if (this.dimsNeeded)
				dimCounter = generator.DeclareLocal(typeof(int));
			else
				dimCounter = null;
			LocalBuilder savedOffset = generator.DeclareLocal(typeof(int));
			generator.Emit(OpCodes.Ldarg_1);
			generator.Emit(OpCodes.Castclass, builder);
			generator.Emit(OpCodes.Stloc_0);
			generator.Emit(OpCodes.Ldarg_0);
			generator.Emit(OpCodes.Ldarg_1);
			// Call, not Callvirt, runs the CGroup method itself without virtual dispatch.
			generator.Emit(OpCodes.Call, (typeof(CGroup)).GetMethod("___CLA_CopyFrom"));
			foreach (FieldInformation fld in fields) {
				if (fld.dims > 0)
					DoDimLoop(generator, fld, dimCounter, savedOffset, new DimCode(CopyDimCode));
				else
					DoCopyFld(generator, fld);
			}
			
			generator.Emit(OpCodes.Ret);
		}

		/// <summary>
		/// Emits a private explicit implementation of IClaClass.__CLA_CopyFrom that hands the
		/// argument to CGroup.__CLA_CopyFrom; DefineMethodOverride binds it to the interface slot,
		/// since its name differs from the interface method's.
		/// </summary>
		void AddICopyFrom() {
			Type[] parms = new Type[1]{typeof(object)};
			MethodBuilder meth = this.builder.DefineMethod("Clarion.IClaClass.__CLA_CopyFrom",
														   MethodAttributes.Private | MethodAttributes.Virtual |
														   MethodAttributes.HideBySig |
														   MethodAttributes.NewSlot,
														   typeof(void), parms);
			ILGenerator generator = meth.GetILGenerator();
			generator.Emit(OpCodes.Ldarg_0);
			generator.Emit(OpCodes.Ldarg_1);
			generator.Emit(OpCodes.Call, (typeof(CGroup)).GetMethod("__CLA_CopyFrom"));
			generator.Emit(OpCodes.Ret);
			this.builder.DefineMethodOverride(meth, typeof(IClaClass).GetMethod("__CLA_CopyFrom", parms));
		}
		
		/// <summary>
		/// Per element: clone.field[i] = (T) this.field[i] cloned through the group or string
		/// clone, so the cloned array holds new element objects instead of the source's.
		/// </summary>
		void CloneDimCode(ILGenerator generator, FieldInformation fld, LocalBuilder dimCounter, LocalBuilder savedOffset) {
			generator.Emit(OpCodes.Ldloc_0);
			generator.Emit(OpCodes.Ldfld, fld.builder);
			generator.Emit(OpCodes.Ldloc_S, dimCounter);
			generator.Emit(OpCodes.Ldarg_0);
			generator.Emit(OpCodes.Ldfld, fld.builder);
			generator.Emit(OpCodes.Ldloc_S, dimCounter);
			fld.GetElement(generator);
			if (fld.type == FieldTypes.GROUP)
				generator.Emit(OpCodes.Callvirt, CloneGroupMethod);
			else
				generator.Emit(OpCodes.Callvirt, CloneStringMethod);
			generator.Emit(OpCodes.Castclass, fld.netType);
			generator.Emit(OpCodes.Stelem_Ref);
		}
		
		/// <summary>
		/// Emits __CLA____Clone. The CGroup clone makes the copy, held in local 0, then each array,
		/// string and group field gets its own copy, so these objects are not shared with the
		/// source. Local 0 must be declared first for CloneDimCode.
		/// </summary>
		void AddClone() {
			MethodBuilder clone = this.builder.DefineMethod("__CLA____Clone",
															MethodAttributes.Public |
															MethodAttributes.Virtual |
															MethodAttributes.HideBySig,
															typeof(CGroup), Type.EmptyTypes);
			cloneMethod = clone;
			ILGenerator generator = clone.GetILGenerator();
			generator.DeclareLocal(builder);
			LocalBuilder dimCounter;
			if (this.dimsNeeded)
				dimCounter = generator.DeclareLocal(typeof(int));
			else
				dimCounter = null;
			LocalBuilder savedOffset = generator.DeclareLocal(typeof(int));
			generator.Emit(OpCodes.Ldarg_0);
			// Call runs the CGroup clone directly, without virtual dispatch.
			generator.Emit(OpCodes.Call, CloneGroupMethod);
			generator.Emit(OpCodes.Castclass, builder);
			generator.Emit(OpCodes.Stloc_0);

			foreach (FieldInformation fld in fields) {
				// The reference fields, arrays, strings and groups, are replaced here; plain values
				// were copied by the base clone.
				if (fld.dims > 0 || (fld.type == FieldTypes.CSTRING ||
								      fld.type == FieldTypes.PSTRING ||
								      fld.type == FieldTypes.STRING ||
								      fld.type == FieldTypes.GROUP)) {
					
					generator.Emit(OpCodes.Ldloc_0);
					generator.Emit(OpCodes.Ldarg_0);
					generator.Emit(OpCodes.Ldfld, fld.builder);
					// Array.Clone copies only the array, so arrays of strings or groups get an
					// element loop after the store below.
					if (fld.dims > 0) {
						if (cloneArrayFunc == null)
							cloneArrayFunc = typeof(System.Array).GetMethod("Clone");
						generator.Emit(OpCodes.Callvirt, cloneArrayFunc);
					}
					else if (fld.type == FieldTypes.GROUP) {
						if (cloneGroupFunc == null)
							cloneGroupFunc = typeof(CGroup).GetMethod("__CLA____Clone");
						generator.Emit(OpCodes.Callvirt, cloneGroupFunc);
					}
					else {
						if (cloneStringFunc == null)
							cloneStringFunc = typeof(ClaString).GetMethod("Clone");
						generator.Emit(OpCodes.Callvirt, cloneStringFunc);
					}
					generator.Emit(OpCodes.Castclass, (fld.dims > 0) ? fld.GetArrayType() : fld.netType);
					generator.Emit(OpCodes.Stfld, fld.builder);
					if (fld.dims > 0) {
						switch (fld.type) {
							case FieldTypes.CSTRING:
							case FieldTypes.PSTRING:
							case FieldTypes.STRING:
							case FieldTypes.GROUP:
								DoDimLoop(generator, fld, dimCounter, savedOffset, new DimCode(CloneDimCode));
								break;
						}
					}
				}
			}
			generator.Emit(OpCodes.Ldloc_0);
			generator.Emit(OpCodes.Ret);
		}

		/// <summary>
		/// Expects the buffer and the field value or address on the stack (for a group, only its
		/// object), emits the call with the running offset in argument 2, then advances that
		/// offset. A plain field advances by its size, so offset 10 and size 4 leave 14; a group's
		/// returned offset replaces it. With an explicit offset the access happens at offset minus
		/// its absolute value, and the saved offset is put back afterwards: offset 20 with field
		/// offset -4 uses 16 and leaves 20.
		/// </summary>
		void DoStoreOrRetrieveFld(ILGenerator generator, FieldInformation fld, LocalBuilder savedOffset) {
			if (fld.offset != 0) {
				generator.Emit(OpCodes.Ldarg_2);
				generator.Emit(OpCodes.Stloc_S, savedOffset);
				generator.Emit(OpCodes.Ldarg_2);
				EmitLdcI4(generator, Math.Abs(fld.offset));
				generator.Emit(OpCodes.Sub);
				generator.Emit(OpCodes.Starg_S, (byte) 2);
			}
			// A nested group method is called on the group object with the buffer as its first
			// argument, so the buffer is pushed here, after the object.
			if (fld.type == FieldTypes.GROUP)
				generator.Emit(OpCodes.Ldarg_1);
			generator.Emit(OpCodes.Ldarg_2);
			
			if (doingRetrieve)
				generator.Emit(OpCodes.Callvirt, fld.GetValue);
			else
				generator.Emit(OpCodes.Callvirt, fld.SetValue);

			if (fld.type != FieldTypes.GROUP) {
				if (fld.offset != 0) {
					generator.Emit(OpCodes.Ldloc_S, savedOffset);
				}
				else {
					generator.Emit(OpCodes.Ldarg_2);
					EmitLdcI4(generator, (int)fld.size);
					generator.Emit(OpCodes.Add);
				}
			}
			else {
				if (fld.offset != 0) {
					generator.Emit(OpCodes.Starg_S, (byte) 2);
					generator.Emit(OpCodes.Ldloc_S, savedOffset);
				}
			}
			generator.Emit(OpCodes.Starg_S, (byte) 2);
		}
		
		/// <summary>
		/// Per element: retrieve passes the element reference for strings and groups and the
		/// element address for other codes, so that values can be written back; store passes the
		/// element through GetElement. Each element moves the offset as a single field would.
		/// </summary>
		void StoreOrRetrieveDimCode(ILGenerator generator, FieldInformation fld, LocalBuilder dimCounter, LocalBuilder savedOffset) {
			if (fld.type != FieldTypes.GROUP)
				generator.Emit(OpCodes.Ldarg_1);
			generator.Emit(OpCodes.Ldarg_0);
			generator.Emit(OpCodes.Ldfld, fld.builder);
			generator.Emit(OpCodes.Ldloc_S, dimCounter);
			if (doingRetrieve) {
				switch (fld.type) {
					case FieldTypes.CSTRING:
					case FieldTypes.PSTRING:
					case FieldTypes.STRING:
					case FieldTypes.GROUP:
						generator.Emit(OpCodes.Ldelem_Ref);
						break;
					default:
						generator.Emit(OpCodes.Ldelema, fld.netType);
						break;
				}				
			}
			else
				fld.GetElement(generator);
			DoStoreOrRetrieveFld(generator, fld, savedOffset);
		}

		/// <summary>
		/// Emits, for the mode in doingRetrieve, a method that takes a buffer and a start offset,
		/// walks the fields in declaration order and returns the offset after the last one. It then
		/// emits a void wrapper, named with three underscores, that starts at offset 0 and discards
		/// the result.
		/// </summary>
		void AddStoreOrRetrieve() {
			Type[] parms = {typeof(CGroupBuffer),typeof(int)};
			MethodBuilder method;
			if (doingRetrieve) {
				method = this.builder.DefineMethod("__CLA____Retrieve",
															   MethodAttributes.Public
															   | MethodAttributes.HideBySig,
															   typeof(int),
															   parms);
				retrieveWithIntMethod = method;
				
			}
			else {

				method = this.builder.DefineMethod("__CLA____Store",
															   MethodAttributes.Public
															   | MethodAttributes.HideBySig,
															   typeof(int),
															   parms);
				storeWithIntMethod = method;
			}
			method.DefineParameter(1, System.Reflection.ParameterAttributes.None, "__buf");
			method.DefineParameter(2, System.Reflection.ParameterAttributes.None, "offset");

			ILGenerator generator = method.GetILGenerator();
			LocalBuilder dimCounter;
			if (this.dimsNeeded)
				dimCounter = generator.DeclareLocal(typeof(int));
			else
				dimCounter = null;
			LocalBuilder savedOffset = generator.DeclareLocal(typeof(int));
			
			foreach (FieldInformation fld in fields) {
				if (fld.dims > 0) {
					DoDimLoop(generator, fld, dimCounter, savedOffset, new DimCode(StoreOrRetrieveDimCode));
					continue;
				}

				// Groups push only their object, since DoStoreOrRetrieveFld adds the buffer after
				// it; other fields push the buffer first.
				if (fld.type != FieldTypes.GROUP)
					generator.Emit(OpCodes.Ldarg_1);
				generator.Emit(OpCodes.Ldarg_0);
				switch (fld.type) {
					case FieldTypes.CSTRING:
					case FieldTypes.PSTRING:
					case FieldTypes.STRING:
					case FieldTypes.GROUP:
						generator.Emit(OpCodes.Ldfld, fld.builder);
						break;
					default:
						// Retrieve passes the address of value fields so that the callee can write
						// into this object; store passes the value.
						if (doingRetrieve)
							generator.Emit(OpCodes.Ldflda, fld.builder);
						else
							generator.Emit (OpCodes.Ldfld, fld.builder);
						break;
				}	
				DoStoreOrRetrieveFld(generator, fld, savedOffset);
			}
			// After retrieving, CGroup.OnPropertyChanged is called once for the whole group, not
			// once per field.
			if (doingRetrieve) {
				generator.Emit(OpCodes.Ldarg_0);
				generator.Emit(OpCodes.Call, (typeof(CGroup)).GetMethod("OnPropertyChanged", Type.EmptyTypes));
			}
			generator.Emit(OpCodes.Ldarg_2);
			generator.Emit(OpCodes.Ret);

			Type[] wrapperParms = {typeof(CGroupBuffer)};
			MethodBuilder wrapper;
			if (doingRetrieve) {
				wrapper = this.builder.DefineMethod("__CLA___Retrieve",
															   MethodAttributes.Public
															   | MethodAttributes.Virtual,
															   typeof(void),
															   wrapperParms);
			}
			else {
				wrapper = this.builder.DefineMethod("__CLA___Store",
															   MethodAttributes.Public
															   | MethodAttributes.Virtual,
															   typeof(void),
															   wrapperParms);
			}
			ILGenerator gen = wrapper.GetILGenerator();
			gen.Emit(OpCodes.Ldarg_0);
			gen.Emit(OpCodes.Ldarg_1);
			gen.Emit(OpCodes.Ldc_I4_0);
			gen.Emit(OpCodes.Call, method);
			gen.Emit(OpCodes.Pop);
			gen.Emit(OpCodes.Ret);
		}

		void AddRetrieve() {
			doingRetrieve = true;
			AddStoreOrRetrieve();
		}
		
		void AddStore() {
			doingRetrieve = false;
			AddStoreOrRetrieve();
		}

		/// <summary>
		/// The size returned is the GroupSize read when DefineGroup began, fixed in the emitted
		/// code.
		/// </summary>
		void AddGetSize() {
			MethodBuilder getSize = this.builder.DefineMethod("__CLA___GetSize",
															  MethodAttributes.Public
															  | MethodAttributes.Virtual
															  | MethodAttributes.HideBySig,
															  typeof(int),
															  Type.EmptyTypes);
			ILGenerator generator = getSize.GetILGenerator();
			EmitLdcI4(generator, size);
			generator.Emit(OpCodes.Ret);
		}

		/// <summary>
		/// Order matters: AddConstructors runs AddInit, which sets prefix. The first pass sets
		/// retrieveWithIntMethod and the second storeWithIntMethod, each selected by doingRetrieve,
		/// which is set just before the call.
		/// </summary>
		void AddMethods(string prefix) {
			AddConstructors(prefix);
			AddCopyFrom();
			AddICopyFrom();
			AddClone();
			doingRetrieve = true;
			AddStoreOrRetrieve();
			doingRetrieve = false;
			AddStoreOrRetrieve();
			AddGetSize();
		}

		/// <summary>
		/// Emits the shortest int constant form: its own opcode for 0 to 8, the one-byte Ldc_I4_S
		/// for other values from -127 to 127, and the four-byte Ldc_I4 beyond. The byte cast stores
		/// -1 as 0xFF, which the runtime sign-extends back; 100 takes the short form and 200 the
		/// long one.
		/// </summary>
		public static void EmitLdcI4(ILGenerator generator, int val) {
			switch (val) {
				case 0:
					generator.Emit(OpCodes.Ldc_I4_0);
					break;
				case 1:
					generator.Emit(OpCodes.Ldc_I4_1);
					break;
				case 2:
					generator.Emit(OpCodes.Ldc_I4_2);
					break;
				case 3:
					generator.Emit(OpCodes.Ldc_I4_3);
					break;
				case 4:
					generator.Emit(OpCodes.Ldc_I4_4);
					break;
				case 5:
					generator.Emit(OpCodes.Ldc_I4_5);
					break;
				case 6:
					generator.Emit(OpCodes.Ldc_I4_6);
					break;
				case 7:
					generator.Emit(OpCodes.Ldc_I4_7);
					break;
				case 8:
					generator.Emit(OpCodes.Ldc_I4_8);
					break;
				default:
					if (val < 128 && val > -128)
						generator.Emit(OpCodes.Ldc_I4_S, unchecked((byte) val));
					else
						generator.Emit(OpCodes.Ldc_I4, val);
					break;
			}
		}

		/// <summary>
		/// Creates this type, then recurses into each group field's maker, and returns only the
		/// outer type; it walks the field list, so DefineGroup must have run first.
		/// </summary>
		public Type CompleteGroups() {
			Type ret = this.builder.CreateType();
			foreach (FieldInformation fld in fields) {
				if (fld.type == FieldTypes.GROUP)
					fld.groupMaker.CompleteGroups();
			}
			return ret;
		}

		/// <summary>
		/// Defines a public nested type under the given builder that derives from CGroup,
		/// implements IClaClass and carries the NotTypeOnly attribute; the instance DefineGroup
		/// then fills it.
		/// </summary>
		public static TypeBuilder DefineGroup(string name, TypeBuilder builder) {
			TypeBuilder tb = builder.DefineNestedType(name,
																			 TypeAttributes.NestedPublic,
																			 typeof(CGroup),
																			 new Type[] {typeof(IClaClass)});
			tb.SetCustomAttribute(ClarionStructureMaker.NotTypeOnlyBuilder);
			return tb;
		}
	}
}
