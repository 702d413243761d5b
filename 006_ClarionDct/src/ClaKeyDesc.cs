namespace Clarion.Dct {
    internal unsafe class ClaKeyDesc : Clarion.Dct.IKeyDesc {
        private global::Cla_KEYDESC* key;

        public ClaKeyDesc(global::Cla_KEYDESC* key) {
            this.key = key;
        }

        public virtual string Name {
            get {
                byte* desc = (byte*)key;
                // When the int at offset 4 is zero, the name descriptor begins 8 bytes later.
                if (*(int*)(desc + 4) == 0) {
                    desc += 8;
                }
                global::StrDesc* name = (global::StrDesc*)desc;
                // The pointer and length are read from the first two fields of the name
                // descriptor.
                return new string(*(sbyte**)name, 0, *(int*)((byte*)name + 4));
            }
        }
    }
}
