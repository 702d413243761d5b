/*
 * Reads a file layout from an XML string and exposes it as a forward cursor through IDynFileInput.
 * All members share curNode. Reading RecordFields resets the cursor to the root, and each Type
 * read advances it to the next Field element; the other field properties then describe the node
 * under the cursor. Memos and Keys move the cursor to the first Memo or Key element, and each Memo
 * or Key call takes one element and steps to its sibling. Mark and Rewind save and restore the
 * cursor. Finish hands the document and the root's group size to CFile.
 */
using System;
using System.Xml;

namespace Clarion.Dct
{
	class XmlFileInput : IDynFileInput
	{
		#region Variables
		private XmlNode curNode;
		private XmlDocument xmlFile;
		private Byte memoCount;
		private Byte keyCount;
		private string prefix;
		#endregion
		/// <summary>
		/// The argument is XML text, not a path, because LoadXml parses it directly. The root must
		/// carry compatible="1".
		/// </summary>
		public XmlFileInput(string xmlFile)
		{
			this.xmlFile = new XmlDocument();
			this.xmlFile.LoadXml(xmlFile);
			if (!this.xmlFile.DocumentElement.Attributes["compatible"].Value.Equals("1"))
				throw new InvalidOperationException("Can only read version 1 compatible file structures");
			// With no prefix attribute, Name returns bare labels.
			XmlAttribute prefixAttr = this.xmlFile.DocumentElement.Attributes["prefix"];
			if (prefixAttr == null)
				prefix = null;
			else
				prefix = prefixAttr.Value;
		}

		#region Properties
		public bool IsGroup
		{
			get { return true; }
		}
		public uint RecordFields
		{
			get
			{
				// Resetting to the root here means this must be read before the first Type.
				curNode = xmlFile.DocumentElement;
				return Module1.Fields(curNode) - 1;
			}
		}
		public uint Fields
		{
			get { return Module1.Fields(curNode) - 1; }
		}
		/// <summary>
		/// Reading this property moves the cursor. It goes into a node's first Field child if there
		/// is one. Otherwise it takes the next sibling, or climbs one level to the parent's next
		/// sibling when the node is the last child.
		/// </summary>
		public Byte Type
		{
			get
			{
				XmlNodeList xnl = curNode.SelectNodes("Field");
				if (xnl != null && xnl.Count > 0)
					curNode = xnl[0];
				else if (curNode.NextSibling == null)
					curNode = curNode.ParentNode.NextSibling;
				else
					curNode = curNode.NextSibling;
				if (!curNode.Attributes["compatible"].Value.Equals("1"))
					throw new InvalidOperationException("Can only read version 1 compatible field structures");
				return (byte)ClaXmlField.FldType(curNode);
			}
		}
		public Byte Properties
		{
			get
			{
				// Bit 1 is always set. For example, a field with name and picture attributes gives
				// 1|2|4 = 7.
				Byte properties = 1;
				if (curNode.Attributes["name"] != null)
					properties |= 2;
				if (curNode.Attributes["picture"] != null)
					properties |= 4;
				if (curNode.Attributes["over"] != null)
					properties |= 8;
				if (curNode.Attributes["dim1"] != null)
					properties |= 16;
				return properties;
			}
		}
		public uint Size
		{
			get
			{ 
				return ClaXmlField.Size(curNode);
			}
		}
		public uint GroupSize
		{
			get { return ClaXmlField.GroupSize(curNode); }
		}
		public uint GroupInfo
		{
			get { return 0; }
		}
		public uint DecimalPlaces
		{
			get
			{
				XmlAttribute dec = curNode.Attributes["places"];
				if (dec != null)
					return uint.Parse(dec.Value);
				return 0;
			}
		}
		public string Picture
		{
			get
			{
				XmlAttribute pic = curNode.Attributes["picture"];
				// The first character is dropped, so "@s20" yields "s20".
				if (pic != null)
					return pic.Value.Substring(1);
				return null;
			}
		}
		public string Name
		{
			get
			{
				// An explicit name wins. Otherwise the label is used, joined to the root prefix,
				// so prefix "CUS" and label "Id" give "CUS:Id".
				XmlAttribute name = curNode.Attributes["name"];
				if (name != null)
					return name.Value;
				string value = curNode.Attributes["label"].Value;
				if (prefix == null)
					return value;
				return prefix + ":" + value;
			}
		}
		public string Label
		{
			get { return curNode.Attributes["label"].Value; }
		}
		/// <summary>
		/// For a field with an "over" attribute, the result is the negative byte distance back to
		/// the start of the field it overlays.
		/// </summary>
		public Int32 Offset
		{
			get 
			{
				XmlNode node;
				Int32 size;
				XmlAttribute overAttr = curNode.Attributes["over"];
				if (overAttr == null)
					return 0;
				string fieldName = overAttr.Value;
				size = 0;
				node = curNode;
				// Walks back through earlier siblings and sums only those that are not overlays
				// themselves, including the target. For A (4 bytes), then B (2 bytes), then C over
				// A, it adds 2 and then 4, so the result is -6.
				do
				{
					node = node.PreviousSibling;
					if (node.Attributes["over"] == null)
						size = (int)ClaXmlField.FieldSize(node) + size;
				} while (!fieldName.Equals(node.Attributes["label"].Value, StringComparison.CurrentCultureIgnoreCase));
				return -size;
			}
		}
		public int Dimensions
		{
			get { return (int)ClaXmlField.Dims(curNode); }
		}
		#endregion

