// Stand-in for the DMS server, written from what the library sends; not the real server.
// Archives, users, masks and categories come from data.xml; folders, documents, files and sessions live in memory.
using System.Net;
using System.Text;
using System.Xml;

namespace DmsServer
{
	public class StandInServer
	{
		private const int AccessDenied = 1, NotFound = 2, InvalidRequest = 3;

		private class DmsNode
		{
			public int ID, ParentID, Type, DocumentID, WorkflowID;
			public Guid GUID = Guid.NewGuid(), FileGuid;
			public string Short = "";
		}

		private class Refusal : Exception
		{
			public int Code;
			public Refusal(int code, string message) : base(message)
			{
				Code = code;
			}
		}

		private HttpListener m_listener = new HttpListener();
		private XmlDocument m_data = new XmlDocument();
		private Dictionary<string, List<DmsNode>> m_archives = new Dictionary<string, List<DmsNode>>();
		private Dictionary<Guid, KeyValuePair<string, byte[]>> m_files = new Dictionary<Guid, KeyValuePair<string, byte[]>>();
		private HashSet<string> m_sessions = new HashSet<string>();
		private int m_lastID = 0;

		public StandInServer(int port)
		{
			m_data.Load(Path.Combine(AppContext.BaseDirectory, "data.xml"));
			m_listener.Prefixes.Add("http://localhost:" + port + "/");
			m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		public void Start()
		{
			m_listener.Start();
			new Thread(() =>
			{
				while (m_listener.IsListening)
				{
					try
					{
						serve(m_listener.GetContext());
					}
					catch (Exception)
					{
					}
				}
			}) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			m_listener.Close();
		}

		private void serve(HttpListenerContext context)
		{
			Func<string, string> header = name => Uri.UnescapeDataString(context.Request.Headers[name] ?? "");
			Dictionary<string, string> answer = new Dictionary<string, string>();
			MemoryStream input = new MemoryStream();
			context.Request.InputStream.CopyTo(input);
			byte[] body;
			int code = 0;
			try
			{
				body = handle(header("DMSMethod"), header, input.ToArray(), answer);
			}
			catch (Exception e)
			{
				code = e is Refusal ? ((Refusal)e).Code : InvalidRequest;
				answer["Message"] = e.Message;
				body = Encoding.UTF8.GetBytes("<data/>");
			}
			answer["ResponseCode"] = code.ToString();
			foreach (KeyValuePair<string, string> pair in answer)
				context.Response.Headers.Add("DMS" + pair.Key, Uri.EscapeDataString(pair.Value));
			context.Response.OutputStream.Write(body);
			context.Response.Close();
		}

		private byte[] handle(string method, Func<string, string> header, byte[] input, Dictionary<string, string> answer)
		{
			if (method != "LogonUser" && method != "GetArchiveList" && method != "GetIconBitmap" && !m_sessions.Contains(header("DMSSessionID")))
				throw new Refusal(AccessDenied, "No valid session");
			List<DmsNode> nodes;
			if (!m_archives.TryGetValue(header("DMSArcName"), out nodes))
				m_archives[header("DMSArcName")] = nodes = new List<DmsNode>();
			XmlDocument result = new XmlDocument();
			XmlNode data = result.AppendChild(result.CreateElement("data"));
			switch (method)
			{
				case "LogonUser":
					XmlNode user = select("users/userinfo", n => n["username"].InnerText == header("DMSUserName"));
					if (user == null || user["password"].InnerText != header("DMSPassword"))
						throw new Refusal(AccessDenied, "Wrong user name or password");
					answer["SessionID"] = Guid.NewGuid().ToString();
					answer["UserID"] = user["userid"].InnerText;
					m_sessions.Add(answer["SessionID"]);
					break;
				case "GetArchiveList":
					XmlNode arclist = data.AppendChild(result.CreateElement("arclist"));
					foreach (XmlNode archive in m_data.SelectNodes("dms/arclist/archive"))
						if ((header("DMSGlobalView") == "1" || archive["isonline"].InnerText == "1") && (header("DMSStorageName") == "" || header("DMSStorageName") == archive["storage"].InnerText))
							arclist.AppendChild(result.ImportNode(archive, true));
					break;
				case "CreateStructure":
				case "LookupIndex":
					int targetID = 0;
					foreach (string part in header("DMSArcPath").Split(header("DMSDelimiter")))
					{
						DmsNode next = nodes.Find(n => n.ParentID == targetID && n.Type == 1 && n.Short == part);
						if (next == null && method == "LookupIndex")
							throw new Refusal(NotFound, "No folder " + part);
						if (next == null)
							nodes.Add(next = new DmsNode { ID = ++m_lastID, ParentID = targetID, Type = 1, Short = part });
						targetID = next.ID;
					}
					answer["TargetID"] = targetID.ToString();
					break;
				case "GetArcPath":
					List<string> shorts = new List<string>();
					for (DmsNode node = find(nodes, header("DMSObjectID")); node != null; node = nodes.Find(n => n.ID == node.ParentID))
						shorts.Insert(0, node.Short);
					answer["ArcPath"] = string.Join(header("DMSDelimiter"), shorts);
					answer["Delimiter"] = header("DMSDelimiter");
					break;
				case "EnumChildren":
				case "Query":
					int type = header("DMSTypeFilter") == "Documents" ? 2 : header("DMSTypeFilter") == "Elements" ? 1 : 0;
					bool query = method == "Query", documentInfo = query && header("DMSQueryFlags") == "1";
					XmlNode objects = data.AppendChild(result.CreateElement("object"));
					foreach (DmsNode node in nodes.FindAll(n => query ? n.ID.ToString() == header("DMSObjectID") || n.GUID.ToString() == header("DMSObjectID") : n.ParentID.ToString() == header("DMSParentID") && (type == 0 || n.Type == type)))
					{
						XmlNode entry = objects.AppendChild(result.CreateElement("entry"));
						add(entry, "childcount", nodes.Count(n => n.ParentID == node.ID));
						add(entry, "objectid", node.ID);
						add(entry, "short", node.Short);
						add(entry, "type", node.Type);
						if (!query || documentInfo && node.Type == 2)
							add(entry, "documentid", node.DocumentID);
						if (documentInfo && node.Type == 2)
							add(entry, "filename", m_files[node.FileGuid].Key);
						if (query)
						{
							add(entry, "guid", node.GUID);
							add(entry, "parentid", node.ParentID);
							add(entry, "workflowid", node.WorkflowID);
						}
					}
					break;
				case "DeleteObject":
					delete(nodes, find(nodes, header("DMSObjectID")));
					break;
				case "UploadFile":
					Guid fileGuid = Guid.NewGuid();
					m_files[fileGuid] = new KeyValuePair<string, byte[]>(header("DMSFileName"), input);
					answer["FileGuid"] = fileGuid.ToString();
					break;
				case "ExtendedMethod":
					if (header("DMSExtendedMethod") != "HoneywellDMS.GetCategoryXml")
						goto case "CheckIn";
					XmlNode requestNode = load(input);
					XmlNode category = select("categories/category", n => n.Attributes["schema"].Value == requestNode["schemaname"].InnerText && n.Attributes["language"].Value == requestNode["language"].InnerText);
					data.AppendChild(result.ImportNode(category ?? throw new Refusal(NotFound, "No such category"), true));
					break;
				case "CheckIn":
					XmlNode objectNode = load(input);
					Guid uploaded = Guid.Parse(objectNode["fileguid"].InnerText);
					if (!m_files.ContainsKey(uploaded))
						throw new Refusal(NotFound, "No uploaded file " + uploaded);
					DmsNode document = new DmsNode { ID = ++m_lastID, DocumentID = ++m_lastID, Type = 2, FileGuid = uploaded, Short = m_files[uploaded].Key };
					document.ParentID = int.Parse(objectNode["parentid"].InnerText);
					document.WorkflowID = int.Parse(objectNode["workflowid"].InnerText);
					nodes.Add(document);
					answer["ObjectID"] = document.ID.ToString();
					answer["DocumentID"] = document.DocumentID.ToString();
					answer["ObjectGUID"] = document.GUID.ToString();
					answer["WorkflowID"] = document.WorkflowID.ToString();
					break;
				case "GetDocument":
				case "GetDocumentThumbnail":
					DmsNode file = find(nodes, header("DMSObjectID"));
					if (file.Type != 2 || file.DocumentID.ToString() != header("DMSDocumentID"))
						throw new Refusal(NotFound, "No document " + header("DMSDocumentID"));
					if (method == "GetDocument" && header("DMSThumbnail") != "1")
					{
						answer["Extension"] = Path.GetExtension(m_files[file.FileGuid].Key);
						return m_files[file.FileGuid].Value;
					}
					answer["Extension"] = ".bmp";
					return bitmap(int.Parse(header("DMSThumbnailWidth")), int.Parse(header("DMSThumbnailHeight")));
				case "GetIconBitmap":
					return bitmap(32, 32);
				case "GetMaskNames":
					data.AppendChild(result.ImportNode(m_data.SelectSingleNode("dms/masklist"), true));
					break;
				case "GetMaskInfo":
					XmlNode mask = select("masklist/maskinfo", n => n["number"].InnerText == header("DMSMaskID"));
					data.AppendChild(result.ImportNode(mask ?? throw new Refusal(NotFound, "No such mask"), true));
					break;
				case "GetUserInfo":
					bool byName = header("DMSUserName") != "";
					XmlNode userinfo = select("users/userinfo", n => byName ? n["username"].InnerText == header("DMSUserName") : n["userid"].InnerText == header("DMSUserID"));
					data.AppendChild(result.ImportNode(userinfo ?? throw new Refusal(NotFound, "No such user"), true));
					break;
				default:
					throw new Refusal(InvalidRequest, "Unknown method " + method);
			}
			return Encoding.UTF8.GetBytes(result.OuterXml);
		}

		private XmlNode select(string path, Func<XmlNode, bool> match)
		{
			return m_data.SelectNodes("dms/" + path).Cast<XmlNode>().FirstOrDefault(match);
		}

		private static XmlNode load(byte[] input)
		{
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.Load(new MemoryStream(input));
			return xmlDocument.DocumentElement;
		}

		private static DmsNode find(List<DmsNode> nodes, string id)
		{
			return nodes.Find(n => n.ID.ToString() == id) ?? throw new Refusal(NotFound, "No object " + id);
		}

		private static void delete(List<DmsNode> nodes, DmsNode node)
		{
			nodes.Remove(node);
			foreach (DmsNode child in nodes.FindAll(n => n.ParentID == node.ID))
				delete(nodes, child);
		}

		private static void add(XmlNode parent, string name, object value)
		{
			parent.AppendChild(parent.OwnerDocument.CreateElement(name)).InnerText = value.ToString();
		}

		private static byte[] bitmap(int width, int height)
		{
			int row = (width * 3 + 3) & ~3;
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write((short)0x4d42);
			foreach (int value in new[] { 54 + row * height, 0, 54, 40, width, height, 0x180001, 0, row * height, 2835, 2835, 0, 0 })
				writer.Write(value);
			writer.Write(Enumerable.Repeat((byte)255, row * height).ToArray());
			return stream.ToArray();
		}
	}
}
