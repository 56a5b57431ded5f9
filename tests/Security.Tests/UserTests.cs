/*
 * Drives the user side of the site against the test database: guest visits and their service
 * minutes, registration, sign-in checks, sign-out, profiles with extra items, reader cards,
 * password reset, photos, visit totals, users imported from the teaching system, and reader
 * lookup. Most tests start from a user made by Site.NewUser and reload it through a fresh User or
 * Guest, to show the changes reached the database. A test that turns on check-code verification
 * puts the site row back in a finally block.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using CalvaZa.ACL;
using CalvaZa.Common;
using CalvaZa.Globals;
using CalvaZa.Role;
using Xunit;

namespace Security.Tests
{
	public class GuestTests
	{
		[Fact]
		public void AVisitIsRecordedLoadedAndReleasedWithItsMinutes()
		{
			Site.Start();
			Guest guest = new Guest("10.2.0.1", "Firefox", "");
			Assert.True(guest.ID > 0);
			// Loading the visit by its ID gives back the IP and browser recorded when it was
			// created.
			Guest loaded = new Guest(guest.ID, "");
			Assert.Equal(guest.ID, loaded.ID);
			Assert.Equal("10.2.0.1", loaded.ClientIP);
			Assert.Equal("Firefox", loaded.Browser);
			// Each load gives its connection back: more loads than the pool holds all succeed.
			string smallPool = Site.Db + ";Max Pool Size=3;Connect Timeout=1";
			for (int i = 0; i < 5; i++) Assert.Equal("10.2.0.1", new Guest(guest.ID, smallPool).ClientIP);
			loaded.ArriveTime = DateTime.Now.AddMinutes(-5).AddSeconds(-10);
			// Release stores the visit length in whole minutes: 5 minutes 10 seconds is saved as
			// 5.
			loaded.Release("");
			Assert.Equal(5, Convert.ToInt32(Site.Scalar("SELECT ServiceTime FROM Log_VisitSite WHERE ID=@id", new SqlParameter("@id", (int)guest.ID))));
		}
	}

	public class UserTests
	{
		[Fact]
		public void RegisterStoresTheEncryptedPasswordAndRefusesAnExistingAccount()
		{
			User user = Site.NewUser("secret");
			Assert.True(user.UserID > 0);
			// The stored password is the encrypted form of the plain one, never the plain text.
			Assert.Equal(mySecurity.EncryptData("secret"), user.Password);
			Assert.Equal("10.1.1.1", user.RegistIP);
			User again = new User(0, "");
			// Registering an account that already exists fails, and the reason is left in
			// ErrorInfo.
			Assert.False(again.Register(user.Account, "x", "n", "10.1.1.1", ""));
			Assert.Equal(SysInfos.Error_User_AccountHasExist, again.ErrorInfo);
		}

		[Fact]
		public void LogInRefusesBlackListedIpUnknownAccountAndWrongPasswordThenMarksTheVisit()
		{
			User user = Site.NewUser("pw");
			BlackIpRanger black = new BlackIpRanger
			{
				HeaderIp = "10.9.9.1", HeaderIpNum = StrHelper.sfConvertIpIntoIntegerFormat("10.9.9.1"),
				TailIp = "10.9.9.9", TailIpNum = StrHelper.sfConvertIpIntoIntegerFormat("10.9.9.9")
			};
			Assert.True(black.Save());
			User visitor = new User(0, "");
			// The right account and password are still refused from a blacklisted IP, so the IP
			// check runs before the account is looked up.
			Assert.False(visitor.LogIn(user.Account, "pw", "10.9.9.5", ""));
			Assert.Equal(SysInfos.Error_User_IpInBlackList, visitor.ErrorInfo);
			Assert.True(visitor.IsDeniedIP);
			Assert.False(visitor.LogIn(Site.Unique("nobody"), "pw", "10.2.0.2", ""));
			Assert.Equal(SysInfos.Error_User_InvalidAccount, visitor.ErrorInfo);
			// IsDeniedIP is cleared again on the next attempt from an allowed IP.
			Assert.False(visitor.IsDeniedIP);
			Assert.False(visitor.LogIn(user.Account, "bad", "10.2.0.2", ""));
			Assert.Equal(SysInfos.Error_User_ErrorPassword, visitor.ErrorInfo);
			Assert.False(visitor.IsCertified);

			Guest guest = new Guest("10.2.0.2", "Firefox", "");
			visitor.GuestID = guest.ID;
			// With GuestID set, a successful sign-in links the guest's visit to the user.
			Assert.True(visitor.LogIn(user.Account, "pw", "10.2.0.2", ""));
			Assert.True(visitor.IsCertified);
			Assert.Equal(user.UserID, visitor.UserID);
			Assert.Equal(user.UserID, visitor.Guest.UserID);
			// The range is deleted so later sign-ins from that block are not refused.
			Assert.True(black.Delete());
		}

		[Fact]
		public void LogOutForgetsTheUser()
		{
			User user = Site.NewUser("pw");
			user.WriteExtreInfoItem("x", "1");
			Assert.True(user.Save(""));
			User visitor = new User(0, "");
			Assert.True(visitor.LogIn(user.Account, "pw", "10.2.0.3", ""));
			Assert.Equal("1", visitor.ReadExtreInfoItem("x"));
			visitor.LogOut("");
			// Signing out also drops the extra items that were loaded at sign-in.
			Assert.Equal("", visitor.ReadExtreInfoItem("x"));
			Assert.Equal(0, visitor.UserID);
			Assert.Equal("", visitor.Account);
			// After sign-out the object is back in privilege group 4 with no account.
			Assert.Equal(4, visitor.PrivilegeGroup);
			Assert.False(visitor.IsCertified);
		}

		[Fact]
		public void ProfileIsLoadedSavedWithExtraItemsAndUnregistered()
		{
			User user = Site.NewUser();
			User byId = new User(user.UserID, "");
			Assert.Equal(user.Account, byId.Account);
			byId.Name = "新名字";
			byId.WriteExtreInfoItem(SysInfos.Key_User_Signature, "<hi & bye>");
			byId.WriteExtreInfoItem("x", "1");
			// Writing a key twice keeps only the last value, which reads back as "2".
			byId.WriteExtreInfoItem("x", "2");
			Assert.True(byId.Save(""));
			// A second save with nothing changed still succeeds.
			Assert.True(byId.Save(""));

			User reread = new User(user.Account, true, "");
			Assert.Equal("新名字", reread.Name);
			// Markup characters in an extra item come back unchanged after save and reload.
			Assert.Equal("<hi & bye>", reread.ReadExtreInfoItem(SysInfos.Key_User_Signature));
			Assert.Equal("2", reread.ReadExtreInfoItem("x"));
			// A key that was never written reads as an empty string.
			Assert.Equal("", reread.ReadExtreInfoItem("none"));
			Assert.True(reread.UnRegister(""));
			Assert.Equal(0, new User(user.Account, true, "").UserID);
		}

		[Fact]
		public void ReaderCardIsAttachedByNameOrRefused()
		{
			string barcode = Circulation.AddReader("李四");
			User user = Site.NewUser();
			// A barcode given with a name other than its reader's is refused with the reader-name
			// error.
			Assert.False(user.AttachReaderID(barcode, "王五", "", ""));
			Assert.Equal(SysInfos.Error_User_FailToUpgradeForUsedReaderName, user.ErrorInfo);
			Assert.False(user.AttachReaderID(Site.Unique("none"), "李四", "", ""));
			Assert.Equal(SysInfos.Error_User_UnvalidReaderID, user.ErrorInfo);
			Assert.True(user.AttachReaderID(barcode, "李四", "", ""));
			// A successful attach is saved, so a fresh load by user ID shows the barcode.
			Assert.Equal(barcode, new User(user.UserID, "").ReaderID);
			Assert.Equal("李四", user.Reader.Name);

			User other = Site.NewUser();
			// A barcode already attached to one user is refused for any other user.
			Assert.False(other.AttachReaderID(barcode, "李四", "", ""));
			Assert.Equal(SysInfos.Error_User_FailToUpgradeForUsedReaderID, other.ErrorInfo);
		}

		[Fact]
		public void ReaderCardByCheckCodeRefusesAWrongCode()
		{
			string barcode = Circulation.AddReader("周七");
			User user = Site.NewUser();
			// Writing the site row with true turns check-code verification on, and Init has to run
			// again for SiteInfo to see it.
			Site.WriteSiteRow(true);
			SiteInfo.Init();
			try
			{
				Assert.True(SiteInfo.blnVerifyReaderByCheckCode);
				// With verification on, the right barcode and name still fail when the check code
				// is wrong.
				Assert.False(user.AttachReaderID(barcode, "周七", "wrong", ""));
				Assert.Equal(SysInfos.Error_User_FailToUpgradeForErrorCheckCode, user.ErrorInfo);
			}
			finally
			{
				Site.WriteSiteRow(false);
				SiteInfo.Init();
			}
		}

		[Fact]
		public void PasswordIsResetToAbcdOnlyWithTheRightAnswer()
		{
			User user = Site.NewUser("old");
			user.TipQuestion = "颜色?";
			// The tip answer is stored encrypted, so the plain answer given to ResetPassword is
			// checked against its encrypted form.
			user.TipAnswer = mySecurity.EncryptData("蓝");
			Assert.True(user.Save(""));
			User loaded = new User(user.UserID, "");
			Assert.False(loaded.ResetPassword("颜色?", "红", ""));
			Assert.Equal(SysInfos.Error_User_FailToResetPwdForErrorTipAnswer, loaded.ErrorInfo);
			Assert.True(loaded.ResetPassword("颜色?", "蓝", ""));
			// A right answer sets the password to "abcd", stored encrypted like any other
			// password.
			Assert.Equal(mySecurity.EncryptData("abcd"), new User(user.UserID, "").Password);
		}

		[Fact]
		public void PhotoIsStoredAsAScaledJpeg()
		{
			User user = Site.NewUser();
			using (Bitmap bitmap = new Bitmap(40, 20))
			{
				// A 40×20 bitmap scaled to height 10 keeps its 2:1 shape and becomes 20×10.
				Assert.True(user.WritePhoto(bitmap, 10, ""));
			}
			byte[] photo = user.ReadPhoto();
			// 0xFF 0xD8 is the JPEG start-of-image marker, so the photo is saved as JPEG whatever
			// the source format.
			Assert.Equal(0xFF, photo[0]);
			Assert.Equal(0xD8, photo[1]);
			using (Image image = Image.FromStream(new MemoryStream(photo)))
			{
				Assert.Equal(10, image.Height);
				Assert.Equal(20, image.Width);
			}
		}

		[Fact]
		public void VisitTimesAndServiceTimeSumTheUsersVisits()
		{
			User user = Site.NewUser("pw");
			for (int i = 0; i < 2; i++)
			{
				Guest guest = new Guest("10.3.0.1", "Firefox", "");
				User visitor = new User(0, "") { GuestID = guest.ID };
				Assert.True(visitor.LogIn(user.Account, "pw", "10.3.0.1", ""));
				// Each visit is backdated to 3 minutes 5 seconds, which Release stores as 3 whole
				// minutes.
				guest.ArriveTime = DateTime.Now.AddMinutes(-3).AddSeconds(-5);
				guest.Release("");
			}
			Assert.Equal(2, user.VisitTimes(""));
			// Two visits of 3 minutes each add up to 6; a user with no visits gets 0.
			Assert.Equal(6, user.ServiceTime(""));
			Assert.Equal(0, Site.NewUser().ServiceTime(""));
		}

		[Fact]
		public void ImportedUserIsReadFromTheTeachingSystemAndEntersTheOnlineTable()
		{
			Site.Start();
			// The ID is taken from the clock so that repeated runs insert new rows into the
			// teaching-system tables.
			int id = (int)(DateTime.Now.Ticks % 1000000000);
			string name = Site.Unique("t");
			string jx = AppConfig.UdfConfig["Jx001ConnectionString"];
			// The department uses the same ID, since the user row below points its deptId at it.
			SqlHelper.ExecuteNonQuery(jx, System.Data.CommandType.Text, "INSERT INTO dept(deptId,deptName) VALUES(@d,'教务处')", new SqlParameter("@d", id));
			SqlHelper.ExecuteNonQuery(jx, System.Data.CommandType.Text,
				"INSERT INTO workUser(userID,userName,truename,idNumber,myDuty,regIP,deptId) VALUES(@u,@n,'钱八','110','教员','10.4.0.1',@u)",
				new SqlParameter("@u", id), new SqlParameter("@n", name));

			UserImported imported = new UserImported(id);
			Assert.Equal(name, imported.userName);
			Assert.Equal("钱八", imported.trueName);
			Assert.Equal("教务处", imported.deptName);
			Assert.Equal(id, new UserImported(name).userID);
			// An unknown user name loads an object with userID 0.
			Assert.Equal(0, new UserImported(Site.Unique("none")).userID);
			// Rows without regTime fail their loads, and each load gives its connection back.
			SqlHelper.ExecuteNonQuery(jx, System.Data.CommandType.Text, "INSERT INTO workUser(userID,userName,regTime) VALUES(@u,@n,NULL)",
				new SqlParameter("@u", id + 1), new SqlParameter("@n", name + "x"));
			// Six failed loads run against a small pool, and a good load still works afterwards.
			Site.WithSetting("Jx001ConnectionString", Site.SmallPool(jx), () =>
			{
				for (int i = 0; i < 3; i++) { new UserImported(id + 1); new UserImported(name + "x"); }
				Assert.Equal(name, new UserImported(id).userName);
			});

			User user = Site.NewUser();
			user.ImportedUser = imported;
			user.IsSuperCertified = true;
			string count = "SELECT COUNT(ID) FROM Role_User_Imported_Online WHERE userID=@u";
			// An imported user who is super-certified is written to the imported-online table and
			// removed again at sign-out.
			Assert.True(user.ArriveInOnlineTable(""));
			Assert.Equal(1, Site.Scalar(count, new SqlParameter("@u", id)));
			user.LogOut("");
			Assert.Equal(0, Site.Scalar(count, new SqlParameter("@u", id)));
		}

		[Fact]
		public void ReaderIsLookedUpByBarcode()
		{
			Site.Start();
			string barcode = Circulation.AddReader("赵六");
			Reader reader = new Reader(barcode);
			Assert.Equal("赵六", reader.Name);
			Assert.Equal("一系", reader.Department);
			Assert.Equal((byte)2, reader.Circulating);
			Assert.Equal((short)15, reader.Circulated);
			Assert.Equal(1.5m, reader.Arrearage);
			Assert.Equal(100m, reader.Deposit);
			Assert.Equal("", reader.Memo);
			// HasReader finds the reader just added and reports false for a barcode that does not
			// exist.
			Assert.True(RolesManager.HasReader(barcode));
			Assert.False(RolesManager.HasReader(Site.Unique("none")));
		}
	}
}
