/*
 * Reads one file's layout from a native file control block. Fixed offsets give the file name,
 * record size, key and memo counts and the descriptor arrays, while a pointer at DataOffset starts
 * a packed byte stream that the field getters read in turn. Every stream getter advances one
 * shared cursor, so callers must read properties in the order the stream was written, using Mark
 * and Rewind to return to a saved spot. The cursor is held in unmanaged memory and freed by
 * Dispose or the finalizer.
 */
using System;
using System.Runtime.InteropServices;

namespace Clarion.Dct {
    internal unsafe class ClaFileFileInput : Clarion.Dct.IDynFileInput, IDisposable {
        private const int DataOffset = 48;
        private const int NameOffset = 16;
        /// <summary>
        /// The name's length follows its character pointer, so this offset is 24 with 8-byte
        /// pointers and 20 with 4-byte ones.
        /// </summary>
        private static readonly int NameLengthOffset = NameOffset + sizeof(void*);
        private const int KeysOffset = 32;
        private const int MemosOffset = 40;
        private const int RecordSizeOffset = 56;
        private const int KeyCountOffset = 60;
        private const int MemoCountOffset = 61;

        private global::Cla_FCBBLK* winFile;
        private InByteStream* @in;

        public ClaFileFileInput(global::Cla_FCBBLK* wFile) {
            winFile = wFile;
            // Allocating the cursor outside the managed heap lets @in stay a raw pointer without
            // pinning; the cursor starts at the pointer stored at DataOffset.
            InByteStream* stream = (InByteStream*)Marshal.AllocHGlobal(sizeof(InByteStream)).ToPointer();
            *stream = new InByteStream(*(void**)((byte*)wFile + DataOffset));
            @in = stream;
        }

        ~ClaFileFileInput() {
            Dispose(false);
        }

        private void FreeStream() {
            // Clearing @in makes a second Dispose or the later finalizer do nothing.
            if (@in != null) {
                Marshal.FreeHGlobal(new IntPtr(@in));
                @in = null;
            }
        }

        public virtual uint Size {
            get {
                // Each stream getter reads at the cursor and advances it, so reading a property
                // twice returns two different values.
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
                // One byte before the count is skipped and not exposed.
                @in->Position++;
                return @in->ReadInt32();
            }
        }

        public virtual object Mark() {
            return new ByteHolder(@in->Mark());
        }

        public virtual void Rewind(object marker) {
            @in->Rewind(((ByteHolder)marker).value);
        }

        /// <summary>
        /// A file with a field stream has a record.
        /// </summary>
        public virtual bool IsGroup {
            get {
                return *(void**)((byte*)winFile + DataOffset) != null;
            }
        }

        public virtual uint RecordFields {
            get {
                return (uint)@in->ReadInt32();
            }
        }

        public virtual uint Fields {
            get {
                return (uint)@in->ReadInt32();
            }
        }

        public virtual byte Type {
            get {
                return @in->ReadByte();
            }
        }

        public virtual byte Properties {
            get {
                return @in->ReadByte();
            }
        }

        public virtual uint GroupSize {
            get {
                return (uint)@in->ReadInt32();
            }
        }

        /// <summary>
        /// The stream tells no more of a group than its count and size.
        /// </summary>
        public virtual uint GroupInfo {
            get {
                // Reads nothing, so the cursor does not move.
                return 0u;
            }
        }

        public virtual uint DecimalPlaces {
            get {
                return @in->ReadByte();
            }
        }

        /// <summary>
        /// Drops the first character of the stored picture, as XmlFileInput does.
        /// </summary>
        public virtual string Picture {
            get {
                // An empty stored string makes Substring(1) throw.
                return @in->ReadString().Substring(1);
            }
        }

        public virtual string Label {
            get {
                return @in->ReadString();
            }
        }

        public virtual string Name {
            get {
                return @in->ReadString();
            }
        }

        /// <summary>
        /// The block points to a list of pointers to the memo descriptors, and one to the keys'.
        /// </summary>
        public virtual IMemoDesc Memo(uint m) {
            // m must be below Memos; the index is not checked against it.
            return new ClaMemoDesc((*(global::Cla_MEMODESC***)((byte*)winFile + MemosOffset))[m]);
        }

        public virtual IKeyDesc Key(uint k) {
            // k must be below Keys.
            return new ClaKeyDesc((*(global::Cla_KEYDESC***)((byte*)winFile + KeysOffset))[k]);
        }

        /// <summary>
        /// Gives the file a record buffer of the block's record size.
        /// </summary>
        public virtual void Finish(CFile newFile) {
            newFile.SetupFile(null, *(int*)((byte*)winFile + RecordSizeOffset));
        }

        public virtual byte Memos {
            get {
                // Each count is a single byte, so it is at most 255.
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
                uint length = *(uint*)(file + NameLengthOffset);
                // A zero length gives null rather than an empty string.
                if (length > 0u) {
                    return new string(*(sbyte**)(file + NameOffset), 0, (int)length);
                }
                return null;
            }
        }

        protected virtual void Dispose(bool disposing) {
            // Only the cursor is freed; the control block itself stays with whoever supplied it.
            FreeStream();
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
