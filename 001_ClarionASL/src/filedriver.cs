using System;
using System.Collections;
using System.Runtime.InteropServices;
using ICSharpCode.Core;
using ICSharpCode.SharpDevelop.Gui;

namespace Clarion.ASL
{
    internal partial class FileDriver : IASLFileDriver, IDisposable
    {
        private unsafe __Clarion.IFileDriver* driver = null;
        private delegate void DisableFrameFunc([MarshalAs(UnmanagedType.U1)] bool on);
        /// <summary>
        /// On true this disables the main form. On false it re-enables the form and activates it so
        /// focus returns to the IDE.
        /// </summary>
        private static void DisableFrame([MarshalAs(UnmanagedType.U1)] bool on)
        {
            WorkbenchSingleton.MainForm.Enabled = ! on;
            if( ! on )
                WorkbenchSingleton.MainForm.Activate();
        }
        /// <summary>
        /// Callable from any thread. Off the UI thread the change goes through Invoke, which blocks
        /// until it runs. Does nothing before the main form exists.
        /// </summary>
        private static void DisableIDEFrame([MarshalAs(UnmanagedType.U1)] bool on)
        {
            if( WorkbenchSingleton.MainForm != null )
            {
                if( WorkbenchSingleton.InvokeRequired )
                    WorkbenchSingleton.MainForm.Invoke( new DisableFrameFunc( DisableFrame ), new object[]{on} );
                else
                {
                    WorkbenchSingleton.MainForm.Enabled = ! on;
                    if( ! on )
                        WorkbenchSingleton.MainForm.Activate();
                }

            }
        }

        public string Name { get { throw new NotImplementedException(); } }
        public string Description { get { throw new NotImplementedException(); } }
        public string Extensions { get { throw new NotImplementedException(); } }
        public string ExtensionName { get { throw new NotImplementedException(); } }
        public string Id { get { throw new NotImplementedException(); } }
        public string DLLName { get { throw new NotImplementedException(); } }
        public string LibName { get { throw new NotImplementedException(); } }
        public string DSI { get { throw new NotImplementedException(); } }
        public bool CanImport { get { throw new NotImplementedException(); } }
        public bool HasDriverStringBuilder { get { throw new NotImplementedException(); } }
        public short MaxKeys { get { throw new NotImplementedException(); } }
        public bool SupportsBinaryMemos { get { throw new NotImplementedException(); } }
        public short MaxMemos { get { throw new NotImplementedException(); } }
        public uint MaxRecordLength { get { throw new NotImplementedException(); } }
        public uint MaxDims { get { throw new NotImplementedException(); } }
        public bool ShowDriverStringDialog(ref string driverString) { throw new NotImplementedException(); }
        public bool Supports(ClarionCompilerFile.FieldType type) { throw new NotImplementedException(); }
        public bool Supports(KeyType type, KeyAttribute attr) { throw new NotImplementedException(); }
        public bool Supports(KeyType type) { throw new NotImplementedException(); }
        public bool Supports(FileAttribute attr) { throw new NotImplementedException(); }
        public KeyAttribute[] GetSupportedAttributes(KeyType type) { throw new NotImplementedException(); }
        public FileAttribute[] GetSupportedAttributes() { throw new NotImplementedException(); }
        public KeyType[] GetSupportedKeyTypes() { throw new NotImplementedException(); }
        public ClarionCompilerFile.FieldType[] GetSupportedDataTypes() { throw new NotImplementedException(); }
        public int MaxSize(ClarionCompilerFile.FieldType type) { throw new NotImplementedException(); }
        protected virtual void Dispose(bool disposing) { throw new NotImplementedException(); }
        public unsafe FileDriver(__Clarion.IFileDriver* d)
        {
            driver = d;
        }        

        /// <summary>
        /// Display text is the driver name.
        /// </summary>
        public override string ToString() 
        {
            return  Name;
        }

