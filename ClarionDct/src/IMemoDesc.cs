/*
 * A memo description: a field name, plus the field type such as CMemo or CBlob.
 */
namespace Clarion.Dct
{
   using System;

   internal interface IMemoDesc
   {
      string Name {get;}
      Type Type {get;}
   }
}
