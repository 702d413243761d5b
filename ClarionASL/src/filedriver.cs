/*
 * Presents a native file driver to the IDE as an IASLFileDriver, lists the drivers a native list
 * holds, and turns that list's notices into events. FileDriver reads each property through a fixed
 * vtable slot, 0 to 20, on a borrowed pointer, and the GetSupported helpers ask the driver about
 * every value of an enum in turn. FileDriverEnumerator walks the list with First and Next and
 * keeps its own position. FileDriverList registers a native callback for as long as it lives, and
 * each add or remove notice is wrapped in a fresh FileDriver before its event is raised.
 */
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
        /// Runs on the UI thread; on true it disables the main form, on false it enables it and
        /// brings it to the front.
        /// </summary>
        private static void DisableFrame([MarshalAs(UnmanagedType.U1)] bool on)
        {
            WorkbenchSingleton.MainForm.Enabled = ! on;
            if( ! on )
                WorkbenchSingleton.MainForm.Activate();
        }
        private static void DisableIDEFrame([MarshalAs(UnmanagedType.U1)] bool on)
        {
            if( WorkbenchSingleton.MainForm != null )
            {
                // From another thread the change is sent through Invoke to DisableFrame, which
                // waits for it; on the UI thread the same steps run inline. With no main form
                // nothing happens.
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

        // The native driver's methods by vtable slot (IFileDriver in stubs/native/clarion.h).
        private unsafe string Text(int slot)
        {
            // The returned ANSI text is copied into a new managed string.
            return new string(((delegate* unmanaged[Cdecl]<__Clarion.IFileDriver*, sbyte*>)c.Module1.Slot(driver, slot))(driver));
        }
        private unsafe int Get(int slot)
        {
            // Raw int result of a no-argument slot; the bool properties treat any nonzero value as
            // true.
            return ((delegate* unmanaged[Cdecl]<__Clarion.IFileDriver*, int>)c.Module1.Slot(driver, slot))(driver);
        }
        private unsafe int Get(int slot, int a)
        {
            return ((delegate* unmanaged[Cdecl]<__Clarion.IFileDriver*, int, int>)c.Module1.Slot(driver, slot))(driver, a);
        }

        public string Name
        {
            get { return Text(0); }
        }
        public string Description
        {
            get { return Text(1); }
        }
        public string Extensions
        {
            get { return Text(2); }
        }
        public string ExtensionName
        {
            get { return Text(3); }
        }
        public string Id
        {
            get { return Text(4); }
        }
        public string DLLName
        {
            get { return Text(5); }
        }
        public string LibName
        {
            get { return Text(6); }
        }
        public string DSI
        {
            get { return Text(7); }
        }
        public bool CanImport
        {
            get { return Get(8) != 0; }
        }
        public bool HasDriverStringBuilder
        {
            get { return Get(9) != 0; }
        }
        public bool SupportsBinaryMemos
        {
            get { return Get(10) != 0; }
        }
        public short MaxKeys
        {
            // The cast keeps the low 16 bits, so a result of 70000 reads as 4464.
            get { return (short)Get(11); }
        }
        public short MaxMemos
        {
            get { return (short)Get(12); }
        }
        public uint MaxRecordLength
        {
            // The cast reinterprets the bits, so a native -1 reads as 4294967295.
            get { return (uint)Get(13); }
        }
        public uint MaxDims
        {
            get { return (uint)Get(14); }
        }
        /// <summary>
        /// These overloads and MaxSize pass the enum value as an int; which enum is queried is
        /// fixed by the slot, 15 to 18.
        /// </summary>
        public bool Supports(ClarionCompilerFile.FieldType type)
        {
            return Get(15, (int)type) != 0;
        }
        public int MaxSize(ClarionCompilerFile.FieldType type)
        {
            return Get(16, (int)type);
        }
        public bool Supports(KeyType type)
        {
            return Get(17, (int)type) != 0;
        }
        public bool Supports(FileAttribute attr)
        {
            return Get(18, (int)attr) != 0;
        }
        public unsafe bool Supports(KeyType type, KeyAttribute attr)
        {
            return ((delegate* unmanaged[Cdecl]<__Clarion.IFileDriver*, int, int, int>)c.Module1.Slot(driver, 19))(driver, (int)type, (int)attr) != 0;
        }
        public KeyAttribute[] GetSupportedAttributes(KeyType type)
        {
            // Makes one native call per KeyAttribute value, in Enum.GetValues order, and keeps
            // those the driver accepts for this key type; an empty array means none.
            return Array.FindAll((KeyAttribute[])Enum.GetValues(typeof(KeyAttribute)), attr => Supports(type, attr));
        }
        public FileAttribute[] GetSupportedAttributes()
        {
            // The method group binds to the FileAttribute overload of Supports; the next two bind
            // to the KeyType and FieldType overloads the same way.
            return Array.FindAll((FileAttribute[])Enum.GetValues(typeof(FileAttribute)), Supports);
        }
        public KeyType[] GetSupportedKeyTypes()
        {
            return Array.FindAll((KeyType[])Enum.GetValues(typeof(KeyType)), Supports);
        }
        public ClarionCompilerFile.FieldType[] GetSupportedDataTypes()
        {
            return Array.FindAll((ClarionCompilerFile.FieldType[])Enum.GetValues(typeof(ClarionCompilerFile.FieldType)), Supports);
        }

        /// <summary>
        /// The IDE frame is disabled while the driver's builder has the string.
        /// </summary>
        public unsafe bool ShowDriverStringDialog(ref string driverString)
        {
            // The current driver string goes into a native string value that the builder in slot
            // 20 can change.
            __Clarion.IStringValEx* text = Commands.MakeIStringVal(driverString);
            // The main form is disabled before slot 20 is called and enabled again right after,
            // whatever the builder returns.
            DisableIDEFrame(true);
            bool built = ((delegate* unmanaged[Cdecl]<__Clarion.IFileDriver*, __Clarion.IStringValEx*, int>)c.Module1.Slot(driver, 20))(driver, text) != 0;
            DisableIDEFrame(false);
            // The text is read back only when the builder reports success, so on cancel
            // driverString keeps what the caller passed in.
            if( built )
                driverString = new string(((delegate* unmanaged[Cdecl]<__Clarion.IStringValEx*, sbyte*>)c.Module1.Slot(text, 0))(text));
            ((delegate* unmanaged[Cdecl]<__Clarion.IStringValEx*, void>)c.Module1.Slot(text, 2))(text);
            return built;
        }

        /// <summary>
        /// The driver belongs to the runtime's registry; only the pointer is dropped.
        /// </summary>
        protected virtual unsafe void Dispose(bool disposing)
        {
            if( disposing )
                driver = null;
        }
        public unsafe FileDriver(__Clarion.IFileDriver* d)
        {
            driver = d;
        }        

        public override string ToString() 
        {
            return  Name;
        }

        [return: MarshalAs(UnmanagedType.U1)] 
        public override bool Equals(Object other)
        {
            // Two drivers are equal when their names match ignoring case, e.g. "Basic" and
            // "BASIC"; reading each side's name costs a native call.
            FileDriver	ofd = other as FileDriver;
            if( ofd != null )
            {
                return ( Name.Equals( ofd.Name, StringComparison.InvariantCultureIgnoreCase ) );
            }

            // Any other object falls back to the base comparison.
            return base.Equals(other);
        }

        /// <summary>
        /// True when the driver reports support for FileAttribute.SQL through slot 18.
        /// </summary>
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
        /// True until the first MoveNext, and again after Reset; it tells MoveNext to call First
        /// instead of Next.
        /// </summary>
        private bool                                atStart = true;
        private unsafe void ReleaseList()
        {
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
        /// <summary>
        /// The driver last moved to; the position is kept here, so enumerators over one list do
        /// not disturb each other.
        /// </summary>
        private unsafe __Clarion.IFileDriver*       current = null;
        public unsafe object Current
        {
            // Each read makes a new wrapper; before the first MoveNext, or once the list is
            // exhausted, it is null.
            get { return current != null ? new FileDriver(current) : null; }
        }
        /// <summary>
        /// Trace for a list of two drivers: the first call takes First and returns true, and the
        /// second takes Next from it and returns true. The third gets null and returns false, and
        /// further calls return false without calling native code. Reset only restores atStart, so
        /// the next call starts again from First.
        /// </summary>
        public unsafe bool MoveNext()
        {
            // IFileDriverList::First and Next (stubs/native/clarion.h)
            if( atStart )
                current = ((delegate* unmanaged[Cdecl]<__Clarion.IFileDriverList*, __Clarion.IFileDriver*>)c.Module1.Slot(list, 0))(list);
            else if( current != null )
                current = ((delegate* unmanaged[Cdecl]<__Clarion.IFileDriverList*, __Clarion.IFileDriver*, __Clarion.IFileDriver*>)c.Module1.Slot(list, 1))(list, current);
            atStart = false;
            return current != null;
        }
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
        /// <summary>
        /// Registers a callback with the runtime's list, so that this list hears of drivers added
        /// or removed there.
        /// </summary>
        internal unsafe FileDriverList(__Clarion.IFileDriverList* l)
        {
            list = l;
            // The native callback block is allocated at its type's size, then set up around this
            // object, which implements IFileDriverListCB.
            callback = c.Module1.FileDriverCallBackCreate((CFileDriverListCallBack*)c.Module1.@new((uint)sizeof(CFileDriverListCallBack)), this);
            // IFileDriverList::AddCallBack
            ((delegate* unmanaged[Cdecl]<__Clarion.IFileDriverList*, CFileDriverListCallBack*, void>)c.Module1.Slot(list, 2))(list, callback);
        }
        unsafe void ReleaseResources()
        {
            // The null test makes a repeat call do nothing; slot 3 removes the callback from the
            // list before it is freed, so the list never calls into freed memory.
            if( callback != null )
            {
                // IFileDriverList::RemoveCallBack
                ((delegate* unmanaged[Cdecl]<__Clarion.IFileDriverList*, CFileDriverListCallBack*, void>)c.Module1.Slot(list, 3))(list, callback);
                c.Module1.FileDriverCallBackFree(callback);
                callback = null;
            }
        }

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

        public virtual unsafe void DriverAdded(__Clarion.IFileDriver* driver)
        {
            // A new wrapper is made per notice; handlers can use Equals, which compares names, to
            // match it against drivers from enumeration.
            IASLFileDriver fd = new FileDriver(driver);
            if (FileDriverAdded != null)
                FileDriverAdded( fd );
        }

        public virtual unsafe void DriverBeingRemoved(__Clarion.IFileDriver* driver)
        {
            IASLFileDriver fd = new FileDriver(driver);
            if (FileDriverRemoved != null)
                FileDriverRemoved( fd );
        }
        
        public unsafe FileDriverEnumerator GetEnumerator()
        {
            // Each call gets its own enumerator, so separate walks keep separate positions.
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
