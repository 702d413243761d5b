using System;
using System.Runtime.InteropServices;

namespace Clarion.Dct {
    /// <summary>
    /// Wraps a native file block; size, offset and dimension reads advance a shared cursor, so
    /// callers must read them in stream order.
    /// </summary>
    internal unsafe class ClaFileFileInput : Clarion.Dct.IDynFileInput, IDisposable {
        private const int DataOffset = 48;
        private const int NameOffset = 16;
        private const int NameLengthOffset = 20;
        private const int KeyCountOffset = 60;
        private const int MemoCountOffset = 61;

        private global::Cla_FCBBLK* winFile;
        private InByteStream* @in;

        public ClaFileFileInput(global::Cla_FCBBLK* wFile) {
            winFile = wFile;
            // The cursor lives in unmanaged memory so its address stays fixed; FreeStream releases
            // it once and nulls it, so repeat disposal is harmless.
            InByteStream* stream = (InByteStream*)Marshal.AllocHGlobal(sizeof(InByteStream)).ToPointer();
            *stream = new InByteStream(*(void**)((byte*)wFile + DataOffset));
            @in = stream;
        }

        ~ClaFileFileInput() {
            Dispose(false);
        }

        private void FreeStream() {
            if (@in != null) {
                Marshal.FreeHGlobal(new IntPtr(@in));
                @in = null;
            }
        }

        public virtual uint Size {
            get {
                return (uint)@in->ReadInt32();
            }
        }

        public virtual int Offset {
            get {
                return @in->ReadInt32();
            }
        }

        public virtual int Dimensions {
            get {
                // Skips one byte ahead of the dimension count.
                @in->Position++;
                return @in->ReadInt32();
            }
        }

        /// <summary>
        /// Boxes the raw pointer in a ByteHolder so callers can hold it as an object.
        /// </summary>
        public virtual object Mark() {
            return new ByteHolder(@in->Mark());
        }

        public virtual void Rewind(object marker) {
            @in->Rewind(((ByteHolder)marker).value);
        }

        public virtual bool IsGroup { get { throw new NotImplementedException(); } }
        public virtual uint RecordFields { get { throw new NotImplementedException(); } }
        public virtual uint Fields { get { throw new NotImplementedException(); } }
        public virtual byte Type { get { throw new NotImplementedException(); } }
        public virtual byte Properties { get { throw new NotImplementedException(); } }
        public virtual uint GroupSize { get { throw new NotImplementedException(); } }
        public virtual uint GroupInfo { get { throw new NotImplementedException(); } }
        public virtual uint DecimalPlaces { get { throw new NotImplementedException(); } }
        public virtual string Picture { get { throw new NotImplementedException(); } }
        public virtual string Label { get { throw new NotImplementedException(); } }
        public virtual string Name { get { throw new NotImplementedException(); } }
        public virtual IMemoDesc Memo(uint m) { throw new NotImplementedException(); }
        public virtual IKeyDesc Key(uint k) { throw new NotImplementedException(); }
        public virtual void Finish(CFile newFile) { throw new NotImplementedException(); }

        public virtual byte Memos {
            get {
                return *((byte*)winFile + MemoCountOffset);
            }
        }

        public virtual byte Keys {
            get {
                return *((byte*)winFile + KeyCountOffset);
            }
        }

        public virtual string FileName {
            get {
                byte* file = (byte*)winFile;
                // A zero length yields null rather than an empty string.
                uint length = *(uint*)(file + NameLengthOffset);
                if (length > 0u) {
                    // Builds the name from exactly length bytes, so no terminator is needed.
                    return new string(*(sbyte**)(file + NameOffset), 0, (int)length);
                }
                return null;
            }
        }

        protected virtual void Dispose(bool disposing) {
            FreeStream();
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
