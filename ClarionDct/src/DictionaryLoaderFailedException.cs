/*
 * Signals that the engine's factory entry point could not be found in its library.
 */
namespace Clarion.Dct {
    public class DictionaryLoaderFailedException : Clarion.Dct.DictionaryLoadFailedException {
        internal DictionaryLoaderFailedException() : base("Dictionary Factory could not be loaded") {
        }
    }
}
