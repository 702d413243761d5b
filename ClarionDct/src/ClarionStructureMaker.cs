/*
 * Builds CustomAttributeBuilder objects for the Clarion metadata attributes that are attached to
 * types and fields emitted with Reflection.Emit. Each builder looks up the attribute's constructor
 * by its parameter types and binds the given value as that constructor's single argument. The
 * string-valued attributes share one helper. The argument-free NotTypeOnly builder is created once
 * and then reused.
 */
using System;
using System.Reflection.Emit;
using System.Reflection;

namespace Clarion.Dct
{
	/// <summary>
	/// Contains common techniques used to make CLA_* structures
	/// </summary>
	class ClarionStructureMaker
	{

        /// <summary>
        /// The attribute type must declare a constructor taking one String, or GetConstructor
        /// returns null and the CustomAttributeBuilder constructor throws ArgumentNullException.
        /// </summary>
        private static CustomAttributeBuilder StrAttrBuilder(Type t, string str)
        {
            object[] param = { str };
            Type[] paramType = { typeof(String) };
            return new CustomAttributeBuilder(t.GetConstructor(paramType), param);
        }

        private static CustomAttributeBuilder ntoBuilder = null;

        /// <summary>
        /// The builder is created on the first read and the same instance is returned afterwards,
        /// since it carries no per-call argument.
        /// </summary>
        public static CustomAttributeBuilder NotTypeOnlyBuilder
        {
            get 
            {
                if (ntoBuilder == null)
                {
                    Object[] param = { };
                    ntoBuilder = new CustomAttributeBuilder(typeof(NotTypeOnlyAttribute).GetConstructor(Type.EmptyTypes), param);
                }
                return ntoBuilder;
            }
        }

        public static CustomAttributeBuilder PrefixBuilder(String prefix)
        {
            return StrAttrBuilder(typeof(PreAttribute), prefix);
        }

        public static CustomAttributeBuilder NameBuilder(String name)
        {
            return StrAttrBuilder(typeof(NameAttribute), name);
        }

        public static CustomAttributeBuilder PictureBuilder(String pic)
        {
            return StrAttrBuilder(typeof(PictureAttribute), pic);
        }

        public static CustomAttributeBuilder OffsetBuilder(Int32 offset)
        {
            object[] param = { offset };
            Type[] paramType = { typeof(Int32) };
            return new CustomAttributeBuilder(typeof(ClaOffsetAttribute).GetConstructor(paramType), param);
        }

        public static CustomAttributeBuilder FieldValueTypeBuilder(EFieldValueType value)
        {
            Object[] param = { value };
            Type[] paramType = { typeof(EFieldValueType) };
            return new CustomAttributeBuilder(typeof(FieldValueTypeAttribute).GetConstructor(paramType), param);
        }

        public static CustomAttributeBuilder ClaTypeBuilder(EClaType value)
        {
            Object[] param = { value };
            Type[] paramType = { typeof(EClaType) };
            return new CustomAttributeBuilder(typeof(ClaTypeAttribute).GetConstructor(paramType), param);
        }

        /// <summary>
        /// Because an Int32[] does not convert to object[], param holds the whole dims array as one
        /// element, matching the attribute's single Int32[] constructor parameter; for example,
        /// dims {3,4} becomes one argument, not two.
        /// </summary>
        public static CustomAttributeBuilder ArrayBuilder(Int32[] dims)
        {
            object[] param = { dims };
            Type[] paramType = { typeof(Int32[]) };
            return new CustomAttributeBuilder(typeof(ArrDimsAttribute).GetConstructor(paramType), param);
        }

	}
}
