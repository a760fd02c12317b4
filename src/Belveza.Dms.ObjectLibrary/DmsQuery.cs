/*
 * Sends one Query request for an object id through DmsRequest and turns the object entries in the
 * response into a result table. Set ObjectID and QueryFlags before calling Execute. ResultTable
 * keeps its previous contents when the request fails or the server answers with a code other than
 * NoError.
 */
using System;
using System.Xml;

namespace Belveza.DMS.ObjectLibrary
{
	public class DmsQuery
	{
		private DmsConnection m_connection = null;
		private string m_objectID = "";
		private DmsQueryFlags m_queryFlags = DmsQueryFlags.None;
		private DmsObjectTable m_resultTable = DmsObjectTable.CreateEmpty();

		public DmsQuery(DmsConnection connection)
		{
			m_connection = connection;
		}

		public string ObjectID
		{
			get { return m_objectID; }
			set { m_objectID = value; }
		}

		public DmsQueryFlags QueryFlags
		{
			get { return m_queryFlags; }
			set { m_queryFlags = value; }
		}

		public DmsObjectTable ResultTable
		{
			get { return m_resultTable; }
		}

		public bool Execute()
		{
			DmsRequest dmsRequest = new DmsRequest(m_connection);
			dmsRequest.SetHeader("DMSArcName", m_connection.ArcName);
			dmsRequest.SetHeader("DMSMethod", "Query");
			dmsRequest.SetHeader("DMSObjectID", m_objectID);
			// The flags are sent as their integer value, so DocumentInfo goes out as 1.
			dmsRequest.SetHeader("DMSQueryFlags", (int)m_queryFlags);
			if (!dmsRequest.Execute() || dmsRequest.GetResponse().Code != DmsResponseCodes.NoError)
				return false;

			// Each successful run starts a fresh table, so entries never pile up across calls.
			m_resultTable = DmsObjectTable.CreateEmpty();
			foreach (XmlNode entryNode in dmsRequest.GetResponse().GetDataNode("object").ChildNodes)
			{
				DmsObjectTableEntry entry = new DmsObjectTableEntry();
				entry.ChildCount = Convert.ToInt32(entryNode.SelectSingleNode("childcount")?.InnerText);
				entry.DocumentID = Convert.ToInt32(entryNode.SelectSingleNode("documentid")?.InnerText);
				entry.ObjectID = Convert.ToInt32(entryNode.SelectSingleNode("objectid")?.InnerText);
				entry.Short = entryNode.SelectSingleNode("short")?.InnerText ?? "";
				entry.Type = Convert.ToInt32(entryNode.SelectSingleNode("type")?.InnerText);
				// An entry with a nonzero document id becomes a DmsDocument; a missing documentid
				// element reads as 0 and gives a plain DmsObject.
				entry.ObjectData = entry.DocumentID != 0 ? new DmsDocument() : new DmsObject();
				entry.ObjectData.LoadXml(entryNode);
				m_resultTable.AddEntry(entry);
			}
			return true;
		}
	}
}
