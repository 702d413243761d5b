/*
 * Holds a window control and a native UIEventInvoker created from this object, lends that native
 * pointer to event objects when registering, and frees it on disposal. Subclasses supply the Fire
 * methods. Dispose must come after any Register call, because releasing sets the pointer to null.
 */
using System;
using c;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using __Clarion;

namespace Clarion.ASL
{
	public abstract class EventInvokerCPPBase : IUIEventInvoker, IDisposable
	{
		protected Control wnd;
		unsafe protected UIEventInvoker* invoker;
		unsafe public EventInvokerCPPBase(Control _wnd)
		{
			wnd = _wnd;
			UIEventInvoker *ev = (UIEventInvoker *)Module1.@new((uint)sizeof(UIEventInvoker));
			try
			{
				// If the native allocation returns null, the invoker stays null without error. If
				// the create call throws, the raw block is deleted and the exception is rethrown.
				invoker = ev != null ? Module1.UIEventInvokerCreate(ev, this) : null;
			}
			catch
			{
				Module1.delete(ev);
				throw;
			}
		}
		
		void ReleaseInvoker()
		{
			unsafe
			{
				UIEventInvoker *i = invoker;
				if(i!=null)
				{
					// The int four bytes into the native invoker is treated as a GCHandle. It is
					// freed and zeroed before the native object is deleted.
					int *slot = (int *)((byte *)i + 4);
					IntPtr handle = new IntPtr(*slot);
					GCHandle gch = (GCHandle)handle;
					gch.Free();
					*slot = 0;

					Module1.delete(i);
				}
				invoker = null;
				wnd=null;
			}
		}
		/// <summary>
		/// Event objects get the raw native pointer. It is null if creation got no memory.
		/// </summary>
		unsafe public void Register(UINetBinding CWObject, UIControlEvents ev)
		{
			UINetEvent evt = CWObject.Event(ev);
			if (evt != null)
				evt.Register(invoker);
		}
	
		public void UnRegister(UINetBinding CWObject, UIControlEvents ev)
		{
			UINetEvent evt = CWObject.Event(ev);
			if (evt != null)
				evt.UnRegister();
		}
		
		public abstract void Fire(UIControlEvents ev);
		public abstract void FireLong(UIControlEvents ev, int v);
		public abstract void FireLong2(UIControlEvents ev, int v1, int v2);
		public abstract void FireString(UIControlEvents ev, string s);
		public abstract void FireString2(UIControlEvents ev, string s1, string s2);
		public abstract void FireLongString(UIControlEvents ev, int v, string s);
		public abstract void FireBinding(UIControlEvents ev, UINetBinding b);
	    protected virtual void Dispose(bool b)
	    {
	    	// A call with false releases nothing. Only the public Dispose passes true.
	    	if (b)
	      		ReleaseInvoker();
	    }
	    public void Dispose()
	    {
	    	Dispose(true);
	    	GC.SuppressFinalize(this);
	    }
	}
}
