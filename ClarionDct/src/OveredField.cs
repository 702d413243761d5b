/*
 * Holds two objects, a field and its overed field, set only at construction.
 */
namespace Clarion.Dct
{
   public class OveredField
   {
       object fld;
       object overed;

       internal OveredField (object field, object overedField)
       {
           fld = field;
           overed = overedField;
       }
   }
}
