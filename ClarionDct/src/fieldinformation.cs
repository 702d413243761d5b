using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace Clarion.Dct
{
	/// <summary>
	/// Used to store information about a "field", which can be a scalar or array. This class
	/// is used by structuremaker to build the various types of C# structures and classes used
	/// in the DynFile handling.
	/// </summary>
	class FieldInformation
	{
		#region Static Variables
		/// <summary>
		/// The class getter methods
		/// </summary>
		private static Hashtable getMethods = new Hashtable();

		/// <summary>
		/// The class setter methods
		/// </summary>
		private static Hashtable setMethods = new Hashtable();
        /// <summary>
        /// The CString.AssignString method
        /// </summary>
        private static MethodInfo assignStringMethod = null;

        /// <summary>
        /// The IClaclass.CopyFrom method
        /// </summary>
        private static MethodInfo copyFromMethod = null;

        /// <summary>
        /// The type of an array of each Clarion type (except groups and string arrays)
        /// </summary>
        public static Type[] arrayTypes = new Type[] { 
            null, 
            typeof(Byte[]),
            typeof(Int16[]), 
            typeof(UInt16[]), 
            typeof(ClaDate[]),
            typeof(ClaTime[]), 
            typeof(Int32[]),
            typeof(UInt32[]),
            typeof(float[]),
            typeof(double[]),
            typeof(ClaDecimal[]), 
            typeof(ClaDecimal[]),
            null,
            typeof(double[]),
            typeof(double[]),
            null, 
            null, 
            null,
            typeof(ClaString[]),
            typeof(ClaString[]),
            typeof(ClaString[]),
        };

		#endregion

		#region Variables
		/// <summary>
		/// The name of this field (or prefix-name if in a group)
		/// </summary>
		public string name = null;
        /// <summary>
        /// The external name of this field.
        /// </summary>
        public string extName = null;

		/// <summary>
		/// The FieldBuilder for this field
		/// </summary>
		public FieldBuilder builder = null;

		/// <summary>
		/// The Clarion type of this field
		/// </summary>
		public Byte type = 0;

		/// <summary>
		/// The .NET type of this field (except for strings)
		/// </summary>
		public Type netType = null;

		/// <summary>
		/// 0 if a scalar, 1 or more if an array
		/// </summary>
		public int dims = 0;

		/// <summary>
		/// The size of the field (in bytes)
		/// </summary>
		public uint size = 0;

		/// <summary>
		/// INTERNAL USE ONLY! DO NOT USE!
		/// 
		/// More metadata...
		/// </summary>
		public uint places = 0;

        /// <summary>
        /// The offset to the first byte of this field from the start of the CFile buffer
        /// </summary>
        public int offset = 0;

		/// <summary>
		/// If this is a group, then the group maker will be used to make a structure for the group
		/// that maintains the prefix-name requirements of the fields under the group.
		/// </summary>
		public DynGroupMaker groupMaker = null;
		#endregion

		
		/// <summary>
		/// Gets a List of Types containing just one item: Int32.
		/// </summary>
		/// <returns></returns>
		private List<Type> GetParamList()
		{
			List<Type> paramList = new List<Type>(1);
			paramList.Add(typeof(Int32));
			return paramList;
		}

		/// <summary>
		/// For each type, initialize its get or set method
		/// </summary>
		/// <param name="table">Table to store methods in</param>
		/// <param name="firstLetter">First letter of method</param>
		unsafe private void InitMethod(Hashtable table, sbyte* firstLetter)
		{
			// firstLetter supplies the leading 'G' or 'S', so the names become CGroupBuffer
			// getters or setters such as GetSystem_Int32. Codes 12, 15, 16 and 17 add no suffix
			// and look up only the bare letter. The result is cached per type code in a table
			// shared by all instances.
			String methodName = new String(firstLetter);
			switch (this.type)
			{
				case FieldTypes.BYTE: methodName += "etSystem_Byte"; break;
				case FieldTypes.SHORT: methodName += "etSystem_Int16"; break;
				case FieldTypes.USHORT: methodName += "etSystem_UInt16"; break;
				case FieldTypes.DATE: methodName += "etClarion_ClaDate"; break;
				case FieldTypes.TIME: methodName += "etClarion_ClaTime"; break;
				case FieldTypes.LONG: methodName += "etSystem_Int32"; break;
				case FieldTypes.ULONG: methodName += "etSystem_UInt32"; break;
				case FieldTypes.SREAL: methodName += "etSystem_Single"; break;
				case FieldTypes.REAL: methodName += "etSystem_Double"; break;
				case FieldTypes.UDEC: methodName += "etClarion_ClaDecimal"; break;
				case FieldTypes.PDEC: methodName += "etClarion_PDecimal"; break;
				case 12: break;
				case FieldTypes.BFLOAT4: methodName += "etClarion_BFloat4"; break;
				case FieldTypes.BFLOAT8: methodName += "etClarion_BFloat8"; break;
				case 15: break;
				case 16: break;
				case 17: break;
				case FieldTypes.STRING: methodName += "etClarion_ClaString"; break;
				case FieldTypes.CSTRING: methodName += "etClarion_CString"; break;
				case FieldTypes.PSTRING: methodName += "etClarion_PString"; break;
			}
			table[this.type] = typeof(CGroupBuffer).GetMethod(methodName);
		}



		/// <summary>
		/// The CGroupBuffer getter or setter of this field's type, looked up once per type
		/// </summary>
		unsafe private MethodInfo BufferMethod(Hashtable table, sbyte letter)
		{
			if (table[this.type] == null)
			{
				sbyte* firstLetter = stackalloc sbyte[2];
				firstLetter[0] = letter;
				firstLetter[1] = 0;
				InitMethod(table, firstLetter);
			}
			return (MethodInfo)table[this.type];
		}

		/// <summary>
		/// Get the CLR array type (if this is an array)
		/// </summary>
		/// <returns>The array type</returns>
		public Type GetArrayType()
		{
            // Code 22 (group) builds its array type from netType at run time. Codes at or past the
            // table length get null.
            if (type == FieldTypes.GROUP)
                return netType.MakeArrayType();
            else if (type < arrayTypes.Length)
                return arrayTypes[type];
            else
                return null;

		}

		/// <summary>
		/// Constructor for a FieldInformation structure
		/// </summary>
		public FieldInformation()
		{
			// getMethod and addressMethod are cleared here, but the other private method slots
			// stay at their defaults.
			getMethod = null;
			addressMethod = null;
			groupMaker = null;
		}

        /// <summary>
        /// Gets the copyFrom method used on string's and group's generic reference methods
        /// </summary>
        public static MethodInfo CopyFromMethod
        {
            get 
            {
               // Lazily resolved and cached. Looks up __CLA_CopyFrom(object) on IClaClass, so
               // group elements can be copied into rather than replaced.
               if (copyFromMethod == null) 
               copyFromMethod = typeof(IClaClass).GetMethod("__CLA_CopyFrom", new Type[]{typeof(object)});
                return copyFromMethod;
            }
        }

        /// <summary>
        /// Gets the AssignString method used on string reference objects
        /// </summary>
        public static MethodInfo AssignStringMethod
        {
            get 
            {
                if (assignStringMethod == null) 
                assignStringMethod = typeof(ClaString).GetMethod("AssignString", new Type[]{typeof(ClaString)});
                return assignStringMethod;
            }
        }

        /// <summary>
        /// The method used to get a value from this field/property. Only set for groups; other
        /// types get their CGroupBuffer getter
        /// </summary>
        public MethodInfo GetValue
        {
            get { return (type == FieldTypes.GROUP) ? groupGetMethod : BufferMethod(getMethods, (sbyte)'G'); }
            set 
            {
                // Ignored unless type is 22, so type must be set before assigning the group
                // accessors.
                if (type == FieldTypes.GROUP) 
                    groupGetMethod = value;
            }
        }

        /// <summary>
        /// The method used to set a value in this field/property. Only set for groups; other
        /// types get their CGroupBuffer setter.
        /// </summary>
        public MethodInfo SetValue
        {
            get { return (type == FieldTypes.GROUP) ? groupSetMethod : BufferMethod(setMethods, (sbyte)'S'); }
            set 
            {
                if (type == FieldTypes.GROUP) 
                    groupSetMethod = value;
            }
        }

        /// <summary>
        /// The method used to get the bounds
        /// </summary>
        private MethodInfo getUpperBoundsMethod;

        /// <summary>
        /// The method used to get a value from this field
        /// </summary>
		private MethodInfo getMethod;

        /// <summary>
        /// The method used to get the address of this field
        /// </summary>
        private MethodInfo addressMethod;


        /// <summary>
        /// The string constructor (for strings only)
        /// </summary>
        private ConstructorInfo stringConstructor;

        private MethodInfo groupGetMethod;
        private MethodInfo groupSetMethod;

		/// <summary>
		/// Emits code to retrieve an element of an array of this type
		/// </summary>
		/// <param name="generator">The generator to use to emit code</param>
		public void GetElement(ILGenerator generator)
		{
			// Expects the array reference and the index already on the IL stack. Struct types 4,
			// 5, 10 and 11 are loaded through their address with Ldelema and Ldobj, because there
			// is no typed ldelem opcode for them. Codes that emit nothing leave the stack
			// unchanged.
			switch (type)
			{
				case FieldTypes.BYTE: generator.Emit(OpCodes.Ldelem_U1); break;
				case FieldTypes.SHORT: generator.Emit(OpCodes.Ldelem_I2); break;
				case FieldTypes.USHORT: generator.Emit(OpCodes.Ldelem_U2); break;
				case FieldTypes.DATE: 
				case FieldTypes.TIME: 
				case FieldTypes.UDEC:
				case FieldTypes.PDEC:
					generator.Emit(OpCodes.Ldelema, netType);
					generator.Emit(OpCodes.Ldobj, netType);
					break;
				case FieldTypes.LONG: generator.Emit(OpCodes.Ldelem_I4); break;
				case FieldTypes.ULONG: generator.Emit(OpCodes.Ldelem_U4); break;
				case FieldTypes.SREAL: generator.Emit(OpCodes.Ldelem_R4); break;
				case FieldTypes.REAL:
				case FieldTypes.BFLOAT4:
				case FieldTypes.BFLOAT8: generator.Emit(OpCodes.Ldelem_R8); break;
				case 12: break;
				case 15: break;
				case 16: break;
				case 17: break;
				case FieldTypes.STRING:
				case FieldTypes.CSTRING:
				case FieldTypes.PSTRING:
				case FieldTypes.GROUP: generator.Emit(OpCodes.Ldelem_Ref); break;
				case 21: break;
			}
		}

        /// <summary>
        /// Emits code to set an element of an array of this type
        /// </summary>
        /// <param name="generator">The generator to use to emit code</param>
        public void SetElement(ILGenerator generator, bool forCopy)
        {
            // Without forCopy, a plain element store is used, and it expects array, index and
            // value on the stack. With forCopy, strings and groups copy their contents into the
            // existing element object, so the stack must hold that element and the source rather
            // than array and index. The same is true for dates and times using Stobj, which needs
            // the element address. Dates and times emit nothing when forCopy is false. Codes 2 and
            // 3 share Stelem_I2, and codes 6 and 7 share Stelem_I4, since signedness does not
            // matter on store.
            switch (type)
            {
                case FieldTypes.BYTE: generator.Emit(OpCodes.Stelem_I1); break;
                case FieldTypes.SHORT:
                case FieldTypes.USHORT: generator.Emit(OpCodes.Stelem_I2); break;
                case FieldTypes.DATE:
                case FieldTypes.TIME:
                    if (forCopy)
                        generator.Emit(OpCodes.Stobj, netType);
                    break;
                case FieldTypes.LONG:
                case FieldTypes.ULONG: generator.Emit(OpCodes.Stelem_I4); break;
                case FieldTypes.SREAL: generator.Emit(OpCodes.Stelem_R4); break;
                case FieldTypes.REAL:
                case FieldTypes.BFLOAT4:
                case FieldTypes.BFLOAT8: generator.Emit(OpCodes.Stelem_R8); break;
                case FieldTypes.UDEC:
                // Both decimal codes store through Stobj with ClaDecimal regardless of forCopy, so
                // the stack must hold an element address, not array and index.
                case FieldTypes.PDEC: generator.Emit(OpCodes.Stobj, typeof(ClaDecimal)); break;
                case 12: break;
                case 15: break;
                case 16: break;
                case 17: break;
                case FieldTypes.STRING:
                case FieldTypes.CSTRING:
                case FieldTypes.PSTRING:
                    if (!forCopy)
                        generator.Emit(OpCodes.Stelem_Ref);
                    else
                        generator.Emit(OpCodes.Callvirt, AssignStringMethod);
                    break;
                case 21: break;
                case FieldTypes.GROUP:
                    if (!forCopy)
                        generator.Emit(OpCodes.Stelem_Ref);
                    else
                        generator.Emit(OpCodes.Callvirt, CopyFromMethod);
                    break;
            }
        }

        /// <summary>
        /// Determines whether the .NET type is the special CString/String/CGroup/ClaGroup type
        /// Strings are special because, unlike other fields, their value is modified rather than the
        /// actual ClaString object reference.
        /// </summary>
        public bool IsStringOrGroup
        {
            get 
            {
                // Strings and groups are reference elements whose contents are copied, so their
                // object references stay fixed.
                switch (type)
                {
                    case FieldTypes.STRING:
                    case FieldTypes.CSTRING:
                    case FieldTypes.PSTRING:
                    case FieldTypes.GROUP:
                        return true;
                    default:
                        return false;
                }
            }
        }


        /// <summary>
        /// Determines whether the .NET type is a CDecimal/PDecimal
        /// </summary>
        public bool IsDecimal
        {
            get 
            {
                switch(type)
                {
                    case FieldTypes.UDEC:
                    case FieldTypes.PDEC:
                        return true;
                    default:
                        return false;
                }
            }
        }
	}
}
