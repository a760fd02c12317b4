/*
 * Most methods here talk to a document management server the same way: they build a DmsRequest
 * with headers such as DMSMethod and DMSArcName, run it, and, when the response code is NoError,
 * read response headers or the XML data node into library objects. Each request is given this
 * connection, so the host, port, archive name, delimiter and session ID held here apply to every
 * call. LogonUser stores the session ID the server returns. Check-in first uploads the file stream
 * and then sends the document XML tied to the returned file GUID. Downloaded documents go to a
 * cache folder under the temp path, which CleanCache empties.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using Belveza.DMS.ObjectLibrary;
using Belveza.DMS.ObjectLibrary.Security;

namespace Belveza.DMS.ObjectLibrary
{
	public class DmsConnection
	{
		/// <summary>
		/// Defaults to localhost on port 9090 with an empty archive name, through the
		/// three-argument constructor.
		/// </summary>
		public DmsConnection()
			: this("localhost", 9090, "")
		{
		}

		public DmsConnection(string hostname)
			: this(hostname, 9090, "")
		{
		}

		private string m_cachepath = "";
		/// <summary>
		/// Sent as the DMSArcName header by most requests; built from the constructor's archive
		/// string with an empty storage and offline flag.
		/// </summary>
		private DmsArchiveName m_arcname = null;
		/// <summary>
		/// Used by CreateStructure and LookupIndex to split and join archive paths; GetArcPath uses
		/// DmsGlobal.Delimiter directly instead.
		/// </summary>
		private string m_delimiter = DmsGlobal.Delimiter;
		private string m_hostname = "localhost";
		private int m_port = 9090;
		/// <summary>
		/// Empty until LogonUser succeeds, which then stores the server's SessionID here.
		/// </summary>
		private string m_sessionID = "";
		private bool m_throwExceptions = false;
		/// <summary>
		/// When null, URI builds an http address from m_hostname and m_port on each read.
		/// </summary>
		private Uri m_uri = null;
		private string m_username = "";
		public DmsConnection(string hostname, int port, string arcname)
		{
			m_arcname = new DmsArchiveName(arcname, "", false);
			m_hostname = hostname;
			m_port = port;

			// The cache folder is created at construction, so GetDocument can write into CachePath
			// without checking first; setting CachePath later does not create the new folder.
			m_cachepath = Path.Combine(Path.GetTempPath(), "DMSCache");
			if (!Directory.Exists(m_cachepath))
				Directory.CreateDirectory(m_cachepath);
		}

		public DmsArchiveName ArcName
		{
			get { return m_arcname; }
			set { m_arcname = value; }
		}

		public string CachePath
		{
			get { return m_cachepath; }
			set { m_cachepath = value; }
		}

		public string Delimiter
		{
			get { return m_delimiter; }
			set { m_delimiter = value; }
		}

		public string SessionID
		{
			get { return m_sessionID; }
			set { m_sessionID = value; }
		}

		public bool ThrowExceptions
		{
			get { return m_throwExceptions; }
			set { m_throwExceptions = value; }
		}

		public int CheckIn(DmsDocument dmsObject, string fileName)
		{
			return this.CheckIn(dmsObject, fileName, string.Empty);
		}

		public int CheckIn(DmsDocument dmsObject, string fileName, string transferMethod)
		{
			int lRet = 0;
			dmsObject.FileName = fileName;
			// FileShare.ReadWrite lets the check-in read a file that another process still holds
			// open for writing.
			using (FileStream subFileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				lRet = CheckIn(dmsObject, subFileStream, transferMethod);
				subFileStream.Close();
			}
			return lRet;

		}

		public int CheckIn(DmsDocument dmsObject, Stream fileStream)
		{
			return this.CheckIn(dmsObject, fileStream, string.Empty);
		}
		

		/// <summary>
		/// Two round trips: the stream is uploaded first, and only if that yields a file GUID is
		/// the document XML checked in against it. The return value is the object's ID, so when the
		/// check-in request fails or returns an error, the ID the object already had is returned
		/// unchanged; when the upload fails, 0 is returned and no check-in is sent.
		/// </summary>
		public int CheckIn(DmsDocument dmsObject, Stream fileStream, string transferMethod)
		{
			int lRet = 0;
			dmsObject.FileGuid = UploadFile(fileStream, Path.GetFileName(dmsObject.FileName));
			if (dmsObject.FileGuid != Guid.Empty)
			{
				DmsRequest dmsRequest = new DmsRequest(this);
				dmsRequest.SetHeader("DMSArcName", m_arcname);

				// A non-empty transferMethod sends the check-in through the server's
				// ExtendedMethod dispatch under that name instead of the plain CheckIn method.
				if (!string.IsNullOrEmpty(transferMethod))
				{
					dmsRequest.SetHeader("DMSMethod", "ExtendedMethod");
					dmsRequest.SetHeader("DMSExtendedMethod", transferMethod);
				} 
				else
				{
					dmsRequest.SetHeader("DMSMethod", "CheckIn");
				}

				dmsRequest.SetHeader("DMSEncoding", "utf-8");
				if (dmsRequest.Execute(dmsObject.GetXmlDocument()))
				{
					DmsResponse dmsResponse = dmsRequest.GetResponse();
					if (dmsResponse.Code == DmsResponseCodes.NoError)
					{
						// The response must contain all four headers; each value is converted as
						// is, and Convert.ToInt32 throws on text that is not a number.
						dmsObject.DocumentID = Convert.ToInt32(dmsResponse["DocumentID"]);
						dmsObject.ID = Convert.ToInt32(dmsResponse["ObjectID"]);
						dmsObject.GUID = Utils.ParseGuid(dmsResponse["ObjectGUID"]);
						dmsObject.WorkflowID = Convert.ToInt32(dmsResponse["WorkflowID"]);
					}
				}
				
				lRet = dmsObject.ID;
			}
			return lRet;
		}

		public DmsQuery CreateQuery()
		{
			return new DmsQuery(this);
		}

		/// <summary>
		/// Helper-method for creating a new DmsRequest object.
		/// </summary>
		public DmsRequest CreateRequest()
		{
			return new DmsRequest(this);
		}

		/// <summary>
		/// Returns true only when the request runs and the server answers NoError; every other
		/// outcome gives false.
		/// </summary>
		public bool DeleteObject(int objectid)
		{
			bool retVal = false;
			DmsRequest dmsRequest = new DmsRequest(this);
			dmsRequest.SetHeader("DMSArcName", m_arcname);
			dmsRequest.SetHeader("DMSMethod", "DeleteObject");
			dmsRequest.SetHeader("DMSObjectID", objectid);
			if (dmsRequest.Execute())
			{
				DmsResponse dmsResponse = dmsRequest.GetResponse();
				if (dmsResponse.Code == DmsResponseCodes.NoError)
					retVal = true;
			}
			return retVal;
		}

		public DmsObjectTable EnumChildren(int parentid)
		{
			return EnumChildren(parentid, DmsEnumTypeFilter.All);
		}

		/// <summary>
		/// Returns null when the request fails or the server reports an error, and an empty table
		/// when the object element has no entries.
		/// </summary>
		public DmsObjectTable EnumChildren(int parentid, DmsEnumTypeFilter typeFilter)
		{
			DmsRequest dmsRequest = new DmsRequest(this);
			DmsObjectTable dmsObjectTable = null;
			dmsRequest.SetHeader("DMSArcName", m_arcname);
			dmsRequest.SetHeader("DMSMethod", "EnumChildren");
			dmsRequest.SetHeader("DMSParentID", parentid);
			// Only the Documents and Elements filters send DMSTypeFilter; All, or any other value,
			// sends no filter header.
			if (typeFilter == DmsEnumTypeFilter.Documents)
				dmsRequest.SetHeader("DMSTypeFilter", typeFilter.ToString());
			else if(typeFilter == DmsEnumTypeFilter.Elements)
				dmsRequest.SetHeader("DMSTypeFilter", typeFilter.ToString());

			if (dmsRequest.Execute())
			{
				DmsResponse dmsResponse = dmsRequest.GetResponse();
				if (dmsResponse.Code == DmsResponseCodes.NoError)
				{
					XmlNode dataNode = dmsResponse.GetDataNode().SelectSingleNode("object");

					dmsObjectTable = DmsObjectTable.CreateEmpty();
					foreach (XmlNode entryNode in dataNode.ChildNodes)
					{
						DmsObjectTableEntry dmsObjectTableEntry = new DmsObjectTableEntry();
						foreach (XmlNode childNode in entryNode.ChildNodes)
						{
							// Unknown child elements are skipped, so an entry that lacks a field
							// keeps that field's default value.
							switch (childNode.Name)
							{
								case "childcount":
									dmsObjectTableEntry.ChildCount = Convert.ToInt32(childNode.InnerText);
									break;
								case "documentid":
									dmsObjectTableEntry.DocumentID = Convert.ToInt32(childNode.InnerText);
									break;
								case "objectid":
									dmsObjectTableEntry.ObjectID = Convert.ToInt32(childNode.InnerText);
									break;
								case "short":
									dmsObjectTableEntry.Short = childNode.InnerText;
									break;
								case "type":
									dmsObjectTableEntry.Type = Convert.ToInt32(childNode.InnerText);
									break;
							}
						}
						dmsObjectTable.AddEntry(dmsObjectTableEntry);
					}
				}
			}
			return dmsObjectTable;
		}

		public XmlDocument GetCategoryXml(string schemaName)
		{
			// Uses the two-letter code of the current UI culture, for example "de" for a German
			// UI, as the language.
			CultureInfo ci = CultureInfo.CurrentUICulture;
			return GetCategoryXml(schemaName, ci.TwoLetterISOLanguageName);
		}
		public XmlDocument GetCategoryXml(string schemaName, string language)
		{
			DmsRequest request = CreateRequest();
			// The request body is a small XML document holding the schema name and language, for
			// example a request element with schemaname and language children.
			XmlDocument reqDoc = new XmlDocument();
			XmlNode requestNode = reqDoc.AppendChild(reqDoc.CreateElement("request"));
			requestNode.AppendChild(reqDoc.CreateElement("schemaname")).InnerText = schemaName;
			requestNode.AppendChild(reqDoc.CreateElement("language")).InnerText = language;
			request.SetHeader("DMSArcName", m_arcname);
			request.SetHeader("DMSMethod", "ExtendedMethod");
			request.SetHeader("DMSExtendedMethod", "HoneywellDMS.GetCategoryXml");

			XmlDocument retDoc = new XmlDocument();
			// When Execute fails, the empty XmlDocument is returned; a server error code throws
			// instead, with the server's Message header in the text.
			if (request.Execute(reqDoc))
			{
				DmsResponse response = request.GetResponse();
				if (response.Code == DmsResponseCodes.NoError)
					retDoc.LoadXml(response.GetDataNode().InnerXml);
				else
					throw new Exception(string.Format("Error writing barcode to barcode database: {0}", response["Message"]));
			}
			return retDoc;
		}

		public string GetArcPath(int objectid)
		{
			DmsRequest dmsRequest = new DmsRequest(this);
			string arcPath = "";
			dmsRequest.SetHeader("DMSArcName", m_arcname);
			dmsRequest.SetHeader("DMSMethod", "GetArcPath");
			dmsRequest.SetHeader("DMSObjectID", objectid);
			// The server may answer with its own delimiter, so the returned path is split on that
			// and joined again with DmsGlobal.Delimiter; for example "A|B|C" with a server
			// delimiter of "|" becomes A, B and C joined by the local delimiter.
			dmsRequest.SetHeader("DMSDelimiter", DmsGlobal.Delimiter);
			if (dmsRequest.Execute())
			{
				DmsResponse dmsResponse = dmsRequest.GetResponse();
				if (dmsResponse.Code == DmsResponseCodes.NoError)
				{
					string serverPath = dmsResponse["ArcPath"];
					string serverDelimiter = dmsResponse["Delimiter"];
					string[] pathElements = serverPath.Split(new string[]
					{
						serverDelimiter
					}, StringSplitOptions.None);
					arcPath = string.Join(DmsGlobal.Delimiter, pathElements);
				}
			}
			return arcPath;
		}

		public string GetDocument(int objectid, int documentid)
		{
			return GetDocument(objectid, documentid, "");
		}

		public string GetDocument(int objectid, int documentid, string fileName)
		{
			return GetDocument(objectid, documentid, fileName, false, 0, 0);
		}

		/// <summary>
		/// Returns the full path of the downloaded file, or an empty string on any failure. The
		/// thumbnail headers are sent only when autoThumb is true, so width and height are ignored
		/// otherwise.
		/// </summary>
		public string GetDocument(int objectid, int documentid, string fileName, bool autoThumb, int thumbWidth, int thumbHeight)
		{
			DmsRequest dmsRequest = new DmsRequest(this);
			dmsRequest.SetHeader("DMSArcName", m_arcname);
			dmsRequest.SetHeader("DMSMethod", "GetDocument");
			dmsRequest.SetHeader("DMSObjectID", objectid.ToString());
			dmsRequest.SetHeader("DMSDocumentID", documentid.ToString());
			if (autoThumb)
			{
				dmsRequest.SetHeader("DMSThumbnail", 1);
				dmsRequest.SetHeader("DMSThumbnailWidth", thumbWidth);
				dmsRequest.SetHeader("DMSThumbnailHeight", thumbHeight);
			}
			if (dmsRequest.Execute())
			{
				DmsResponse dmsResponse = dmsRequest.GetResponse();
				if (dmsResponse.Code == DmsResponseCodes.NoError)
				{
					// Name resolution: an empty name becomes a new GUID; a name without
					// Path.DirectorySeparatorChar is placed in CachePath; the server's Extension
					// header is then appended as sent. For example, "report" with an Extension of
					// ".pdf" becomes CachePath combined with "report.pdf".
					if (fileName == "")
						fileName = Guid.NewGuid().ToString();
					if (fileName.IndexOf(Path.DirectorySeparatorChar) == -1)
						fileName = Path.Combine(CachePath, fileName);
					fileName += dmsResponse["Extension"];
					if (dmsResponse.DownloadFile(fileName))
						return fileName;
				}
			}
			return "";
		}
		/// <summary>
		/// Shared by both GetObject overloads. Only int and Guid IDs set the query's ObjectID, in
		/// their string form. The first result row's object data is returned, or null when the
		/// query fails or finds nothing.
		/// </summary>
		private DmsObject getObject(object objectid, DmsQueryFlags queryFlags)
		{
			DmsQuery query = new DmsQuery(this);
			DmsObject retVal = null;
			query.QueryFlags = queryFlags;
			if (objectid is int)
				query.ObjectID = ((int)objectid).ToString();
			else if (objectid is Guid)
				query.ObjectID = ((Guid)objectid).ToString();
			if (query.Execute())
			{
				if (query.ResultTable.Count > 0)
					retVal = query.ResultTable[0].ObjectData;
			}
			return retVal;
		}
		
		public DmsObject GetObject(int objectid, DmsQueryFlags queryFlags)
		{
			return getObject(objectid, queryFlags);
		}

		public DmsObject GetObject(Guid objectid, DmsQueryFlags queryFlags)
		{
			return getObject(objectid, queryFlags);
		}

		/// <summary>
		/// Writes the thumbnail into the caller's stream only on NoError; otherwise nothing is
		/// written and nothing signals the failure.
		/// </summary>
		public void GetDocumentThumbnail(int objectid, int documentid, int width, int height, Stream outputStream)
		{
			DmsRequest dmsRequest = new DmsRequest(this);
			dmsRequest.SetHeader("DMSArcName", m_arcname);
			dmsRequest.SetHeader("DMSMethod", "GetDocumentThumbnail");
			dmsRequest.SetHeader("DMSObjectID", objectid);
			dmsRequest.SetHeader("DMSDocumentID", documentid);
			dmsRequest.SetHeader("DMSThumbnailWidth", width);
			dmsRequest.SetHeader("DMSThumbnailHeight", height);
			if (dmsRequest.Execute())
			{
				DmsResponse dmsResponse = dmsRequest.GetResponse();
				if (dmsResponse.Code == DmsResponseCodes.NoError)
					dmsResponse.DownloadFile(outputStream);
			}
		}

		public Bitmap GetIconBitmap()
		{
			Bitmap bitmap = null;
			DmsRequest dmsRequest = new DmsRequest(this);
			// This request sends no DMSArcName header, and the response stream is decoded as an
			// image without checking the response code.
			dmsRequest.SetHeader("DMSMethod", "GetIconBitmap");
			if (dmsRequest.Execute())
			{
				DmsResponse dmsResponse = dmsRequest.GetResponse();
				Stream stream = dmsResponse.GetResponseStream();
				bitmap = (Bitmap)Bitmap.FromStream(stream);
			}
			return bitmap;
		}

		/// <summary>
		/// Returns null unless the server answers NoError. The response must contain a maskinfo
		/// element with a masklines child; each child of masklines becomes one DmsMaskLine.
		/// </summary>
		public DmsMask GetMaskInfo(int maskid)
		{
			DmsRequest dmsRequest = new DmsRequest(this);
			DmsMask dmsMask = null;
			dmsRequest.SetHeader("DMSArcName", m_arcname);
			dmsRequest.SetHeader("DMSMethod", "GetMaskInfo");
			dmsRequest.SetHeader("DMSMaskID", maskid);
			if (dmsRequest.Execute())
			{
				DmsResponse dmsResponse = dmsRequest.GetResponse();
				if (dmsResponse.Code == DmsResponseCodes.NoError)
				{
					dmsMask = new DmsMask();
					XmlNode dataNode = dmsResponse.GetDataNode().SelectSingleNode("maskinfo");
					foreach (XmlNode node in dataNode.ChildNodes)
					{
						// Only the listed element names are read; any other child, including
						// masklines itself, is ignored here.
						switch (node.Name)
						{
							case "barcodeinfo":
								dmsMask.BarcodeInfo = node.InnerText;
								break;
							case "flags":
								dmsMask.Flags = Convert.ToInt32(node.InnerText);
								break;
							case "index":
								dmsMask.Index = node.InnerText;
								break;
							case "key":
								dmsMask.Key = Convert.ToInt32(node.InnerText);
								break;
							case "lock":
								dmsMask.Lock = Convert.ToInt32(node.InnerText);
								break;
							case "name":
								dmsMask.Name = node.InnerText;
								break;
							case "number":
								dmsMask.Number = Convert.ToInt32(node.InnerText);
								break;
							case "lifetime":
								dmsMask.LifeTime = node.InnerText;
								break;
							case "positioninfo":
								dmsMask.PositionInfo = node.InnerText;
								break;
							case "timestamp":
								dmsMask.TimeStamp = node.InnerText;
								break;
							case "workflowid":
								dmsMask.WorkflowID = Convert.ToInt32(node.InnerText);
								break;
							case "headers":
								dmsMask.Headers = node.InnerText;
								break;
						}
					}
					XmlNode masklinesnode = dataNode.SelectSingleNode("masklines");
					foreach (XmlNode masklinenode in masklinesnode.ChildNodes)
					{
						DmsMaskLine maskLine = new DmsMaskLine();
						foreach (XmlNode node in masklinenode.ChildNodes)
						{
							switch (node.Name)
							{
								case "displayname":
									maskLine.DisplayName = node.InnerText;
									break;
								case "flags":
									maskLine.Flags = Convert.ToInt32(node.InnerText);
									break;
								case "index":
									maskLine.Index = Convert.ToInt32(node.InnerText);
									break;
								case "min":
									maskLine.Min = Convert.ToInt32(node.InnerText);
									break;
								case "max":
									maskLine.Max = Convert.ToInt32(node.InnerText);
									break;
								case "name":
									maskLine.Name = node.InnerText;
									break;
								case "type":
									maskLine.Type = Convert.ToInt32(node.InnerText);
									break;
							}
							
							
						}
						dmsMask.MaskLines.Add(maskLine);
					}
				}
			}
			return dmsMask;
		}

		/// <summary>
		/// Always returns a table with Name, Number and Flags columns, which is empty when the
		/// request fails. Each maskinfo entry must have name, number and flags children.
		/// </summary>
		public System.Data.DataTable GetMaskNames()
		{
			System.Data.DataTable dataTable = new System.Data.DataTable();
			DmsRequest dmsRequest = new DmsRequest(this);
			dmsRequest.SetHeader("DMSArcName", m_arcname);
			dmsRequest.SetHeader("DMSMethod", "GetMaskNames");
			dataTable.Columns.Add("Name", typeof(string));
			dataTable.Columns.Add("Number", typeof(int));
			dataTable.Columns.Add("Flags", typeof(int));
			if (dmsRequest.Execute())
			{
				DmsResponse dmsResponse = dmsRequest.GetResponse();
				if (dmsResponse.Code == DmsResponseCodes.NoError)
				{
					XmlNode dataNode = dmsResponse.GetDataNode().SelectSingleNode("masklist");
					foreach (XmlNode xmlNode in dataNode.SelectNodes("maskinfo"))
					{
						System.Data.DataRow dataRow = dataTable.NewRow();
						dataRow["Name"] = xmlNode.SelectSingleNode("name").InnerText;
						// The values are text; the DataTable converts them to the int type of the
						// Number and Flags columns.
						dataRow["Number"] = xmlNode.SelectSingleNode("number").InnerText;
						dataRow["Flags"] = xmlNode.SelectSingleNode("flags").InnerText;
						dataTable.Rows.Add(dataRow);
					}
				}
			}
			return dataTable;
		}

		public DmsUser GetUserInfo(string userName)
		{
			return getUserInfo(userName);
		}

		public DmsUser GetUserInfo(int userID)
		{
			return getUserInfo(userID);
		}

		/// <summary>
		/// Takes either form of user key: a string is sent as DMSUserName, and any other value as
		/// DMSUserID. Returns null unless the server answers NoError. The userinfo element must
		/// contain properties and memberof children, because the loops below read them without a
		/// null check.
		/// </summary>
		private DmsUser getUserInfo(object userNameID)
		{
			DmsUser retVal = null;
			DmsRequest request = new DmsRequest(this);
			request.SetHeader("DMSMethod", "GetUserInfo");
			if (userNameID is string)
				request.SetHeader("DMSUserName", userNameID);
			else
				request.SetHeader("DMSUserID", userNameID);
			if (request.Execute())
			{
				DmsResponse response = request.GetResponse();
				if (response.Code == DmsResponseCodes.NoError)
				{
					XmlNode userNode = response.GetDataNode().SelectSingleNode("userinfo");
					retVal = new DmsUser();
					foreach (XmlNode childNode in userNode.ChildNodes)
					{
						switch (childNode.Name)
						{
							case "accounttype":
								retVal.AccountType = Convert.ToInt32(childNode.InnerText);
								break;
							case "email":
								retVal.Email = childNode.InnerText;
								break;
							case "ntname":
								retVal.NTName = childNode.InnerText;
								break;
							case "password":
								retVal.Password = childNode.InnerText;
								break;
							case "userid":
								retVal.UserID = Convert.ToInt32(childNode.InnerText);
								break;
							case "username":
								retVal.UserName = childNode.InnerText;
								break;
						}
					}
					XmlNode propertiesNode = userNode.SelectSingleNode("properties");
					foreach (XmlNode propertyNode in propertiesNode.ChildNodes)
					{
						retVal.Properties.Add(propertyNode.InnerText);
					}

					XmlNode memberOfNode = userNode.SelectSingleNode("memberof");
					foreach (XmlNode groupNode in memberOfNode.ChildNodes)
					{
						DmsGroupMembership dmsGroupMembership = new DmsGroupMembership();
						// Each group entry needs groupid, groupname and rights elements, and the
						// two numeric ones must be valid integers.
						dmsGroupMembership.GroupID = Convert.ToInt32(groupNode.SelectSingleNode("groupid").InnerText);
						dmsGroupMembership.GroupName = groupNode.SelectSingleNode("groupname").InnerText;
						dmsGroupMembership.Rights = Convert.ToInt32(groupNode.SelectSingleNode("rights").InnerText);
						retVal.Groups.Add(dmsGroupMembership);
					} 

				}	
			}
			return retVal;
		}

		public string HostName
		{
			get { return m_hostname; }
			set { m_hostname = value; }
		}

		public int Port
		{
			get { return m_port; }
			set { m_port = value; }
		}

		public string UserName
		{
			get { return m_username; }
			set { m_username = value; }
		}

		public Uri URI
		{
			get
			{
				Uri uri = m_uri;
				if (uri == null)
				{
					UriBuilder uriBuilder = new UriBuilder("http", m_hostname, m_port);
					uri = uriBuilder.Uri;
				}
				return uri;
			}
			set { m_uri = value; }
		}

		/// <summary>
		/// Deletes only the files directly in the cache folder, not subfolders. Attributes are
		/// reset first so read-only files can be removed, and a file that cannot be deleted is
		/// skipped silently.
		/// </summary>
		public void CleanCache()
		{
			string[] files = Directory.GetFiles(m_cachepath);

			for (int i = 0; i < files.Length; i++)
			{
				try
				{
					File.SetAttributes(files[i], FileAttributes.Normal);
					File.Delete(files[i]);
				}
				catch { }
			}
		}


		/// <summary>
		/// Splitting on m_delimiter and joining with it again in the other overload sends the path
		/// unchanged; the split only serves to reuse the params overload.
		/// </summary>
		public int CreateStructure(string arcPath)
		{
			return CreateStructure(arcPath.Split(new string[] { m_delimiter }, StringSplitOptions.None));
		}
		/// <summary>
		/// Asks the server to create the path in the current archive and returns its TargetID, or 0
		/// on failure.
		/// </summary>
		public int CreateStructure(params string[] pathElements)
		{
			DmsRequest dmsRequest = new DmsRequest(this);
			int retval = 0;
			dmsRequest.SetHeader("DMSMethod", "CreateStructure");
			dmsRequest.SetHeader("DMSArcName", m_arcname);
			dmsRequest.SetHeader("DMSArcPath", string.Join(m_delimiter, pathElements));
			dmsRequest.SetHeader("DMSDelimiter", m_delimiter);

			if (dmsRequest.Execute())
			{
				DmsResponse dmsResponse = dmsRequest.GetResponse();
				if (dmsResponse.Code == DmsResponseCodes.NoError)
					retval = Convert.ToInt32(dmsResponse["TargetID"]);
			}
			return retval;
		}

		public string[] GetStorageNames()
		{
			// Lists archives in the global view across all storages and keeps each storage name
			// once.
			return GetArchiveNames("", true).Select(arcName => arcName.Storage).Distinct().ToArray();
		}

		public DmsArchiveName[] GetArchiveNames()
		{
			return GetArchiveNames("");
		}

		public DmsArchiveName[] GetArchiveNames(string storageName)
		{
			return GetArchiveNames(storageName, false);
		}

		/// <summary>
		/// The response code is not checked; a missing arclist node gives an empty array. An
		/// archive counts as online only when isonline is exactly "1".
		/// </summary>
		public DmsArchiveName[] GetArchiveNames(string storageName, bool globalView)
		{
			List<DmsArchiveName> list = new List<DmsArchiveName>();
			DmsRequest dmsRequest = new DmsRequest(this);
			dmsRequest.SetHeader("DMSMethod", "GetArchiveList");
			dmsRequest.SetHeader("DMSGlobalView", globalView ? "1" : "0");
			dmsRequest.SetHeader("DMSStorageName", storageName);
			if (dmsRequest.Execute())
			{
				DmsResponse dmsResponse = dmsRequest.GetResponse();
				XmlNode dataNode = dmsResponse.GetDataNode("arclist");
				if (dataNode != null)
				{
					foreach (XmlNode archiveNode in dataNode.ChildNodes)
					{
						string name = archiveNode.SelectSingleNode("name").InnerText;
						string storage = archiveNode.SelectSingleNode("storage").InnerText;
						string isOnline = archiveNode.SelectSingleNode("isonline").InnerText;
						list.Add(new DmsArchiveName(name, storage, isOnline == "1"));
					}
				}
			}
			return list.ToArray();
		}

		public DmsResponseCodes LogonUser(string userName, string password)
		{
			int userID = 0;
			return LogonUser(userName, password, ref userID);
		}

		/// <summary>
		/// Returns Exception when the request cannot run; otherwise it returns the server's code.
		/// The session ID and userID are updated only on NoError, and userID keeps its previous
		/// value on any other outcome.
		/// </summary>
		public DmsResponseCodes LogonUser(string userName, string password, ref int userID)
		{
			DmsRequest dmsRequest = new DmsRequest(this);
			DmsResponseCodes retVal = DmsResponseCodes.Exception;
			dmsRequest.SetHeader("DMSMethod", "LogonUser");
			dmsRequest.SetHeader("DMSArcName", m_arcname);
			dmsRequest.SetHeader("DMSUserName", userName);
			dmsRequest.SetHeader("DMSPassword", password);

			if (dmsRequest.Execute())
			{
				DmsResponse dmsResponse = dmsRequest.GetResponse();
				if (dmsResponse.Code == DmsResponseCodes.NoError)
				{
					m_sessionID = dmsResponse["SessionID"];
					userID = Convert.ToInt32(dmsResponse["UserID"]);
				}
				retVal = dmsResponse.Code;
			}

			return retVal;
		}

		public int LookupIndex(string arcPath)
		{
			return LookupIndex(arcPath.Split(new string[] { m_delimiter }, StringSplitOptions.None));
		}
		/// <summary>
		/// Returns the TargetID of an existing path in the current archive, or 0 when the request
		/// fails or the server reports an error.
		/// </summary>
		public int LookupIndex(params string[] pathElements)
		{
			DmsRequest dmsRequest = new DmsRequest(this);
			int retval = 0;
			dmsRequest.SetHeader("DMSMethod", "LookupIndex");
			dmsRequest.SetHeader("DMSArcName", m_arcname);
			dmsRequest.SetHeader("DMSArcPath", string.Join(m_delimiter, pathElements));
			dmsRequest.SetHeader("DMSDelimiter", m_delimiter);

			if (dmsRequest.Execute())
			{
				DmsResponse dmsResponse = dmsRequest.GetResponse();
				if (dmsResponse.Code == DmsResponseCodes.NoError)
					retval = Convert.ToInt32(dmsResponse["TargetID"]);
			}
			return retval;
		}

		/// <summary>
		/// Compares names case-insensitively across every row, so when several masks match, the
		/// last one's number wins. Returns -1 when none match or the mask list could not be
		/// fetched.
		/// </summary>
		public int LookupMaskName(string maskName)
		{
			int retVal = -1;
			System.Data.DataTable maskTable = GetMaskNames();
			foreach (System.Data.DataRow dr in maskTable.Rows)
			{
				string name = (string)dr["Name"];
				if (string.Compare(name, maskName, true) == 0)
					retVal = Convert.ToInt32(dr["Number"]);
			}
			return retVal;
		}

		public Guid UploadFile(string fileName)
		{
			return UploadFile(File.OpenRead(fileName), Path.GetFileName(fileName));
		}
		/// <summary>
		/// Returns Guid.Empty when the request fails or the FileGuid header is not a valid GUID;
		/// CheckIn relies on this to skip the check-in.
		/// </summary>
		public Guid UploadFile(Stream fileStream, string fileName)
		{
			Guid retVal = Guid.Empty;
			DmsRequest dmsRequest = new DmsRequest(this);
			dmsRequest.SetHeader("DMSArcName", m_arcname);
			dmsRequest.SetHeader("DMSMethod", "UploadFile");
			dmsRequest.SetHeader("DMSFileName", fileName);
			if (dmsRequest.Execute(fileStream))
			{
				DmsResponse dmsResponse = dmsRequest.GetResponse();
				string text = dmsResponse["FileGuid"];
				if (Utils.IsGuid(text))
					retVal = new Guid(text);
			}
			return retVal;
		}
	}
}
