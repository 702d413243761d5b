/*
 * Signals that the dictionary engine's native library could not be found.
 */
namespace Clarion.Dct {
    public class DictionaryAppletFailedException : Clarion.Dct.DictionaryLoadFailedException {
        internal DictionaryAppletFailedException() : base("Dictionary Engine could not be loaded") {
        }
    }
}
