/*
 * Small shared helpers: conversion of a native GUID pointer to a managed Guid, fixed version
 * strings behind static read-only properties, and a string comparer that reverses the normal
 * order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Clarion.ASL
{
    public class Helper
    {
        public Helper()
        {
        }
        /// <summary>
        /// A GUID's 16 bytes in memory are those of a Guid made from the same bytes.
        /// </summary>
        public static unsafe Guid ToGuid(_GUID* id)
        {
            // Copies exactly 16 bytes from the pointer, so the caller must supply a pointer to at
            // least that many readable bytes.
            byte[] bytes = new byte[16];
            Marshal.Copy((IntPtr)id, bytes, 0, 16);
            return new Guid(bytes);
        }

    }

    /// <summary>
    /// Fixed version strings: Prefix and Number return "Cla" and "9.0", and V returns the same
    /// number without the dot.
    /// </summary>
    public class Version
    {
        private static String p = "Cla";
        private static String vDot = "9.0";
        private static String v = "90";

        public static String Prefix
        {
            get
            {
                return p;
            }
        }

        public static String Number
        {
            get
            {
                return vDot;
            }
        }

        public static String V
        {
            get
            {
                return v;
            }
        }
    }

    /// <summary>
    /// Swaps the operands, so sorting with it yields descending order; for example, "b" comes
    /// before "a".
    /// </summary>
    class InverseStringComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            return y.CompareTo(x);
        }
    }
}
