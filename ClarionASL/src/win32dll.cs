using System;
using c;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Clarion.ASL
{
    public partial class Win32DLL : IDisposable
    {             
        /// <summary>
        /// Native module handle; null means not loaded or already freed.
        /// </summary>
        unsafe HINSTANCE__*	h;

        #region private helpers
        /// <summary>
        /// performs the cleanup in this object
        /// </summary>
        protected virtual unsafe void DoCleanup()
        {
            if( h != null )
                Module1.FreeLibrary(h);
                
            // Clearing the handle makes a repeated cleanup skip FreeLibrary.
            h = null;		// precaution
        }

        /// <summary>
        /// reports if the dll is loaded or not
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected unsafe bool IsLoaded() { return h != null; }  
        #endregion

        #region life cycle management
        public unsafe Win32DLL(sbyte* name)
        {             
            // The previous error mode is saved here and restored right after each load attempt.
            uint	oldErrorMode = Module1.SetErrorMode(0x8001);	// Handle errors in app	
            string    path = Assembly.GetAssembly(typeof(Win32DLL)).Location;
            // First attempt: the given name resolved against the directory holding this assembly.
            path = Path.Combine(Path.GetDirectoryName (path),new string(name));	
            IntPtr ptr = Marshal.StringToHGlobalAnsi(path);
            sbyte* newname = (sbyte *)ptr.ToPointer();
        
            h = Module1.LoadLibraryA(newname);	// try to load it
        
            // The ANSI copy is only needed for the LoadLibraryA call.
            Marshal.FreeHGlobal(ptr);

            Module1.SetErrorMode(oldErrorMode);
            
            if (h == null)
            {
                // Fallback: load the bare name with the current directory switched to the
                // executing assembly's folder.
                string	dir = Assembly.GetExecutingAssembly().Location;
                dir = Path.Combine(Path.GetPathRoot(dir),Path.GetDirectoryName(dir));
            
                string	cwd  = Directory.GetCurrentDirectory();
                try
                {
                    Directory.SetCurrentDirectory(dir);
                
                    oldErrorMode = Module1.SetErrorMode(0x8001);	// Handle errors in app	
                    h = Module1.LoadLibraryA(name);	// try again
                    Module1.SetErrorMode(oldErrorMode);
            
                    if( h == null )
                    {
                        throw new FileLoadException(OSError(),new string(name));
                    }
                }
                finally
                {
                    // The process-wide current directory is restored even when the second load
                    // fails and throws.
                    Directory.SetCurrentDirectory(cwd);
                }
            
            }
        }
        
        /// <summary>
        /// The system's text for the last error of this thread.
        /// </summary>
        unsafe string OSError()
        {
            sbyte* text = null;
            // FORMAT_MESSAGE_ALLOCATE_BUFFER | FORMAT_MESSAGE_FROM_SYSTEM
            Module1.FormatMessage(0x1100, null, Module1.GetLastError(), 0, (sbyte*)&text, 0, null);
            string res = new string(text);
            Module1.LocalFree(text);
            return res;
        }

        /// <summary>
        /// The file name of one of the runtime's libraries, e.g. "ClaRTL90.dll" for "RTL". The
        /// ANSI copy is never freed: the constructor needs it, and it is a few bytes per load.
        /// </summary>
        protected static unsafe sbyte* LibraryName(string kind)
        {
            return (sbyte*)Marshal.StringToHGlobalAnsi(Version.Prefix + kind + Version.V + ".dll").ToPointer();
        }
        void ReleaseLibrary() 
        { 
            
            DoCleanup();

            
        }
        #endregion
        #region public methods

        public void Dispose()
        {
            Dispose( true ); // Dispose of unmanaged resources.
            GC.SuppressFinalize( this );
        }
        protected virtual void Dispose( [MarshalAs(UnmanagedType.U1)] bool disposing )
        {
            // Only an explicit Dispose frees the library; disposing false does nothing.
            if( disposing ) {
                // .. Dispose of Managed code
                DoCleanup();
            }
        }
        #endregion
        
    }
}