		#region Methods
		public object Mark()
		{
			return curNode;
		}

		public void Rewind(object marker)
		{
			curNode = (XmlNode)marker;
		}
		#endregion

		#region IDynFileInput Members
		public byte Memos
		{
			get 
			{
				XmlNodeList xnl; 
				// The count is cached, so the cursor is moved to the first Memo only while the
				// count is still zero.
				if (memoCount == 0)
				{
					xnl = xmlFile.DocumentElement.SelectNodes("Memo");
					if (xnl != null && xnl.Count > 0)
					{
						curNode = xnl[0];
						if (!curNode.Attributes["compatible"].Value.Equals("1"))
							throw new InvalidOperationException("Can only read version 1 compatible memo structures");
						memoCount = (Byte)xnl.Count;
					}
				}
				return memoCount;
			}
		}

		/// <summary>
		/// The descriptor is built from the cursor rather than from m, so calls must follow
		/// document order right after Memos.
		/// </summary>
		public IMemoDesc Memo(uint m)
		{
			XmlMemoDesc result = new XmlMemoDesc(curNode);
			curNode = curNode.NextSibling;
			if (curNode != null && !curNode.Attributes["compatible"].Value.Equals("1"))
				throw new InvalidOperationException("Can only read version 1 compatible memo structures");
			return result;
		}

		public byte Keys
		{
			get 
			{
				XmlNodeList xnl;
				if (keyCount == 0)
				{
					xnl = xmlFile.DocumentElement.SelectNodes("Key");
					if (xnl != null && xnl.Count > 0)
					{
						curNode = xnl[0];
						if (!curNode.Attributes["compatible"].Value.Equals("1"))
							throw new InvalidOperationException("Can only read version 1 compatible key structures");
						keyCount = (Byte)xnl.Count;
					}
				}
				return keyCount;
			}
		}

		public IKeyDesc Key(uint k)
		{
			XmlKeyDesc result = new XmlKeyDesc(curNode);
			curNode = curNode.NextSibling;
			if (curNode != null && !curNode.Attributes["compatible"].Value.Equals("1"))
				throw new InvalidOperationException("Can only read version 1 compatible key structures");
			return result;
		}

		public string FileName
		{
			get
			{
				XmlAttribute name = xmlFile.DocumentElement.Attributes["name"];
				if (name != null)
					return name.Value;
				return null;
			}
		}

		/// <summary>
		/// The root element's group size is used as the record size.
		/// </summary>
		public void Finish(CFile newFile)
		{
			uint groupSize = ClaXmlField.GroupSize(xmlFile.DocumentElement);
			newFile.SetupFile(xmlFile, (int)groupSize);
		}

		#endregion
	}
}
