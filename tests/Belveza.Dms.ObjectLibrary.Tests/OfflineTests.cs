/*
 * Tests that need no server: a word id added twice is kept once, in first-seen order. A logon to a
 * port just found free reports Exception, or throws once ThrowExceptions is set.
 */
using System;
using Belveza.DMS.ObjectLibrary;
using Xunit;

namespace Belveza.Dms.ObjectLibrary.Tests
{
	public class OfflineTests
	{
		[Fact]
		public void AddWordIdKeepsEachIdOnce()
		{
			DocInfo docInfo = new DocInfo();
			docInfo.AddWordId(7);
			docInfo.AddWordId(3);
			docInfo.AddWordId(7);
			Assert.Equal(new[] { 7, 3 }, docInfo.WordIDs);
		}

		[Fact]
		public void LogonWithoutServerAnswersExceptionOrThrows()
		{
			DmsConnection connection = new DmsConnection("localhost", ServerFixture.FreePort(), "Main");
			Assert.Equal(DmsResponseCodes.Exception, connection.LogonUser("admin", "secret"));
			connection.ThrowExceptions = true;
			Assert.ThrowsAny<Exception>(() => connection.LogonUser("admin", "secret"));
		}
	}
}
