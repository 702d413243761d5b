using System;

namespace Clarion.ASL
{
    public partial class OSError : IDisposable 
    {
        private unsafe __Clarion.IOSError* @base = null;
        /// <summary>
        /// Keeps the native error pointer as given; null is not checked.
        /// </summary>
        public unsafe OSError( __Clarion.IOSError* baseErr )
        {
            @base = baseErr;
        }

        protected virtual void Dispose(bool disposing) { throw new NotImplementedException(); }
        public void Dispose()
        {
            Dispose( true ); // Dispose of unmanaged resources.
            GC.SuppressFinalize( this );
        }	        
    }
}
