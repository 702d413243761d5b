/*
 * Base for both dictionary load failures, so one catch handles either.
 */
namespace Clarion.Dct {
    public class DictionaryLoadFailedException : System.Exception {
        internal DictionaryLoadFailedException(string msg) : base(msg) {
        }
    }
}
