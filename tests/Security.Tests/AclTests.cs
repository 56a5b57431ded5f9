/*
 * Tests the IP block and allow lists, the hash-based function rights, the per-project access rows
 * and the download limits against a live database. Each test first calls Site.Start and then
 * builds its own rows, so the tests stay independent. Download history is written straight into
 * UnionSearch_Log, and Acl2RecsourceCheckor is expected to count those rows when it applies the
 * hourly and daily limits.
 */
using System;
using System.Data.SqlClient;
using CalvaZa.ACL;
using CalvaZa.Common;
using CalvaZa.Globals;
using CalvaZa.Role;
using Xunit;

namespace Security.Tests
{
	public class IpListTests
	{
		static long Ip(string ip)
		{
			return StrHelper.sfConvertIpIntoIntegerFormat(ip);
		}

		[Fact]
		public void BlackListMatchesRangesEitherWayUntilTheUnlockTime()
		{
			Site.Start();
			// Header and tail are given in descending order (.9 then .1), so the range check must
			// accept either order.
			BlackIpRanger range = new BlackIpRanger { HeaderIp = "10.20.0.9", HeaderIpNum = Ip("10.20.0.9"), TailIp = "10.20.0.1", TailIpNum = Ip("10.20.0.1") };
			Assert.True(range.Save());
			BlackIpRanger loaded = new BlackIpRanger(range.ID);
			Assert.Equal(Ip("10.20.0.9"), loaded.HeaderIpNum);
			Assert.Equal("10.20.0.1", loaded.TailIp);
			Assert.True(ACL2SiteCheckor.CheckCustomerInBlackIp("10.20.0.5"));
			Assert.False(ACL2SiteCheckor.CheckCustomerInBlackIp("10.20.1.5"));

			// An unlock time one minute in the past must end the block even though the row still
			// exists.
			loaded.UnlockTime = DateTime.Now.AddMinutes(-1);
			Assert.True(loaded.Save());
			Assert.False(ACL2SiteCheckor.CheckCustomerInBlackIp("10.20.0.5"));
			Assert.True(loaded.Delete());
			// Loading an ID that has no row leaves ID at 0, which is how the test confirms the
			// delete.
			Assert.Equal(0, new BlackIpRanger(range.ID).ID);
		}

		[Fact]
		public void RedListIsSavedCheckedAndDeleted()
		{
			Site.Start();
			RedIpRanger range = new RedIpRanger { HeaderIp = "10.30.0.1", HeaderIpNum = Ip("10.30.0.1"), TailIp = "10.30.0.9", TailIpNum = Ip("10.30.0.9") };
			Assert.True(range.Save());
			Assert.Equal("10.30.0.9", new RedIpRanger(range.ID).TailIp);
			Assert.True(ACL2SiteCheckor.CheckLibrarianInRedIp("10.30.0.2"));
			Assert.False(ACL2SiteCheckor.CheckLibrarianInRedIp("10.31.0.2"));
			Assert.True(range.Delete());
			Assert.False(ACL2SiteCheckor.CheckLibrarianInRedIp("10.30.0.2"));
		}
	}

	public class FunctionRightsTests
	{
		[Fact]
		public void GroupOnePassesAndAHashCountsOnlyAtAnEntryBoundary()
		{
			// A user in privilege group 1 passes for any operation name, without any librarian
			// row.
			Assert.True(ACL2FunctionCheckor.CheckPrivilegeForOperation(new User(0, "") { PrivilegeGroup = 1 }, "任意操作"));

			// Each MD5 value is 32 hex characters, so the stored list is read in 32-character
			// entries.
			string a = mySecurity.CalcMd5("A"), b = mySecurity.CalcMd5("B"), c = mySecurity.CalcMd5("C");
			User user = Site.NewUser();
			int id = StaffAndLibrarianTests.NewLibrarianRow(user, 0);
			// The list is a at offset 0, b at 32, then halves at 64, 80, 96 and 112. This puts a
			// full copy of c at offset 80. Since 80 is not a multiple of 32, c must not be found
			// there, while a and b start on entry boundaries.
			Site.Exec("UPDATE Role_Librarian SET FunctionACL=@acl WHERE ID=@id",
				new SqlParameter("@acl", a + b + a.Substring(0, 16) + c.Substring(0, 16) + c.Substring(16) + b.Substring(16)), new SqlParameter("@id", id));
			user.LibrarianID = id;
			Assert.True(ACL2FunctionCheckor.CheckPrivilegeForOperation(user, "A"));
			Assert.True(ACL2FunctionCheckor.CheckPrivilegeForOperation(user, "B"));
			Assert.False(ACL2FunctionCheckor.CheckPrivilegeForOperation(user, "C"));
			Assert.False(ACL2FunctionCheckor.CheckPrivilegeForOperation(user, "D"));
		}
	}

