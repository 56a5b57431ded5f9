using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using CalvaZa.ACL;
using CalvaZa.Common;
using CalvaZa.Globals;
using CalvaZa.Role;

namespace Example
{
	/// <summary>
	/// Does what the web site does at start-up, then walks one visitor through the main jobs
	/// and prints what each call returns.
	/// </summary>
	static class Program
	{
		static void Main()
		{
			// The site's start-up: settings section, error log, site row, site settings, global data.
			ConfigurationManager.GetSection("UdfConfig");
			string db = AppConfig.UdfConfig["ConnectionString"];
			ErrorProcessor.LogFileName = Path.Combine(Path.GetTempPath(), "security-example-errors.log");
			SqlConnectionStringBuilder circulation = new SqlConnectionStringBuilder(db) { InitialCatalog = "Milins" };
			SqlHelper.ExecuteNonQuery(db, CommandType.Text,
				"INSERT INTO Parameter_Site(DptCode,DptName,MilinsConnectionString) VALUES(@code,@name,@milins)",
				new SqlParameter("@code", "101"), new SqlParameter("@name", "示例图书馆"),
				new SqlParameter("@milins", circulation.ConnectionString));
			SiteInfo.Init();
			GlobalData global = new GlobalData();
			Console.WriteLine("Site: " + SiteInfo.DptName + " (" + SiteInfo.DptCode + "), ACL items cached: " + global.PrivilegeGroupResourceAclDictionary.Count);

			// A visitor arrives.
			string ip = "127.0.0.1";
			Guest guest = new Guest(ip, "ExampleBrowser/1.0", "");
			global.AddUser(guest);
			Console.WriteLine("Visit " + guest.ID + " from " + guest.ClientIP + "; online: " + global.OnlineUsers[guest.ID].Name);

			// Registers and logs in, once with a wrong password.
			User user = new User(0, "");
			bool registered = user.Register("zhangsan", "secret", "张三", ip, "");
			Console.WriteLine("Register zhangsan: " + registered + (registered ? "" : " (" + user.ErrorInfo + ")"));
			user = new User(0, "") { GuestID = guest.ID };
			Console.WriteLine("Log in with a wrong password: " + user.LogIn("zhangsan", "wrong", ip, "") + " (" + user.ErrorInfo + ")");
			Console.WriteLine("Log in: " + user.LogIn("zhangsan", "secret", ip, "") + ", user " + user.UserID + " " + user.Name + ", visits so far " + user.VisitTimes(""));
			guest.UserID = user.UserID;
			global.SetUser(guest);
			Console.WriteLine("Online as: " + global.OnlineUsers[guest.ID].Account + " (" + global.OnlineUsers[guest.ID].Name + ")");

			// Checks: the black list, and a record's access at two security levels.
			Console.WriteLine("IP in black list: " + ACL2SiteCheckor.CheckCustomerInBlackIp(ip));
			Console.WriteLine("Download a public (GK) record of project 1: " + Acl2RecsourceCheckor.CheckAccessToRecord(global, user, ip, 1, "GK", false));
			Console.WriteLine("View a secret (MM) record of project 1: " + Acl2RecsourceCheckor.CheckAccessToRecord(global, user, ip, 1, "MM", true));

			// Logs out and leaves.
			user.LogOut("");
			guest.Release("");
			global.RemoveUser(guest);
			Console.WriteLine("Logged out: user " + user.UserID + "; visit " + guest.ID + " stayed " + guest.ServiceTime + " min; online now: " + global.OnlineUsers.Count);
		}
	}
}
