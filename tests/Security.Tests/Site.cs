using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using CalvaZa.Common;
using CalvaZa.Globals;
using CalvaZa.Role;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
	/// <summary>
	/// Does the web site's start-up once: the UdfConfig section, the error log file, the
	/// Parameter_Site row and SiteInfo.Init; and gives tests unique names and plain data access.
	/// </summary>
	public static class Site
	{
		public static readonly string LogFile = Path.Combine(Path.GetTempPath(), "security-tests-" + Guid.NewGuid().ToString("N") + ".log");
		static bool started;

		public static string Db { get { return AppConfig.UdfConfig["ConnectionString"]; } }

		public static string Catalog(string name)
		{
			return Db.Replace("Initial Catalog=Security", "Initial Catalog=" + name);
		}

		public static void Start()
		{
			if (started) return;
			started = true;
			ConfigurationManager.GetSection("UdfConfig");
			ErrorProcessor.LogFileName = LogFile;
			WriteSiteRow(false);
			SiteInfo.Init();
		}

		public static void WriteSiteRow(bool verifyByCheckCode)
		{
			Exec("DELETE FROM Parameter_Site");
			Exec("INSERT INTO Parameter_Site(DptCode,DptName,MilinsConnectionString,VerifyReaderByCheckCode) VALUES('101','测试图书馆',@m,@v)",
				new SqlParameter("@m", Catalog("Milins")), new SqlParameter("@v", verifyByCheckCode));
		}

		/// <summary>A connection string to a port where no server listens.</summary>
		public static readonly string Dead = "Data Source=127.0.0.1,1;Initial Catalog=Security;User ID=sa;Password=x;Encrypt=false;Connect Timeout=1;Pooling=false";

		/// <summary>The same database through a pool of three connections that waits one second.</summary>
		public static string SmallPool(string connectionString)
		{
			return connectionString + ";Max Pool Size=3;Connect Timeout=1";
		}

		/// <summary>Runs the action with one UdfConfig setting as a site would have set it otherwise.</summary>
		public static void WithSetting(string key, string value, Action action)
		{
			Start();
			string old = AppConfig.UdfConfig[key];
			AppConfig.UdfConfig[key] = value;
			try { action(); }
			finally { AppConfig.UdfConfig[key] = old; }
		}

		static int counter;
		public static string Unique(string prefix)
		{
			return prefix + DateTime.Now.Ticks.ToString("x") + (++counter);
		}

		public static int Exec(string sql, params SqlParameter[] parameters)
		{
			return SqlHelper.ExecuteNonQuery(Db, CommandType.Text, sql, parameters);
		}

		public static object Scalar(string sql, params SqlParameter[] parameters)
		{
			DataSet ds = SqlHelper.ExecuteDataset(Db, CommandType.Text, sql, parameters);
			return ds.Tables[0].Rows.Count == 0 ? null : ds.Tables[0].Rows[0][0];
		}

		/// <summary>Registers a new account as a visitor does and returns it loaded by account.</summary>
		public static User NewUser(string password = "pw")
		{
			Start();
			string account = Unique("u");
			Assert.True(new User(0, "").Register(account, password, "名" + account, "10.1.1.1", ""));
			return new User(account, true, "");
		}
	}
}

namespace Security.Tests
{
	public static class Circulation
	{
		/// <summary>Adds a reader to the circulation system's table and returns the barcode.</summary>
		public static string AddReader(string name)
		{
			string barcode = Site.Unique("R");
			SqlHelper.ExecuteNonQuery(Site.Catalog("Milins"), CommandType.Text,
				"INSERT INTO l_reader(_读者条码,_读者姓名,_性别,_单位名称,_已借册数,_累借册次,_欠款金额,_证件状态,_押金,_附注) VALUES(@b,@n,'男','一系',2,15,1.5,'正常',100,NULL)",
				new SqlParameter("@b", barcode), new SqlParameter("@n", name));
			return barcode;
		}
	}
}
