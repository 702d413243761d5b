/*
 * The registration calls CreateClarionFile makes, keys then memos, after construction.
 */
namespace Clarion.Dct
{
    public interface IDynamicFileStartup
    {
        void __CLA_SetupKeys();
        void __CLA_SetupMemos();
    }
}
