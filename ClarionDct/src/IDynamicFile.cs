/*
 * Exposes the OveredField pairs of a dynamic file.
 */
namespace Clarion.Dct
{
    public interface IDynamicFile
    {
        OveredField[] OveredFields { get; }
    }
}
