// The template generator's native types, which this part reaches only through pointers.
namespace __Clarion
{
    public struct InternalSymbol { }
    public struct ServiceDlg { }
}
