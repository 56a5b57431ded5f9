/*
 * Maps one row of Acl_RedList to an object: an IP range stored as head and tail strings plus their
 * long forms, with no unlock time. The int constructor loads a row by ID. Save inserts a
 * placeholder row for an unsaved object, then writes every field through an adapter update. Delete
 * removes the row by ID. Failures are logged and reported only through the bool results.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using CalvaZa.Common;
using CalvaZa.Globals;

namespace CalvaZa.ACL
{
	public class RedIpRanger
	{
		#region Property Codes
		
		public long TailIpNum
		{
			get
			{
				return l_TailIpNum;
			}
			set
			{
				l_TailIpNum = value;
			}
		}
		
		
		public string TailIp
		{
			get
			{
				return l_TailIp;
			}
			set
			{
				l_TailIp = value;
			}
		}
		
		
		public long HeaderIpNum
		{
			get
			{
				return l_HeaderIpNum;
			}
			set
			{
				l_HeaderIpNum = value;
			}
		}
		
		
		public string HeaderIp
		{
			get
			{
				return l_HeaderIp;
			}
			set
			{
				l_HeaderIp = value;
			}
		}
		
		
		public int ID
		{
			get
			{
				return l_ID;
			}
		}
		
		
		
		#endregion
		#region 声明变量
		private int l_ID;
		private string l_HeaderIp;
		private long l_HeaderIpNum;
		private string l_TailIp;
		private long l_TailIpNum;
		#endregion
		#region 传值构造函数
		
		public RedIpRanger()
		{
			
			l_ID = 0;
			l_HeaderIp = "";
			l_HeaderIpNum = 0;
			l_TailIp = "";
			l_TailIpNum = 0;
		}
		
		public RedIpRanger(int pID)
		{
			
			string sqlCmd;
			try
			{
				sqlCmd = "SELECT * FROM Acl_RedList WHERE ID=" + pID;
				SqlDataReader dr = SqlHelper.ExecuteReader(SiteInfo.dbConnection, CommandType.Text, sqlCmd);
				if (dr.Read())
				{
					
					// ID is set here before the long casts. If a cast throws on an int or NULL
					// column, the object keeps this ID with only some fields filled.
					l_ID = pID;
					l_HeaderIp = dr["HeaderIp"].ToString();
					l_HeaderIpNum = (long) dr["HeaderIpNum"];
					l_TailIp = dr["TailIp"].ToString();
					l_TailIpNum = (long) dr["TailIpNum"];
				}
				else
				{
					
					l_ID = 0;
					l_HeaderIp = "";
					l_HeaderIpNum = 0;
					l_TailIp = "";
					l_TailIpNum = 0;
				}
				dr.Close();
			}
			catch (Exception ex)
			{
				ErrorProcessor.sfWriteErrorLog(ex, "");
			}
		}
		#endregion
		#region 保存数据
		
		public bool Save()
		{
			
			try
			{
				SqlDataReader dr;
				
				
				string sqlCmd;
				// ID 0 means not yet stored: a placeholder row is inserted and its identity is
				// read back into l_ID before the full update.
				if (this.l_ID == 0)
				{
					sqlCmd = "INSERT INTO Acl_RedList(HeaderIp) VALUES(''); SELECT CAST(@@IDENTITY AS int)";
					
					dr = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, sqlCmd);
					dr.Read();
					l_ID = (int) dr[0];
					dr.Close();
				}
				
				
				sqlCmd = "SELECT * FROM Acl_RedList WHERE ID=" + l_ID;
				SqlDataAdapter adpt = new SqlDataAdapter(sqlCmd, SiteInfo.dbConnection);
				// The builder supplies the UPDATE command that adpt.Update requires.
				SqlCommandBuilder bld = new SqlCommandBuilder(adpt);
				DataTable dt = new DataTable();
				adpt.Fill(dt);
				
				// When no row has this ID this throws, so Save logs the error and returns false.
				DataRow r = dt.Rows[0];
				
				r["HeaderIp"] = l_HeaderIp;
				r["HeaderIpNum"] = l_HeaderIpNum;
				r["TailIp"] = l_TailIp;
				r["TailIpNum"] = l_TailIpNum;
				adpt.Update(dt);
				
				return true;
			}
			catch (Exception ex)
			{
				ErrorProcessor.sfWriteErrorLog(ex, "");
				return false;
			}
		}
		#endregion
		#region 删除数据
		
		public bool Delete()
		{
			
			try
			{
				
				string sqlCmd = "Delete FROM Acl_RedList WHERE ID=" + this.l_ID;
				// The result is true whether or not a row matched, since the affected row count is
				// ignored.
				SqlHelper.ExecuteNonQuery(SiteInfo.dbConnection, CommandType.Text, sqlCmd);
				
				return true;
				
			}
			catch (Exception ex)
			{
				ErrorProcessor.sfWriteErrorLog(ex, "");
				return false;
			}
			
		}
		#endregion
	}
}