        [return: MarshalAs(UnmanagedType.U1)] 
        public override bool Equals(Object other)
        {
            // Two wrappers are equal when their names match ignoring case, even if they wrap
            // different native pointers. Other types fall back to base.Equals.
            FileDriver	ofd = other as FileDriver;
            if( ofd != null )
            {
                return ( Name.Equals( ofd.Name, StringComparison.InvariantCultureIgnoreCase ) );
            }

            return base.Equals(other);
        }

        public virtual bool IsSQLDriver 
        { 
            [return: MarshalAs(UnmanagedType.U1)] 
            get { return Supports(FileAttribute.SQL); } 
        }                                
        public void Dispose()
        {
            Dispose( true ); // Dispose of unmanaged resources.
            GC.SuppressFinalize( this );
        }
    }
    
    public partial class FileDriverEnumerator : IEnumerator, IDisposable 
    {   
        private unsafe __Clarion.IFileDriverList*   list = null;
        /// <summary>
        /// True until enumeration begins; Reset only restores this flag and keeps the same list.
        /// </summary>
        private bool                                atStart = true;
        private unsafe void ReleaseList()
        {
            // Only drops the pointer; nothing native is released here.
            list = null;
        }

        public unsafe FileDriverEnumerator(__Clarion.IFileDriverList* l)
        {
            this.list = l;
            Reset();
        }

        public virtual void Reset()
        {
            atStart = true;
        }
        public object Current { get { throw new NotImplementedException(); } }
        public bool MoveNext() { throw new NotImplementedException(); }
        protected virtual unsafe void Dispose( [MarshalAs(UnmanagedType.U1)] bool disposing )
        {
            if( disposing ) {
                // .. Dispose of Managed code
                list = null;

            }
        }
        public void Dispose()
        {
            Dispose( true ); // Dispose of unmanaged resources.
            GC.SuppressFinalize( this );
        }
    }

    public partial class FileDriverList : IFileDriverListCB, IDisposable 
    {   
        private FileDriverEnumerator                enumerator;
        private unsafe __Clarion.IFileDriverList*   list = null;
        private unsafe CFileDriverListCallBack*     callback = null;
        internal unsafe FileDriverList(__Clarion.IFileDriverList* l) { throw new NotImplementedException(); }
        void ReleaseResources() { throw new NotImplementedException(); }

        public event DriverEvent FileDriverAdded;
        protected void raise_FileDriverAdded( IASLFileDriver value0 )
        {
            if (FileDriverAdded != null)
                FileDriverAdded( value0 );
        }
        public event DriverEvent FileDriverRemoved;
        protected void raise_FileDriverRemoved( IASLFileDriver value0 )
        {
            if (FileDriverRemoved != null)
                FileDriverRemoved( value0 );
        }

        /// <summary>
        /// Creates a new FileDriver wrapper per notification, so handlers should compare drivers
        /// with Equals, not by reference.
        /// </summary>
        public virtual unsafe void DriverAdded(__Clarion.IFileDriver* driver)
        {
            IASLFileDriver fd = new FileDriver(driver);
            if (FileDriverAdded != null)
                FileDriverAdded( fd );
        }

        /// <summary>
        /// Removal passes a fresh wrapper, which matches the added one only through the name-based
        /// Equals.
        /// </summary>
        public virtual unsafe void DriverBeingRemoved(__Clarion.IFileDriver* driver)
        {
            IASLFileDriver fd = new FileDriver(driver);
            if (FileDriverRemoved != null)
                FileDriverRemoved( fd );
        }
        
        /// <summary>
        /// Each call returns an independent enumerator over the same native list.
        /// </summary>
        public unsafe FileDriverEnumerator GetEnumerator()
        {
            return new FileDriverEnumerator(list);
        }

        protected virtual void Dispose( [MarshalAs(UnmanagedType.U1)] bool disposing )
        {
            if( disposing ) {
                // .. Dispose of Managed code
                ReleaseResources();

            }
        }
        public void Dispose()
        {
            Dispose( true ); // Dispose of unmanaged resources.
            GC.SuppressFinalize( this );
        }
    }
}
