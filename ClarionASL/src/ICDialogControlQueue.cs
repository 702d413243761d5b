namespace Clarion.ASL
{
}
