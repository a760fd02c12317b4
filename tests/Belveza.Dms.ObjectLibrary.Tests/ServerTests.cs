/*
 * Runs the library against the server shared through ServerFixture. xUnit builds a new class
 * instance for each test, so every test logs on anew and gets its own cache and letter file.
 * Folders, documents and uploads persist in the shared server, so each test uses its own folder
 * names to keep counts undisturbed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Belveza.DMS.ObjectLibrary;
using Belveza.DMS.ObjectLibrary.Security;
using Xunit;

namespace Belveza.Dms.ObjectLibrary.Tests
{
	public class ServerTests : IClassFixture<ServerFixture>
	{
		private int m_port;
		private DmsConnection m_connection;
		/// <summary>
		/// A fresh temp directory per test instance, so tests never write to the same file.
		/// </summary>
		private string m_file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "letter.txt");

		public ServerTests(ServerFixture fixture)
		{
			m_port = fixture.Port;
			m_connection = new DmsConnection("localhost", m_port, "Main");
			m_connection.CachePath = Directory.CreateTempSubdirectory().FullName;
			Assert.Equal(DmsResponseCodes.NoError, m_connection.LogonUser("admin", "secret"));
			// The text has non-ASCII characters, so the later byte comparison checks that the
			// content survives the round trip unchanged.
			File.WriteAllText(m_file, "Dear DMS, ¿qué tal?");
		}

		/// <summary>
		/// Creates or reuses the folder and checks the letter into it with workflow 4. CheckIn must
		/// return nonzero and fill in the document's ids, which later asserts read.
		/// </summary>
		private DmsDocument checkIn(string folder, string transferMethod)
		{
			DmsDocument document = new DmsDocument();
			document.ParentID = m_connection.CreateStructure(folder);
			document.WorkflowID = 4;
			Assert.NotEqual(0, m_connection.CheckIn(document, m_file, transferMethod));
			return document;
		}

		[Fact]
		public void LogonRefusesWrongPasswordAndCallsBeforeLogon()
		{
			DmsConnection connection = new DmsConnection("localhost", m_port, "Main");
			// Without a session the server refuses this call, and CreateStructure reports the
			// refusal as 0.
			Assert.Equal(0, connection.CreateStructure("Refused"));
			Assert.Equal(DmsResponseCodes.AccessDenied, connection.LogonUser("admin", "wrong"));
			Assert.Equal(0, connection.CreateStructure("Refused"));
			int userID = 0;
			// The ref overload hands back the user id the server sent, which is 2 for clerk.
			Assert.Equal(DmsResponseCodes.NoError, connection.LogonUser("clerk", "letmein", ref userID));
			Assert.Equal(2, userID);
		}

		[Fact]
		public void ArchiveAndStorageNames()
		{
			// Without arguments only online archives are listed; naming a storage narrows the list
			// to that storage's archives.
			Assert.Equal(new[] { "Main", "Scans" }, m_connection.GetArchiveNames().Select(arcName => arcName.Name));
			Assert.Equal(new[] { "Scans" }, m_connection.GetArchiveNames("Secondary").Select(arcName => arcName.Name));
			// With true as the second argument, offline archives are included too; the second
			// archive in Secondary is expected to be offline.
			Assert.False(m_connection.GetArchiveNames("Secondary", true)[1].IsOnline);
			Assert.Equal(new[] { "Primary", "Secondary" }, m_connection.GetStorageNames());
		}

		[Fact]
		public void CreateStructureLookupIndexAndArcPathAgree()
		{
			// The umlaut and ampersand check that path headers survive escaping in both
			// directions.
			string path = string.Join(m_connection.Delimiter, "Customers", "Ärger & Co");
			int id = m_connection.CreateStructure(path);
			Assert.NotEqual(0, id);
			// A second CreateStructure on the same path finds the existing folders instead of
			// adding duplicates.
			Assert.Equal(id, m_connection.CreateStructure(path));
			Assert.Equal(id, m_connection.LookupIndex(path));
			Assert.Equal(path, m_connection.GetArcPath(id));
			// An unknown folder makes LookupIndex return 0.
			Assert.Equal(0, m_connection.LookupIndex("Customers", "Nobody"));
		}

		[Fact]
		public void CheckedInFileComesBackIntoCache()
		{
			Assert.NotEqual(Guid.Empty, m_connection.UploadFile(m_file));
			DmsDocument document = checkIn("Letters", "");
			// The returned path lies directly in CachePath and takes its extension from the stored
			// file name.
			string local = m_connection.GetDocument(document.ID, document.DocumentID);
			Assert.Equal(Path.Combine(m_connection.CachePath, Path.GetFileName(local)), local);
			Assert.Equal(".txt", Path.GetExtension(local));
			Assert.Equal(File.ReadAllBytes(m_file), File.ReadAllBytes(local));
			m_connection.CleanCache();
			Assert.Empty(Directory.GetFiles(m_connection.CachePath));
		}

		[Fact]
		public void EnumChildrenFiltersTransferredDocumentsAndElements()
		{
			// Inbox ends up holding one document and, after the next line, one folder: 2 children
			// unfiltered and 1 under each filter.
			DmsDocument document = checkIn("Inbox", "Scanner.Transfer");
			m_connection.CreateStructure("Inbox", "Done");
			Assert.Equal(2, m_connection.EnumChildren(document.ParentID).Count);
			DmsObjectTable documents = m_connection.EnumChildren(document.ParentID, DmsEnumTypeFilter.Documents);
			Assert.Equal(1, documents.Count);
			Assert.Equal("letter.txt", documents[0].Short);
			Assert.Equal(document.DocumentID, documents[0].DocumentID);
			DmsObjectTable elements = m_connection.EnumChildren(document.ParentID, DmsEnumTypeFilter.Elements);
			Assert.Equal(1, elements.Count);
			Assert.Equal("Done", elements[0].Short);
		}

		[Fact]
		public void DeleteObjectRemovesChildren()
		{
			int child = m_connection.CreateStructure("Trash", "Old");
			Assert.True(m_connection.DeleteObject(m_connection.LookupIndex("Trash")));
			// Deleting Trash also removed Old, so deleting Old again fails.
			Assert.False(m_connection.DeleteObject(child));
		}

		[Fact]
		public void GetObjectByIdAndGuid()
		{
			DmsDocument document = checkIn("Contracts", "");
			// Without DocumentInfo the answer carries no document id, so the query yields a plain
			// DmsObject.
			DmsObject plain = m_connection.GetObject(document.ID, DmsQueryFlags.None);
			Assert.IsType<DmsObject>(plain);
			Assert.Equal(document.GUID, plain.GUID);
			Assert.Equal(document.ParentID, plain.ParentID);
			Assert.Equal(4, plain.WorkflowID);
			// A lookup by GUID with DocumentInfo brings back the document id and file name, which
			// gives a DmsDocument.
			DmsDocument full = Assert.IsType<DmsDocument>(m_connection.GetObject(document.GUID, DmsQueryFlags.DocumentInfo));
			Assert.Equal(document.ID, full.ID);
			Assert.Equal(document.DocumentID, full.DocumentID);
			Assert.Equal("letter.txt", full.FileName);
			// An unknown GUID gives null rather than an exception.
			Assert.Null(m_connection.GetObject(Guid.NewGuid(), DmsQueryFlags.None));
		}

		[Fact]
		public void ThumbnailsAndIconAreBitmaps()
		{
			DmsDocument document = checkIn("Photos", "");
			MemoryStream stream = new MemoryStream();
			m_connection.GetDocumentThumbnail(document.ID, document.DocumentID, 40, 30, stream);
			// Rewind before reading the bitmap back, since writing left the position at the end.
			stream.Position = 0;
			Assert.Equal(new Size(40, 30), new Bitmap(stream).Size);
			// The thumbnail flag makes GetDocument save a 20 by 10 bitmap with a .bmp extension.
			string thumbnail = m_connection.GetDocument(document.ID, document.DocumentID, "thumbnail", true, 20, 10);
			Assert.Equal(".bmp", Path.GetExtension(thumbnail));
			Assert.Equal(new Size(20, 10), new Bitmap(thumbnail).Size);
			Assert.NotNull(m_connection.GetIconBitmap());
		}

		[Fact]
		public void MasksByNameAndNumber()
		{
			Assert.Equal(2, m_connection.GetMaskNames().Rows.Count);
			// Lowercase invoice still finds the mask named Invoice, so the name lookup is expected
			// to ignore case.
			DmsMask mask = m_connection.GetMaskInfo(m_connection.LookupMaskName("invoice"));
			Assert.Equal("Invoice", mask.Name);
			Assert.Equal(new[] { "Number", "Date" }, mask.MaskLines.Select(maskLine => maskLine.Name));
			Assert.Equal(20, mask.MaskLines[0].Max);
			// An unknown name gives -1, and an unknown mask number gives null.
			Assert.Equal(-1, m_connection.LookupMaskName("Receipt"));
			Assert.Null(m_connection.GetMaskInfo(99));
		}

		[Fact]
		public void UserInfoByNameAndId()
		{
			DmsUser admin = m_connection.GetUserInfo("admin");
			Assert.Equal(1, admin.UserID);
			// Sequence equality is used, so the order of the entries matters here.
			Assert.Equal(new[] { "CanDelete", "CanScan" }, admin.Properties);
			Assert.Equal(new[] { "Administrators", "Staff" }, admin.Groups.Select(group => group.GroupName));
			DmsUser clerk = m_connection.GetUserInfo(2);
			Assert.Equal("clerk", clerk.UserName);
			Assert.Equal(7, clerk.Groups[0].Rights);
		}

		[Fact]
		public void CategoryXmlInEachLanguage()
		{
			Assert.Equal("Invoice number", m_connection.GetCategoryXml("Invoice", "en").SelectSingleNode("category/field[@name='Number']").InnerText);
			Assert.Equal("Rechnungsnummer", m_connection.GetCategoryXml("Invoice", "de").SelectSingleNode("category/field[@name='Number']").InnerText);
			// Assert.Throws needs the exact Exception type, not a subclass.
			Assert.Throws<Exception>(() => m_connection.GetCategoryXml("Payslip", "en"));
		}
	}
}
