/*
 * Wraps a native ICWProperty pointer supplied by a derived class. Disposal does nothing here until
 * overridden.
 */
using System;
using __Clarion;
namespace Clarion.ASL
{
	public class UIProperty : IDisposable
	{
		unsafe protected ICWProperty *prop;
		unsafe protected UIProperty(ICWProperty *p)
		{
			prop = p;
			
		}
		protected virtual void Dispose(bool b)
	    {
	    }
	    public void Dispose()
	    {
	    	Dispose(true);
	    	GC.SuppressFinalize(this);
	    }
	}
}
