/*
 * Wraps a native memo descriptor, reading its name and whether it is a blob or a memo from fixed
 * offsets.
 */
namespace Clarion.Dct {
    internal unsafe class ClaMemoDesc : Clarion.Dct.IMemoDesc {
        private global::Cla_MEMODESC* memo;

        public ClaMemoDesc(global::Cla_MEMODESC* memo) {
            this.memo = memo;
        }

        public virtual string Name {
            get {
                byte* desc = (byte*)memo;
                // When the length of the first name descriptor is zero, the one after it is used
                // instead.
                if (*(int*)(desc + sizeof(void*)) == 0) {
                    // Steps past the first descriptor's pointer and four-byte length to reach the
                    // second.
                    desc += sizeof(void*) + 4;
                }
                global::StrDesc* name = (global::StrDesc*)desc;
                return new string(*(sbyte**)name, 0, *(int*)((byte*)name + sizeof(void*)));
            }
        }

        public virtual System.Type Type {
            get {
                // The bit of value 4 in byte 25 selects CBlob; a byte of 6 has it set, a byte of 3
                // does not.
                if ((*((byte*)memo + 25) & 4) == 4) {
                    return typeof(CBlob);
                }
                return typeof(CMemo);
            }
        }
    }
}
