/*
 * Builds one POST to the connection's URI with escaped DMS headers and an optional XML or stream
 * body. It sends the request synchronously on a shared HttpClient and wraps a valid answer in a
 * DmsResponse. Failures return false unless the connection's ThrowExceptions is set.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Xml;

namespace Belveza.DMS.ObjectLibrary
{
	public class DmsRequest
	{
		private static readonly HttpClient s_client = new HttpClient();
		private DmsConnection m_connection = null;
		private HttpRequestMessage m_request = new HttpRequestMessage(HttpMethod.Post, (Uri)null);
		private DmsResponse m_response = null;

		public DmsRequest(DmsConnection connection)
		{
			m_connection = connection;
		}

		public void SetHeader(string name, object value)
		{
			// Values are percent-escaped so that non-ASCII text fits in a header; DmsResponse
			// unescapes its headers the same way.
			m_request.Headers.Add(name, Uri.EscapeDataString(value.ToString()));
		}

		public bool Execute()
		{
			return send(null);
		}

		public bool Execute(XmlDocument xmlDocument)
		{
			return send(new StringContent(xmlDocument.OuterXml, Encoding.UTF8, "text/xml"));
		}

		public bool Execute(Stream stream)
		{
			return send(new StreamContent(stream));
		}

		private bool send(HttpContent content)
		{
			try
			{
				if (!string.IsNullOrEmpty(m_connection.SessionID))
					SetHeader("DMSSessionID", m_connection.SessionID);
				m_request.RequestUri = m_connection.URI;
				m_request.Content = content;
				// HttpClient sends a given request message only once, so each DmsRequest is good
				// for a single Execute.
				HttpResponseMessage response = s_client.Send(m_request);
				if (!response.IsSuccessStatusCode || !response.Headers.Contains("DMSResponseCode"))
					throw new HttpRequestException("No DMS answer from " + m_connection.URI);
				m_response = new DmsResponse(response);
				return true;
			}
			catch (Exception)
			{
				if (m_connection.ThrowExceptions)
					throw;
				return false;
			}
		}

		public DmsResponse GetResponse()
		{
			return m_response;
		}
	}
}
