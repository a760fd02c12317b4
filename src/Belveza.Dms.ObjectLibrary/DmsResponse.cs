/*
 * Wraps an HTTP answer. Header values are read by name without the DMS prefix and are unescaped.
 * The body is either loaded as XML once and cached, or copied to a file or stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Xml;

namespace Belveza.DMS.ObjectLibrary
{
	public class DmsResponse
	{
		private HttpResponseMessage m_response = null;
		private XmlDocument m_dataDocument = null;

		public DmsResponse(HttpResponseMessage response)
		{
			m_response = response;
		}

		public DmsResponseCodes Code
		{
			// A missing response code header reads as 0, which is NoError.
			get { return (DmsResponseCodes)Convert.ToInt32(this["ResponseCode"]); }
		}

		public string this[string name]
		{
			get
			{
				IEnumerable<string> values;
				if (m_response.Headers.TryGetValues("DMS" + name, out values))
					return Uri.UnescapeDataString(string.Join(",", values));
				return null;
			}
		}

		public XmlNode GetDataNode()
		{
			if (m_dataDocument == null)
			{
				m_dataDocument = new XmlDocument();
				m_dataDocument.Load(GetResponseStream());
			}
			return m_dataDocument.DocumentElement;
		}

		public XmlNode GetDataNode(string name)
		{
			return GetDataNode().SelectSingleNode(name);
		}

		public bool DownloadFile(string fileName)
		{
			try
			{
				using (FileStream fileStream = File.Create(fileName))
					DownloadFile(fileStream);
				return true;
			}
			catch (IOException)
			{
				// Only IOException ends up here as false; other errors, such as a denied path,
				// propagate.
				return false;
			}
		}

		public void DownloadFile(Stream outputStream)
		{
			GetResponseStream().CopyTo(outputStream);
		}

		public Stream GetResponseStream()
		{
			return m_response.Content.ReadAsStream();
		}
	}
}