	public class ProjectAclTests
	{
		/// <summary>
		/// Seeded from the clock and incremented by NewItem for every row, so each item gets a
		/// ProjectID no earlier row in that run has used. That is why a lookup by group and project
		/// finds only the row just made.
		/// </summary>
		static int project = (int)(DateTime.Now.Ticks % 100000000);

		internal static ProjectAclItem NewItem(int group, int gk, int nb, int mm, int jim, int jm, int perHour = 0, int perDay = 0)
		{
			Site.Start();
			ProjectAclItem item = new ProjectAclItem
			{
				PrivilegeGroupID = group, ProjectID = ++project, GK = gk, NB = nb, MM = mm, JiM = jim, JM = jm,
				RestrictPerHour = perHour, RestrictPerDay = perDay
			};
			Assert.True(item.Save());
			return item;
		}

		[Fact]
		public void ItemsAreSavedLoadedByIdOrByGroupAndProjectAndDeleted()
		{
			ProjectAclItem item = NewItem(3, 2, 1, 0, 0, 0, 5, 20);
			ProjectAclItem byId = new ProjectAclItem(item.ID);
			Assert.Equal(item.ProjectID, byId.ProjectID);
			Assert.Equal(5, byId.RestrictPerHour);
			Assert.Equal(20, byId.RestrictPerDay);
			ProjectAclItem byPair = new ProjectAclItem(3, item.ProjectID);
			Assert.Equal(item.ID, byPair.ID);
			byPair.MM = 1;
			Assert.True(byPair.Save());
			Assert.Equal(1, new ProjectAclItem(item.ID).MM);
			Assert.True(item.Delete());
			ProjectAclItem missing = new ProjectAclItem(item.ID);
			Assert.Equal(0, missing.ID);
			// The test expects a missing row to yield ID 0 and a GK of 2.
			Assert.Equal(2, missing.GK);
		}
	}

	public class RecordAccessTests
	{
		/// <summary>
		/// The order matches the five level arguments of NewItem, so Levels[n] is checked against
		/// the nth setting.
		/// </summary>
		static readonly string[] Levels = { "GK", "内部", "MM", "机密", "JM" };

		/// <summary>
		/// Writes count download rows, all stamped hoursAgo before now. This lets a test place
		/// history inside or outside the hour and day windows.
		/// </summary>
		static void Downloads(int userID, string ip, int projectID, int count, double hoursAgo)
		{
			for (int i = 0; i < count; i++)
			{
				Site.Exec("INSERT INTO UnionSearch_Log(UserID,ClientIp,ProjectID,ExecuteTime,Download) VALUES(@u,@ip,@p,@t,1)",
					new SqlParameter("@u", userID), new SqlParameter("@ip", ip), new SqlParameter("@p", projectID),
					new SqlParameter("@t", DateTime.Now.AddHours(-hoursAgo)));
			}
		}

		[Fact]
		public void EachLevelAtGroupValuesZeroOneAndTwo()
		{
			Site.Start();
			GlobalData global = new GlobalData();
			User user = Site.NewUser();
			// Every level column takes each of 0, 1 and 2 across the three rows. For example, row
			// two sets "MM" (index 2) to 0, so both checks on it must fail.
			int[][] settings = { new[] { 0, 1, 2, 0, 1 }, new[] { 1, 2, 0, 1, 2 }, new[] { 2, 0, 1, 2, 0 } };
			foreach (int[] s in settings)
			{
				ProjectAclItem item = ProjectAclTests.NewItem(user.PrivilegeGroup, s[0], s[1], s[2], s[3], s[4]);
				for (int level = 0; level < 5; level++)
				{
					// With the last argument true, access is granted at 1 or 2. With it false,
					// access is granted only at 2.
					Assert.Equal(s[level] >= 1, Acl2RecsourceCheckor.CheckAccessToRecord(global, user, "10.5.0.1", item.ProjectID, Levels[level], true));
					Assert.Equal(s[level] == 2, Acl2RecsourceCheckor.CheckAccessToRecord(global, user, "10.5.0.1", item.ProjectID, Levels[level], false));
				}
			}
			ProjectAclItem open = ProjectAclTests.NewItem(user.PrivilegeGroup, 2, 0, 0, 0, 0);
			// A null level still passes when the first setting is 2.
			Assert.True(Acl2RecsourceCheckor.CheckAccessToRecord(global, user, "10.5.0.1", open.ProjectID, null, false));
		}

