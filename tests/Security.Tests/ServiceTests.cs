/*
 * Exercises the site's shared services against a live test database: site settings and their
 * built-in defaults, the in-memory ACL and element dictionaries with the online-visitor table,
 * error and librarian logging, stored parameters and XML files, full-text population, and uploaded
 * attachments. Each test first sets up through Site, and tests that change shared settings or the
 * Parameter_Site row put them back in a finally block so that later tests see the normal site
 * values. The attachment tests build a real HttpPostedFile by feeding a hand-made multipart POST
 * through HttpContext, with no web server running.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI.WebControls;
using CalvaZa.ACL;
using CalvaZa.Common;
using CalvaZa.Globals;
using CalvaZa.Log;
using CalvaZa.Role;
using Microsoft.VisualBasic;
using Xunit;

namespace Security.Tests
{
	public class SiteSettingsTests
	{
		[Fact]
		public void SettingsComeFromTheSiteRowOrBuiltInDefaults()
		{
			Site.Start();
			try
			{
				// Once the site row is gone, SiteInfo.Init has nothing to read, so every setting
				// falls back to its built-in default.
				Site.Exec("DELETE FROM Parameter_Site");
				SiteInfo.Init();
				Assert.Equal("000", SiteInfo.DptCode);
				Assert.Equal("学院图书馆", SiteInfo.DptName);
				Assert.Equal("", SiteInfo.MilinsConnectionString);
				Assert.Contains(DateTime.Now.Year.ToString(), SiteInfo.Copyright);
			}
			finally
			{
				// The row is rewritten and Init reloaded even when an assertion above fails, so
				// the defaults never leak into other tests.
				Site.WriteSiteRow(false);
				SiteInfo.Init();
			}
			Assert.Equal("101", SiteInfo.DptCode);
			Assert.Equal("测试图书馆", SiteInfo.DptName);
			Assert.Equal(Site.Catalog("Milins"), SiteInfo.MilinsConnectionString);
			Assert.Equal(Site.Db, SiteInfo.dbConnection);

			// Constructing a Guest records a visit, and that alone raises the site's visit counter
			// by exactly one.
			int before = SiteInfo.ReadVistiNumber();
			new Guest("10.10.0.1", "Firefox", "");
			Assert.Equal(before + 1, SiteInfo.ReadVistiNumber());
		}
	}

	public class GlobalDataTests
	{
		[Fact]
		public void AclAndElementDictionariesAndOnlineVisitors()
		{
			ProjectAclItem item = ProjectAclTests.NewItem(2, 2, 2, 0, 0, 0);
			Site.Exec("INSERT INTO Element(Title) VALUES('自定义资源')");
			int element = Convert.ToInt32(Site.Scalar("SELECT MAX(ID) FROM Element"));
			// GlobalData is built after the ACL item and the element row exist, so its
			// dictionaries are filled from the current tables and include both.
			GlobalData global = new GlobalData();
			Assert.Equal(item.ID, global.PrivilegeGroupResourceAclDictionary["2-" + item.ProjectID].ID);
			Assert.Equal("Page", global.Element_Tag[SysInfos.Para_SiteResource_Page]);
			// A user-defined element gets its tag and table name from its ID; an element with ID
			// 42 would map to "udfe_42" and "Element_Udf_42".
			Assert.Equal("udfe_" + element, global.Element_Tag[element]);
			Assert.Equal("Element_Udf_" + element, global.Element_Table[element]);
			Assert.Equal("自定义资源", global.Element_Caption[element]);

			Guest guest = new Guest("10.11.0.1", "Firefox", "");
			Assert.True(global.AddUser(guest));
			// A visitor who is not signed in is listed under "访客#" followed by the visit ID
			// instead of an account.
			Assert.Equal("访客#" + guest.ID, global.OnlineUsers[guest.ID].Account);
			Assert.True(global.RemoveUser(guest));
			Assert.False(global.OnlineUsers.ContainsKey(guest.ID));
		}

		[Fact]
		public void SetUserChangesAKnownVisitOnlyForASignedInUser()
		{
			Site.Start();
			GlobalData global = new GlobalData();
			Guest guest = new Guest("10.11.0.2", "Firefox", "");
			guest.ArriveTime = DateTime.Now.AddHours(-1);
			global.AddUser(guest);
			// Before sign-in the guest has no UserID, so the entry keeps ID 0 and the guest's own
			// arrive time.
			Assert.True(global.SetUser(guest));
			Assert.Equal(0, global.OnlineUsers[guest.ID].ID);
			Assert.Equal(guest.ArriveTime, global.OnlineUsers[guest.ID].ArriveTime);

			User user = Site.NewUser();
			guest.UserID = user.UserID;
			Assert.True(global.SetUser(guest));
			Assert.Equal(user.UserID, global.OnlineUsers[guest.ID].ID);
			Assert.Equal(user.Account, global.OnlineUsers[guest.ID].Account);
			// Once a UserID is set, the entry takes the user's ID and account and gets a fresh
			// arrive time, which is later than the guest's time of an hour ago.
			Assert.True(global.OnlineUsers[guest.ID].ArriveTime > guest.ArriveTime);

			Guest unknown = new Guest("10.11.0.3", "Firefox", "");
			// A guest that was never added still succeeds and gets an entry named after its visit.
			Assert.True(global.SetUser(unknown));
			Assert.Equal("访客#" + unknown.ID, global.OnlineUsers[unknown.ID].Name);
		}
	}

	public class LogTests
	{
		/// <summary>
		/// The exception is actually thrown and caught so that it carries a stack trace, like the
		/// errors the logger handles in real use.
		/// </summary>
		static Exception Thrown(string message)
		{
			try { throw new InvalidOperationException(message); }
			catch (Exception e) { return e; }
		}

		/// <summary>The log file decoded in one piece: Mono's GB18030 decoder loses a character
		/// split across StreamReader's buffer, so File.ReadAllText may miss a line that is there.</summary>
		static string LogText()
		{
			return Encoding.GetEncoding("GB18030").GetString(File.ReadAllBytes(Site.LogFile));
		}

		[Fact]
		public void ErrorsGoToTheLogFileOrToTheTableWhichIsCleared()
		{
			Site.Start();
			// Database logging is off at this point, so the entry goes to the log file together
			// with the custom description.
			ErrorProcessor.sfWriteErrorLog(Thrown("磁盘已满"), "自定义");
			string text = LogText();
			Assert.Contains("异常信息：磁盘已满 自定义错误描述：自定义", text);

			ErrorProcessor.sqlConnectionString = Site.Db;
			ErrorProcessor.blnWriteLogToDB = true;
			try
			{
				// With blnWriteLogToDB on, the entry becomes a row in Log_Error and is not written
				// to the file.
				ErrorProcessor.sfWriteErrorLog(Thrown("数据库日志"), "");
				Assert.Equal(1, Site.Scalar("SELECT COUNT(ID) FROM Log_Error WHERE Description LIKE '%数据库日志%'"));
				// Limits are read as dates: only the row before 2024-06-01 goes, and none before 0:30 that day.
				foreach (DateTime old in new[] { new DateTime(2024, 5, 31, 23, 0, 0), new DateTime(2024, 6, 1, 1, 0, 0) })
					Site.Exec("INSERT INTO Log_Error(ErrorTime,Description) VALUES(@t,'旧')", new SqlParameter("@t", old));
				// Each limit leaves 2 of the 3 rows: the first removes the 23:00 row, and the
				// second, read only as its date, deletes nothing more.
				foreach (string limit in new[] { "20240601", "2024/6/1 0:30" })
				{
					Assert.True(ErrorProcessor.sfClearErrorLog(limit));
					Assert.Equal(2, Site.Scalar("SELECT COUNT(ID) FROM Log_Error"));
				}
				// A limit of yesterday removes both 2024 rows and keeps today's row, so 1 row is
				// left.
				Assert.True(ErrorProcessor.sfClearErrorLog(DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd")));
				Assert.Equal(1, Site.Scalar("SELECT COUNT(ID) FROM Log_Error"));
				// An empty limit clears the whole table.
				Assert.True(ErrorProcessor.sfClearErrorLog(""));
				Assert.Equal(0, Site.Scalar("SELECT COUNT(ID) FROM Log_Error"));
			}
			finally
			{
				// The flag is static, so it is switched off again here or the next test would log
				// to the database.
				ErrorProcessor.blnWriteLogToDB = false;
			}
		}

		[Fact]
		public void AFailedDatabaseWriteSwitchesTheLogToTheFile()
		{
			Site.Start();
			// The catalog does not exist and ConnectRetryCount=0 turns off SqlClient's connection
			// retries, so the write fails right away.
			ErrorProcessor.sqlConnectionString = Site.Catalog("NoSuchCatalog") + ";ConnectRetryCount=0";
			ErrorProcessor.blnWriteLogToDB = true;
			ErrorProcessor.sfWriteErrorLog(Thrown("无法写入"), "");
			// After the failed insert the logger turns database logging off and writes the entry,
			// with the connection error that names the catalog, to the file.
			Assert.False(ErrorProcessor.blnWriteLogToDB);
			Assert.Contains("NoSuchCatalog", LogText());
		}

		[Fact]
		public void LibrarianOperationIsLogged()
		{
			User user = Site.NewUser();
			Assert.True(LogWriter.WriteLogOfLibrarianOperation(user, SysInfos.Para_Librarian_Opration_Login, "备注"));
			Assert.Equal(1, Site.Scalar("SELECT COUNT(ID) FROM Log_Librarian WHERE Account=@a AND Operation='登录' AND Memo='备注'", new SqlParameter("@a", user.Account)));
			DateTime logged = (DateTime)Site.Scalar("SELECT OperateTime FROM Log_Librarian WHERE Account=@a", new SqlParameter("@a", user.Account));
			// The operation time is set when the row is written, so it falls within a minute of
			// now.
			Assert.InRange(logged, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
		}
	}

	public class StoredDataTests
	{
		[Fact]
		public void ParametersAreWrittenRewrittenAndRead()
		{
			Site.Start();
			ParaProcessor parameters = new ParaProcessor();
			string key = Site.Unique("key");
			Assert.False(parameters.HasParameterByKey(key));
			Assert.Equal("", parameters.ReadParameter(key));
			// WriteParameter returns an empty string on success and an error text otherwise.
			Assert.Equal("", parameters.WriteParameter(key, "一"));
			Assert.True(parameters.HasParameterByKey(key));
			Assert.Equal("", parameters.WriteParameter(key, "二"));
			Assert.Equal("二", parameters.ReadParameter(key));
			// Writing the key a second time updates its row and does not add another one.
			Assert.Equal(1, Site.Scalar("SELECT COUNT(ID) FROM Parameter_udf WHERE ParaKey=@k", new SqlParameter("@k", key)));
			// WithSetting points the connection setting at Site.Dead only for this call, and the
			// failed write shows up as a non-empty message.
			Site.WithSetting("ConnectionString", Site.Dead, () => Assert.NotEqual("", parameters.WriteParameter(key, "三")));
		}

		[Fact]
		public void XmlFilesAreWrittenRewrittenReadTimedAndDeleted()
		{
			Site.Start();
			string name = Site.Unique("file") + ".xml";
			Assert.True(XmlProcessor.ExecWriteXmlToDatabase(name, SysInfos.Empty_Xml_Record));
			Assert.Equal(SysInfos.Empty_Xml_Record, XmlProcessor.ExecReadXmlFromDatabase(name));
			DateTime first = XmlProcessor.ExecGetXmlModifiedTime(name);
			// The pause makes the rewrite's modified time strictly later than the first one.
			Thread.Sleep(50);
			Assert.True(XmlProcessor.ExecWriteXmlToDatabase(name, "<Record>中文</Record>"));
			Assert.Equal("<Record>中文</Record>", XmlProcessor.ExecReadXmlFromDatabase(name));
			// A rewrite replaces the content and moves the modified time forward, yet the file
			// keeps a single row.
			Assert.True(XmlProcessor.ExecGetXmlModifiedTime(name) > first);
			Assert.Equal(1, Site.Scalar("SELECT COUNT(ID) FROM XmlFile WHERE FileName=@f", new SqlParameter("@f", name)));
			Assert.True(XmlProcessor.ExecDeleteXmlFromDatabase(name));
			// Reading a deleted file gives an empty string, not an error.
			Assert.Equal("", XmlProcessor.ExecReadXmlFromDatabase(name));
		}

		[Fact]
		public void FullTextPopulationStartsOnlyForAnExistingTable()
		{
			Site.Start();
			Assert.True(SqlFullText.ExecStartFull(Site.Db, "XmlFile"));
			Assert.True(SqlFullText.ExecStartIncremental(Site.Db, "XmlFile"));
			// An unknown table makes the call return false.
			Assert.False(SqlFullText.ExecStartFull(Site.Db, "NoSuchTable"));
		}
	}

	public class AttachmentTests
	{
		/// <summary>A POST as the web server hands it to ASP.NET, with its whole body preloaded.</summary>
		sealed class PostRequest : HttpWorkerRequest
		{
			readonly byte[] body;
			readonly string contentType;
			public PostRequest(byte[] body, string contentType) { this.body = body; this.contentType = contentType; }
			public override string GetKnownRequestHeader(int index)
			{
				// Only content type and length are answered, since those are the headers the
				// multipart parser needs; any other header is reported as absent.
				if (index == HeaderContentType) return contentType;
				if (index == HeaderContentLength) return body.Length.ToString();
				return null;
			}
			public override byte[] GetPreloadedEntityBody() { return body; }
			public override bool IsEntireEntityBodyIsPreloaded() { return true; }
			public override int GetTotalEntityBodyLength() { return body.Length; }
			/// <summary>
			/// IsEntireEntityBodyIsPreloaded reports the whole body as preloaded, so there is never
			/// more to read and this returns 0.
			/// </summary>
			public override int ReadEntityBody(byte[] buffer, int size) { return 0; }
			public override string GetHttpVerbName() { return "POST"; }
			public override string GetHttpVersion() { return "HTTP/1.1"; }
			public override string GetUriPath() { return "/upload.aspx"; }
			public override string GetRawUrl() { return "/upload.aspx"; }
			public override string GetQueryString() { return ""; }
			public override string GetLocalAddress() { return "127.0.0.1"; }
			public override int GetLocalPort() { return 80; }
			public override string GetRemoteAddress() { return "127.0.0.1"; }
			public override int GetRemotePort() { return 50000; }
			public override void EndOfRequest() { }
			public override void FlushResponse(bool finalFlush) { }
			public override void SendKnownResponseHeader(int index, string value) { }
			public override void SendUnknownResponseHeader(string name, string value) { }
			public override void SendResponseFromFile(string filename, long offset, long length) { }
			public override void SendResponseFromFile(IntPtr handle, long offset, long length) { }
			public override void SendResponseFromMemory(byte[] data, int length) { }
			public override void SendStatus(int statusCode, string statusDescription) { }
		}

		static HttpPostedFile Post(string fileName, string content)
		{
			// A random boundary can't occur in the file content, so the parser finds exactly one
			// part.
			string boundary = "----" + Guid.NewGuid().ToString("N");
			string body = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"upload\"; filename=\"" + fileName +
				"\"\r\nContent-Type: text/plain\r\n\r\n" + content + "\r\n--" + boundary + "--\r\n";
			// Building the HttpContext from the worker request lets Request.Files parse the body
			// as ASP.NET does for a real upload.
			HttpContext context = new HttpContext(new PostRequest(Encoding.UTF8.GetBytes(body), "multipart/form-data; boundary=" + boundary));
			return context.Request.Files["upload"];
		}

		[Fact]
		public void AttachmentIsStoredListedBoundAndDeleted()
		{
			Site.Start();
			// The host ID stays between 0 and 99,999,999, so host + 1 never overflows and each run
			// is unlikely to reuse another run's host.
			int host = (int)(DateTime.Now.Ticks % 100000000);
			HttpPostedFile file = Post("report.txt", "hello");
			int id = AccessoriesProcessor.ExecAddAccessories(ref file, Site.Db, host, "News", 7);
			Assert.True(id > 0);
			Accessories stored = new Accessories(id, Site.Db);
			Assert.Equal("report.txt", stored.FileName);
			// "hello" is 5 bytes, which is the size stored for it.
			Assert.Equal(5, stored.FileSize);
			Assert.Equal(".txt", stored.Extension);
			Assert.Equal("text/plain", stored.MIME);
			Assert.Equal(7, stored.UserID);
			Assert.Equal(Encoding.ASCII.GetBytes("hello"), stored.FileContent);
			Assert.Equal(1, AccessoriesProcessor.ExecGetCollectionOfAccessories("News", host, Site.Db).Count);

			// An ID list with SQL appended is refused and binds nothing; the next line shows the
			// item is still free to bind.
			Assert.False(AccessoriesProcessor.ExecBindAccessoriesAndHost(host + 1, "Doc", id + ";DELETE FROM Role_User", Site.Db));
			Assert.True(AccessoriesProcessor.ExecBindAccessoriesAndHost(host + 1, "Doc", id.ToString(), Site.Db));
			Assert.Equal(0, AccessoriesProcessor.ExecGetCollectionOfAccessories("News", host, Site.Db).Count);
			Collection moved = AccessoriesProcessor.ExecGetCollectionOfAccessories("Doc", host + 1, Site.Db);
			// The list is a Visual Basic Collection, which is 1-based, so index 1 is its first
			// item.
			Assert.Equal(id, ((Accessories)moved[1]).ItemID);
			Assert.True(AccessoriesProcessor.ExecDeleteAccessoriesByHostID(host + 1, "Doc", Site.Db));
			// Loading a deleted attachment gives an item with ItemID 0.
			Assert.Equal(0, new Accessories(id, Site.Db).ItemID);
		}

		[Fact]
		public void NoHostOrNoFileIsRefusedAndAnItemIsDeletedById()
		{
			Site.Start();
			HttpPostedFile file = Post("a.txt", "x");
			// A host ID of -1 refuses the upload and returns -1 before anything is stored.
			Assert.Equal(-1, AccessoriesProcessor.ExecAddAccessories(ref file, Site.Db, -1, "News", 7));
			FileUpload empty = new FileUpload();
			// A FileUpload that holds no file returns -4.
			Assert.Equal(-4, AccessoriesProcessor.ExecAddAccessories(ref empty, Site.Db, 1, "News", 7));
			int id = AccessoriesProcessor.ExecAddAccessories(ref file, Site.Db, 1, "News", 7);
			Assert.True(AccessoriesProcessor.ExecDeleteFileByItemID(id, Site.Db));
			Assert.Equal(0, new Accessories(id, Site.Db).ItemID);
		}
	}
}
