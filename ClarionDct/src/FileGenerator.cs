/*
 * Produces CFile instances: NewFile builds one from an XML description, and FromDictionary builds
 * one from a file block that the native dictionary engine reads. Both go through
 * DynFileMaker.CreateClarionFile. An instance keeps a native error code cell that the engine
 * writes during FromDictionary, and UserCancelled reads it.
 */
namespace Clarion.Dct
{
    using System;
    using System.Runtime.InteropServices;

	public class FileGenerator
	{
        /// <summary>
        /// Native int the engine writes its error code into; it is reused across FromDictionary
        /// calls.
        /// </summary>
        private unsafe int* errCode;

        /// <summary>
        /// Builds the dynamic file class from the native block while the block is still allocated.
        /// </summary>
        unsafe private static CFile Convert(Cla_FCBBLK* winFile)
        {
            DynFileMaker dfm = new DynFileMaker(winFile);
            return dfm.CreateClarionFile();
        }

        unsafe public FileGenerator()
        {
            // Allocates four native bytes for the int error code and starts it at zero.
            errCode = (int*)Module1.@new(4);
            *errCode = 0;
        }

        unsafe public bool UserCancelled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return (*errCode == 37); }
        }

        /// <summary>
        /// The file class of a file of a dictionary, from the engine's file block; null when the
        /// engine gives none, its error code then telling why (UserCancelled).
        /// </summary>
        unsafe public CFile FromDictionary (string dictionary, string file)
        {
            DictionaryEngine engine = new DictionaryEngine();
            // The ANSI copies exist only for the FileBlock call and are freed before the result is
            // checked.
            IntPtr dictionaryName = Marshal.StringToHGlobalAnsi(dictionary);
            IntPtr fileName = Marshal.StringToHGlobalAnsi(file);
            Cla_FCBBLK* block = engine.FileBlock((sbyte*)dictionaryName, (sbyte*)fileName, errCode);
            Marshal.FreeHGlobal(dictionaryName);
            Marshal.FreeHGlobal(fileName);
            if (block == null)
                return null;
            CFile result = Convert(block);
            // The block is freed once Convert has built and constructed the file from it; when the
            // block is null there is nothing to free.
            engine.FreeFileBlock(block);
            return result;
        }

        public static CFile NewFile (string xmlFile)
        {
            DynFileMaker dfm = new DynFileMaker(xmlFile);
            return dfm.CreateClarionFile();
        }
    }
}
