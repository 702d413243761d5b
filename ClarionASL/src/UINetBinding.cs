/*
 * Wraps a native binding pointer and classifies it by asking the native side which interface ids
 * it accepts. MakeDialogService is the only way in from outside: it turns a raw address into a
 * wrapper, or into null for zero. A managed use count, driven by AddRef and Release, decides when
 * Dispose runs. Dispose disconnects, which calls the native release slot once and clears the
 * pointer, so every later query answers false or null.
 */
using System;
using System.Runtime.InteropServices;

namespace Clarion.ASL
{
    public partial class UINetBinding : IDisposable 
    {        
        private unsafe __Clarion.INetBinding* obj = null;
        /// <summary>
        /// Managed use count, starting at zero; it is not passed to the native object.
        /// </summary>
        private int count = 0;

        unsafe UINetBinding(__Clarion.INetBinding* b)
        {
            obj = b;
        }
        // The native binding's slots (stubs/native/clarion.h): IsCompatible, Event, Release.
        internal unsafe UINetEvent Event(UIControlEvents ev)
        {
            if( obj == null ) return null;
            // Slot 1 takes the event code as an int; a null native event yields null rather than
            // an empty wrapper.
            __Clarion.INetEvent* e = ((delegate* unmanaged[Cdecl]<__Clarion.INetBinding*, int, __Clarion.INetEvent*>)c.Module1.Slot(obj, 1))(obj, (int)ev);
            return e != null ? new UINetEvent(e) : null;
        }
        /// <summary>
        /// Drops the native reference this wrapper holds; a disconnected binding is compatible with
        /// nothing and has no events.
        /// </summary>
        unsafe void Disconnect()
        {
            if( obj == null ) return;
            ((delegate* unmanaged[Cdecl]<__Clarion.INetBinding*, void>)c.Module1.Slot(obj, 2))(obj);
            // Clearing the pointer makes a second Disconnect, or a Dispose after it, skip the
            // native call.
            obj = null;
        }
        unsafe bool IsCompatible(string iid)
        {
            if( obj == null ) return false;
            // The id is copied to an unmanaged ANSI string for the native call and freed once the
            // answer is back.
            IntPtr id = Marshal.StringToHGlobalAnsi(iid);
            int r = ((delegate* unmanaged[Cdecl]<__Clarion.INetBinding*, sbyte*, int>)c.Module1.Slot(obj, 0))(obj, (sbyte*)id.ToPointer());
            Marshal.FreeHGlobal(id);
            return r != 0;
        }
        
        #region GUIDs
        /// <summary>
        /// Interface ids passed as text to IsCompatible; UIKind tests them in its own order, not
        /// the order listed here.
        /// </summary>
        public static string IID_NetBinding = "c2b61077-bc0b-42db-8970-bd7f29bb6ee9";
        public static string IID_AutomationControlManager = "e879fd68-44b3-4225-94bf-75db2083db13";
        public static string IID_NetDialogService = "5e61212c-a4c8-2542-a4e3-6301a8bf28eb";
        public static string IID_DialogManager = "dc7844bf-43f2-4ed5-8dce-908962cf3c8b";
        public static string IID_ViewContentManager = "31dbedf3-b84b-40fc-a2f9-5619f27dd10a";
        public static string IID_AppMainWindow = "ef3f9441-3a34-a242-91f0-06d856bdc194";
        public static string IID_TemplateRegistry = "464e4a1e-c12b-114e-9875-0409b6cffdd4";
        public static string IID_ApplicationOptions = "010b37d0-a76c-cf49-9be1-af1304950832";
        public static string IID_EditModule = "28dfbb7e-f616-ab45-a28b-7029e73217cd";
        public static string IID_EditProcedure = "fcbea87f-1bc4-ab46-a43c-aafa983cfbda";
        #endregion

        #region private helpers
        private void ReleaseBinding()
        {
            Disconnect();
        }
        #endregion
        #region public methods

        #region reference counting
        public void AddRef()
        {
            count++;
        }
        /// <summary>
        /// Trace: with count 3, Release leaves 2; with count 1 it disposes and leaves count at 1;
        /// with count 0 it does nothing, because c is -1.
        /// </summary>
        public void Release()
        {
    	    int c = count - 1;

    	    if( c >= 0 )
                if( c == 0 )  // time is up
                {       
                    if( this != null )
                        ((IDisposable)this).Dispose();
                }
    	        else
        	        count = c;
        }
        #endregion

        public UIBindingInterfaceKind UIKind()
        {
            if( this == null )
                return UIBindingInterfaceKind.UI_Unknown;
            // The first accepted id wins, so a binding that accepts both IID_AppMainWindow and
            // IID_NetBinding reports UI_AppMainWindowControl; a disconnected binding fails every
            // test and reports UI_Unknown.
            if( IsCompatible( IID_AppMainWindow ) )
                return UIBindingInterfaceKind.UI_AppMainWindowControl;
            if( IsCompatible( IID_TemplateRegistry ) )
                return UIBindingInterfaceKind.UI_TemplateRegistryControl;
            if( IsCompatible( IID_ApplicationOptions ) )
                return UIBindingInterfaceKind.UI_ApplicationOptionsControl;
            if( IsCompatible( IID_EditModule ) )
                return UIBindingInterfaceKind.UI_EditModuleControl;
            if( IsCompatible( IID_EditProcedure ) )
                return UIBindingInterfaceKind.UI_EditProcedureControl;
            if( IsCompatible( IID_ViewContentManager ) )
                return UIBindingInterfaceKind.UI_ViewContentManager;
            if( IsCompatible( IID_DialogManager ) )
                return UIBindingInterfaceKind.UI_DialogManager;
            if( IsCompatible( IID_NetDialogService ) )
                return UIBindingInterfaceKind.UI_NetDialogService;
            if( IsCompatible( IID_AutomationControlManager ) )
                return UIBindingInterfaceKind.UI_AutomationControlManager;
            if( IsCompatible( IID_NetBinding ) )
                return UIBindingInterfaceKind.UI_NetBinding;
            return UIBindingInterfaceKind.UI_Unknown;
        }

        public static unsafe UINetBinding MakeDialogService(IntPtr srv)
        {
    	    // A zero address gives null, so callers must check before use.
    	    if( srv == IntPtr.Zero ) return null;
    	    
            return new UINetBinding( (__Clarion.INetBinding*)srv.ToPointer() );
        }
        
        protected virtual void Dispose( [MarshalAs(UnmanagedType.U1)] bool disposing )
        {
            if( disposing ) {
                // .. Dispose of Managed code
                Disconnect();

            }
        }
        public void Dispose()
        {
            Dispose( true ); // Dispose of unmanaged resources.
            GC.SuppressFinalize( this );
        }	        
        #endregion
    }
}
