namespace Clarion.Dct {
    internal unsafe class DictionaryEngine {
        /// <summary>
        /// Shared by every instance; the static constructor starts it as null.
        /// </summary>
        private static global::__Clarion.IDictionaryEngine* _engine;

        private static void Init() {
        }

        public DictionaryEngine() {
        }

        static DictionaryEngine() {
            _engine = null;
        }
    }
}
