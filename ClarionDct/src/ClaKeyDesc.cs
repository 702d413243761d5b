namespace Clarion.Dct {
    internal unsafe class ClaKeyDesc : Clarion.Dct.IKeyDesc {
        private global::Cla_KEYDESC* key;

        public ClaKeyDesc(global::Cla_KEYDESC* key) {
            this.key = key;
        }

        public virtual string Name {
            get {
                byte* desc = (byte*)key;
                // When the length of the first name descriptor is zero, the one after it is used.
                if (*(int*)(desc + sizeof(void*)) == 0) {
                    desc += sizeof(void*) + 4;
                }
                global::StrDesc* name = (global::StrDesc*)desc;
                // The pointer and length are read from the first two fields of the name
                // descriptor.
                return new string(*(sbyte**)name, 0, *(int*)((byte*)name + sizeof(void*)));
            }
        }
    }
}
