/*
 * Holds one process-wide native dictionary engine, created by the first construction, and forwards
 * open, close, synchronise and file-block calls to it through its vtable. The pointer is static,
 * so every later instance reuses the same engine. Load failures are turned into this library's own
 * exception types.
 */
namespace Clarion.Dct {
    using System;
    using global::__Clarion;

    internal unsafe class DictionaryEngine {
        private static global::__Clarion.IDictionaryEngine* _engine;

        private static void Init() {
            // The engine is created only while the pointer is still null, so later instances reuse
            // it.
            if (_engine == null)
                _engine = Module1.CreateDictionaryEngine();
        }

        /// <summary>
        /// Loads the engine at the first instance. Mono binds Init's import at the call here, so a
        /// missing engine library or factory fails inside the try.
        /// </summary>
        public DictionaryEngine() {
            try {
                Init();
            }
            catch (DllNotFoundException) {
                // A missing native library becomes DictionaryAppletFailedException, while a
                // missing factory export becomes DictionaryLoaderFailedException.
                throw new DictionaryAppletFailedException();
            }
            catch (EntryPointNotFoundException) {
                throw new DictionaryLoaderFailedException();
            }
        }

        static DictionaryEngine() {
            _engine = null;
        }

        // The engine's methods by vtable slot (IDictionaryEngine in stubs/native/dct.cpp).
        private static void* Slot(int index) {
            // Reads the vtable pointer at the start of the engine object, then the function
            // pointer at the given index; the indices must match the native interface's method
            // order.
            return (*(void***)_engine)[index];
        }

        public IStringVal* Open(sbyte* file, sbyte* password, sbyte* version, IntPtr warning, IntPtr self, sbyte** message) {
            // Each call uses cdecl and passes the engine as the first argument in place of the
            // native this pointer.
            return ((delegate* unmanaged[Cdecl]<IDictionaryEngine*, sbyte*, sbyte*, sbyte*, IntPtr, IntPtr, sbyte**, IStringVal*>)Slot(0))(_engine, file, password, version, warning, self, message);
        }

        public void Close(IStringVal* dictionary) {
            ((delegate* unmanaged[Cdecl]<IDictionaryEngine*, IStringVal*, void>)Slot(1))(_engine, dictionary);
        }

        public void Synchronise(IStringVal* dictionary, sbyte* user, IntPtr changed, IntPtr self) {
            ((delegate* unmanaged[Cdecl]<IDictionaryEngine*, IStringVal*, sbyte*, IntPtr, IntPtr, void>)Slot(2))(_engine, dictionary, user, changed, self);
        }

        /// <summary>
        /// errCode points to an int the engine can write; the returned block can be wrapped by
        /// ClaFileFileInput.
        /// </summary>
        public global::Cla_FCBBLK* FileBlock(sbyte* dictionary, sbyte* file, int* errCode) {
            return ((delegate* unmanaged[Cdecl]<IDictionaryEngine*, sbyte*, sbyte*, int*, global::Cla_FCBBLK*>)Slot(3))(_engine, dictionary, file, errCode);
        }

        public void FreeFileBlock(global::Cla_FCBBLK* block) {
            ((delegate* unmanaged[Cdecl]<IDictionaryEngine*, global::Cla_FCBBLK*, void>)Slot(4))(_engine, block);
        }
    }
}