		[Fact]
		public void HourlyAndDailyLimitsPassAtTheLimitAndRefuseBeyondIt()
		{
			Site.Start();
			GlobalData global = new GlobalData();
			User user = Site.NewUser();
			ProjectAclItem hourly = ProjectAclTests.NewItem(user.PrivilegeGroup, 2, 2, 2, 2, 2, 2, 0);
			// The two rows 0.1 hours old count toward the hourly limit of 2, and the five rows 2
			// hours old do not. So the count is exactly 2, which is at the limit and passes.
			Downloads(user.UserID, "10.6.0.1", hourly.ProjectID, 2, 0.1);
			Downloads(user.UserID, "10.6.0.1", hourly.ProjectID, 5, 2);
			Assert.True(Acl2RecsourceCheckor.CheckAccessToRecord(global, user, "10.6.0.1", hourly.ProjectID, "GK", false));
			Downloads(user.UserID, "10.6.0.1", hourly.ProjectID, 1, 0.1);
			// A third recent row makes the count 3, above the limit of 2. The call with true still
			// passes, so that call is not limited.
			Assert.False(Acl2RecsourceCheckor.CheckAccessToRecord(global, user, "10.6.0.1", hourly.ProjectID, "GK", false));
			Assert.True(Acl2RecsourceCheckor.CheckAccessToRecord(global, user, "10.6.0.1", hourly.ProjectID, "GK", true));

			ProjectAclItem daily = ProjectAclTests.NewItem(user.PrivilegeGroup, 2, 2, 2, 2, 2, 0, 3);
			// Three rows 5 hours old count toward the daily limit of 3, and four rows 30 hours old
			// do not. One more recent row makes the count 4 and is refused.
			Downloads(user.UserID, "10.6.0.1", daily.ProjectID, 3, 5);
			Downloads(user.UserID, "10.6.0.1", daily.ProjectID, 4, 30);
			Assert.True(Acl2RecsourceCheckor.CheckAccessToRecord(global, user, "10.6.0.1", daily.ProjectID, "GK", false));
			Downloads(user.UserID, "10.6.0.1", daily.ProjectID, 1, 5);
			Assert.False(Acl2RecsourceCheckor.CheckAccessToRecord(global, user, "10.6.0.1", daily.ProjectID, "GK", false));
		}

		[Fact]
		public void AnonymousUsersAreCountedByIpAndSignedInUsersByProject()
		{
			Site.Start();
			GlobalData global = new GlobalData();
			User anonymous = new User(0, "");
			ProjectAclItem item = ProjectAclTests.NewItem(anonymous.PrivilegeGroup, 2, 2, 2, 2, 2, 1, 0);
			// The third octet varies with the clock, so log rows from other runs are unlikely to
			// share this address.
			string ip = "10.7." + (DateTime.Now.Ticks % 250) + ".1";
			// These rows are logged under a different project. The refusal that follows shows that
			// anonymous downloads are counted by IP across all projects.
			Downloads(0, ip, item.ProjectID + 1000, 2, 0.1);
			Assert.False(Acl2RecsourceCheckor.CheckAccessToRecord(global, anonymous, ip, item.ProjectID, "GK", false));
			Assert.True(Acl2RecsourceCheckor.CheckAccessToRecord(global, anonymous, "10.8.0.1", item.ProjectID, "GK", false));

			User user = Site.NewUser();
			ProjectAclItem mine = ProjectAclTests.NewItem(user.PrivilegeGroup, 2, 2, 2, 2, 2, 1, 0);
			Downloads(user.UserID, ip, mine.ProjectID + 1000, 2, 0.1);
			// The same IP and another project do not count against a signed-in user. Two rows on
			// this project from any address do count, and exceed the limit of 1.
			Assert.True(Acl2RecsourceCheckor.CheckAccessToRecord(global, user, ip, mine.ProjectID, "GK", false));
			Downloads(user.UserID, "10.9.0.1", mine.ProjectID, 2, 0.1);
			Assert.False(Acl2RecsourceCheckor.CheckAccessToRecord(global, user, ip, mine.ProjectID, "GK", false));
		}

		[Fact]
		public void SecurityLevelsAreFoundByNameOrLetters()
		{
			Site.Start();
			Assert.Equal(2, mySecurity.GetSecurityLevelCode("MM"));
			Assert.Equal(3, mySecurity.GetSecurityLevelCode("机密"));
			Assert.Equal(0, mySecurity.GetSecurityLevelCode("无此密级"));
			Assert.Equal("绝密", mySecurity.GetSecurityLevelName("JM"));
			Assert.Equal("内部", mySecurity.GetSecurityLevelName("内部"));
			// A lookup that fails names no level, not the public one.
			Site.WithSetting("ConnectionString", Site.Dead, () => Assert.Equal("未知", mySecurity.GetSecurityLevelName("JM")));
		}
	}
}
