/*
 * Extends the base object with a document id, file name and file GUID, writing them into the same
 * XML element and reading them back from it.
 */
using System;
using System.Xml;

namespace Belveza.DMS.ObjectLibrary
{
	public class DmsDocument : DmsObject
	{
		public int DocumentID = 0;
		public string FileName = "";
		public Guid FileGuid = Guid.Empty;

		public override XmlDocument GetXmlDocument()
		{
			// The base call must come first, because it creates the object root that the document
			// fields are appended to.
			XmlDocument xmlDocument = base.GetXmlDocument();
			XmlNode objectNode = xmlDocument.DocumentElement;
			objectNode.AppendChild(xmlDocument.CreateElement("documentid")).InnerText = DocumentID.ToString();
			objectNode.AppendChild(xmlDocument.CreateElement("filename")).InnerText = FileName;
			objectNode.AppendChild(xmlDocument.CreateElement("fileguid")).InnerText = FileGuid.ToString();
			return xmlDocument;
		}

		public override void LoadXml(XmlNode objectNode)
		{
			base.LoadXml(objectNode);
			// Missing elements give 0, an empty name and Guid.Empty rather than an error.
			DocumentID = Convert.ToInt32(objectNode.SelectSingleNode("documentid")?.InnerText);
			FileName = objectNode.SelectSingleNode("filename")?.InnerText ?? "";
			FileGuid = Utils.ParseGuid(objectNode.SelectSingleNode("fileguid")?.InnerText);
		}
	}
}
