/*
 * Base for descriptions read from an XML node: NameOrLabel returns the node's name attribute, or
 * its label attribute when name is absent.
 */
namespace Clarion.Dct
{
   using System.Xml;

   class BaseDesc
   {
       protected XmlNode node;

       protected string NameOrLabel
       {
           get
           {
               XmlAttribute nameAttribute = node.Attributes["name"];
               return (nameAttribute != null) ? nameAttribute.Value : node.Attributes["label"].Value;
           }
       }

       public BaseDesc (XmlNode node)
       {
           this.node = node;
       }
   }
}
