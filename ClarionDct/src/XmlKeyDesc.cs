/*
 * Key description from an XML node; Name is the name attribute, else the label attribute.
 */
namespace Clarion.Dct
{
   class XmlKeyDesc : BaseDesc, IKeyDesc
   {
       internal XmlKeyDesc(System.Xml.XmlNode node) : base(node)
       {
       }

       public virtual string Name
       {
           get { return NameOrLabel; }
       }
   }
}
