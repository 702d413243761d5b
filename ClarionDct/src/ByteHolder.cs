/*
 * Wraps a raw byte pointer so it can pass as an object marker.
 */
namespace Clarion.Dct {
    internal unsafe class ByteHolder {
        public byte* value;

        public ByteHolder(byte* value) {
            this.value = value;
        }
    }
}
