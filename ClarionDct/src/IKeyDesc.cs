/*
 * A key description; its Name, prefix trimmed, names the CKey field.
 */
namespace Clarion.Dct
{
   internal interface IKeyDesc
   {
       string Name {get;}
   }
}
