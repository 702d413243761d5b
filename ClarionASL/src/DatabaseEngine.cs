/*
 * Wraps native data-dictionary pointers for managed code and relays the runtime list's add and
 * remove notices as .NET events. DatabaseEngineList builds a native callback object bound to
 * itself and adds it to the native list through slot 2 at construction. On Dispose it takes the
 * callback out through slot 3 and then frees it. Each notice arrives at DatabaseAdded or
 * DatabaseBeingRemoved, which wraps the pointer and raises the matching event. Enumeration hands
 * the same list pointer to a new DatabaseEngineEnumerator.
 */
using System;

namespace Clarion.ASL
{
    public partial class DatabaseEngine : IDisposable 
    {           

        /// <summary>
        /// Borrowed pointer: nothing here releases it, and after Dispose it is null.
        /// </summary>
        private unsafe __Clarion.IDataDictionary* dd = null; // pointer to the IDataDictionary C++ class
        internal unsafe DatabaseEngine(__Clarion.IDataDictionary* d)
        {
            dd = d;
        }
        /// <summary>
        /// The engine belongs to the runtime's registry; only the pointer is dropped.
        /// </summary>
        protected virtual unsafe void Dispose(bool disposing)
        {
            if (disposing)
                dd = null;
        }

        public void Dispose()
        {
            Dispose( true ); // Dispose of unmanaged resources.
            GC.SuppressFinalize( this );
        }
    }

    public partial class DatabaseEngineList : IDatabaseEngineListCB, IDisposable
    {
        private DatabaseEngineEnumerator enumerator;
        private unsafe __Clarion.IDDList* list = null;
        private unsafe CDatabaseEngineListCallBack* callback = null;
        /// <summary>
        /// Registers a callback with the runtime's list, so that this list hears of engines added
        /// or removed there.
        /// </summary>
        internal unsafe DatabaseEngineList(__Clarion.IDDList* l)
        {
            list = l;
            // The native block is allocated at the callback type's size and then set up around
            // this object, which implements IDatabaseEngineListCB; it lives until Dispose frees
            // it.
            callback = c.Module1.DatabaseEngineCallBackCreate((CDatabaseEngineListCallBack*)c.Module1.@new((uint)sizeof(CDatabaseEngineListCallBack)), this);
            // IDDList::AddCallBack (stubs/native/clarion.h)
            ((delegate* unmanaged[Cdecl]<__Clarion.IDDList*, CDatabaseEngineListCallBack*, void>)c.Module1.Slot(list, 2))(list, callback);
        }
        protected virtual unsafe void Dispose(bool disposing)
        {
            // The null test makes a second Dispose do nothing, and removal from the list comes
            // before freeing, so the list never holds a freed callback.
            if (disposing && callback != null)
            {
                // IDDList::RemoveCallBack
                ((delegate* unmanaged[Cdecl]<__Clarion.IDDList*, CDatabaseEngineListCallBack*, void>)c.Module1.Slot(list, 3))(list, callback);
                c.Module1.DatabaseEngineCallBackFree(callback);
                callback = null;
            }
        }
        
        public event DatabaseEvent DatabaseEngineAdded;
        protected void raise_DatabaseEngineAdded( DatabaseEngine value0 )
        {
            if (DatabaseEngineAdded != null)
                DatabaseEngineAdded( value0 );
        }

        public event DatabaseEvent DatabaseEngineRemoved;
        protected void raise_DatabaseEngineRemoved( DatabaseEngine value0 )
        {
            if (DatabaseEngineRemoved != null)
                DatabaseEngineRemoved( value0 );
        }

        public virtual unsafe void DatabaseAdded(__Clarion.IDataDictionary* db)
        {
            // A new wrapper is made for every notice, so two events for the same engine carry
            // different DatabaseEngine objects.
            DatabaseEngine engine = new DatabaseEngine(db);
            if (DatabaseEngineAdded != null)
                DatabaseEngineAdded( engine );
        }

        public virtual unsafe void DatabaseBeingRemoved(__Clarion.IDataDictionary* db)
        {
            DatabaseEngine engine = new DatabaseEngine(db);
            if (DatabaseEngineRemoved != null)
                DatabaseEngineRemoved( engine );
        }
        
        public unsafe DatabaseEngineEnumerator GetEnumerator()
        {
            return new DatabaseEngineEnumerator(list);
        }
        
        public void Dispose()
        {
            Dispose( true ); // Dispose of unmanaged resources.
            GC.SuppressFinalize( this );
        }
    }
}
