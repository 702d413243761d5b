/*
 * Memo description from an XML node. Name is the name attribute, else the label. Type is CBlob
 * whenever a blob attribute is present, whatever its value, and CMemo otherwise.
 */
namespace Clarion.Dct
{
   using System;

   internal class XmlMemoDesc : BaseDesc, IMemoDesc
   {
       internal XmlMemoDesc(System.Xml.XmlNode node) : base(node)
       {
       }

       #region IMemoDesc Members

       public virtual string Name
       {
           get { return NameOrLabel; }
       }

       public virtual System.Type Type
       {
           get { return (node.Attributes["blob"] == null) ? typeof(CMemo) : typeof(CBlob); }
       }

       #endregion
   }
}
