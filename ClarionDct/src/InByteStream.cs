/*
 * A cursor over raw memory that reads bytes, 32-bit integers and length-prefixed strings,
 * advancing as it goes; Mark and Rewind save and restore the position.
 */
namespace Clarion.Dct {
    internal unsafe partial struct InByteStream {
        public byte* Position;

        public InByteStream(void* p) {
            Position = (byte*)p;
        }

        public void* Pointer {
            get {
                return Position;
            }
        }

        public byte* Mark() {
            return Position;
        }

        public void Rewind(byte* marker) {
            Position = marker;
        }

        public int ReadInt32() {
            // Reads in the machine's byte order, with no alignment or bounds check.
            int value = *(int*)Position;
            Position += 4;
            return value;
        }

        public byte ReadByte() {
            return *Position++;
        }

        /// <summary>
        /// A length byte, then that many characters.
        /// </summary>
        public string ReadString() {
            // The length is one byte, so a string holds at most 255 characters; a zero byte gives
            // an empty string.
            int length = ReadByte();
            string value = new string((sbyte*)Position, 0, length);
            Position += length;
            return value;
        }
    }
}
