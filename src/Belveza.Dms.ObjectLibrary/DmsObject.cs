/*
 * Writes an object's id, GUID, parent id and workflow id as child elements of a new XML document
 * whose root is named object, and reads them back from any node with the same children. Subclasses
 * extend both steps by overriding the virtual methods.
 */
using System;
using System.Xml;

namespace Belveza.DMS.ObjectLibrary
{
	public class DmsObject
	{
		public int ID = 0;
		public Guid GUID = Guid.Empty;
		public int ParentID = 0;
		public int WorkflowID = 0;

		public virtual XmlDocument GetXmlDocument()
		{
			XmlDocument xmlDocument = new XmlDocument();
			XmlNode objectNode = xmlDocument.AppendChild(xmlDocument.CreateElement("object"));
			objectNode.AppendChild(xmlDocument.CreateElement("objectid")).InnerText = ID.ToString();
			objectNode.AppendChild(xmlDocument.CreateElement("guid")).InnerText = GUID.ToString();
			objectNode.AppendChild(xmlDocument.CreateElement("parentid")).InnerText = ParentID.ToString();
			objectNode.AppendChild(xmlDocument.CreateElement("workflowid")).InnerText = WorkflowID.ToString();
			return xmlDocument;
		}

		public virtual void LoadXml(XmlNode objectNode)
		{
			// A missing element gives 0 through Convert.ToInt32(null), and non-numeric text throws
			// FormatException; text that is not a GUID becomes Guid.Empty.
			ID = Convert.ToInt32(objectNode.SelectSingleNode("objectid")?.InnerText);
			GUID = Utils.ParseGuid(objectNode.SelectSingleNode("guid")?.InnerText);
			ParentID = Convert.ToInt32(objectNode.SelectSingleNode("parentid")?.InnerText);
			WorkflowID = Convert.ToInt32(objectNode.SelectSingleNode("workflowid")?.InnerText);
		}
	}
}
