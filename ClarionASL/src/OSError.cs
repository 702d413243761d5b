/*
 * Holds a native OS error pointer for managed code; disposing drops the pointer without releasing
 * anything native.
 */
using System;

namespace Clarion.ASL
{
    public partial class OSError : IDisposable 
    {
        private unsafe __Clarion.IOSError* @base = null;
        /// <summary>
        /// The pointer is stored as given, with no null check.
        /// </summary>
        public unsafe OSError( __Clarion.IOSError* baseErr )
        {
            @base = baseErr;
        }

        /// <summary>
        /// Only the pointer is dropped.
        /// </summary>
        protected virtual unsafe void Dispose(bool disposing)
        {
            if( disposing )
                @base = null;
        }
        public void Dispose()
        {
            Dispose( true ); // Dispose of unmanaged resources.
            GC.SuppressFinalize( this );
        }	        
    }
}
