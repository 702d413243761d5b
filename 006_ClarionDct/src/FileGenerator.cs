namespace Clarion.Dct
{
    using System;
    using System.Runtime.InteropServices;

	/// <summary>
	/// The error code lives in memory from Module1; 37 is read as a user cancel.
	/// </summary>
	public class FileGenerator
	{
        private unsafe int* errCode;

        unsafe private static CFile Convert(Cla_FCBBLK* winFile)
        {
            DynFileMaker dfm = new DynFileMaker(winFile);
            return dfm.CreateClarionFile();
        }

        unsafe public FileGenerator()
        {
            errCode = (int*)Module1.@new(4);
            *errCode = 0;
        }

        unsafe public bool UserCancelled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return (*errCode == 37); }
        }

        /// <summary>
        /// Each call emits a new type, so two files built from the same XML are different types.
        /// </summary>
        public static CFile NewFile (string xmlFile)
        {
            DynFileMaker dfm = new DynFileMaker(xmlFile);
            return dfm.CreateClarionFile();
        }
    }
}
