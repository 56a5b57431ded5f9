/*
 * Maps one row of the Acl_BlackList table to an object: an IP range stored as head and tail
 * strings with their long forms, plus an unlock time. The int constructor loads a row by ID. Save
 * first inserts a placeholder row when ID is 0 to obtain an identity, then rewrites every column
 * through a data adapter. Delete removes the row by ID. Each database method logs exceptions
 * through ErrorProcessor instead of throwing them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using CalvaZa.Common;
using CalvaZa.Globals;
using Microsoft.VisualBasic;

namespace CalvaZa.ACL
{
	public class BlackIpRanger
	{
		#region Property Codes
		
		public DateTime UnlockTime
		{
			get
			{
				return l_UnlockTime;
			}
			set
			{
				l_UnlockTime = value;
			}
		}
		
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
		private DateTime l_UnlockTime;
		#endregion
		#region 传值构造函数
		
		public BlackIpRanger()
		{
			
			l_ID = 0;
			l_HeaderIp = "";
			l_HeaderIpNum = 0;
			l_TailIp = "";
			l_TailIpNum = 0;
			// New entries default to an unlock time one calendar month from now.
			l_UnlockTime = DateAndTime.DateAdd(DateInterval.Month, 1, DateTime.Now);
		}
		
		public BlackIpRanger(int pID)
		{
			
			string sqlCmd;
			SqlDataReader dr = null;
			try
			{
				sqlCmd = "SELECT * FROM Acl_BlackList WHERE ID=" + pID;
				dr = SqlHelper.ExecuteReader(SiteInfo.dbConnection, CommandType.Text, sqlCmd);
				// With no matching row the object ends up as if built by the parameterless
				// constructor, with ID 0, so a later Save inserts a new row.
				if (dr.Read())
				{
					
					l_HeaderIp = dr["HeaderIp"].ToString();
					// These casts need bigint columns. An int or NULL value throws, and the error
					// is only logged; ID is set last, so a failed load keeps ID 0.
					l_HeaderIpNum = (long) dr["HeaderIpNum"];
					l_TailIp = dr["TailIp"].ToString();
					l_TailIpNum = (long) dr["TailIpNum"];
					l_UnlockTime = (DateTime) dr["UnlockTime"];
					l_ID = pID;
				}
				else
				{
					
					l_ID = 0;
					l_HeaderIp = "";
					l_HeaderIpNum = 0;
					l_TailIp = "";
					l_TailIpNum = 0;
					l_UnlockTime = DateAndTime.DateAdd(DateInterval.Month, 1, DateTime.Now);
				}
				dr.Close();
			}
			catch (Exception ex)
			{
				// dr is still null when ExecuteReader itself threw, so it is checked before
				// closing.
				if (dr != null) dr.Close();
				ErrorProcessor.sfWriteErrorLog(ex, "");
			}
		}
		#endregion
		#region 保存数据
		
		public bool Save()
		{
			
			bool returnValue = false;
			
			SqlDataReader dr;
			
			string sqlCmd;
			try
			{
				// ID 0 marks an unsaved object. A row with an empty HeaderIp is inserted first,
				// and @@IDENTITY is cast to int so that the (int) cast below succeeds and gives
				// the new ID.
				if (this.l_ID == 0)
				{
					sqlCmd = "INSERT INTO Acl_BlackList(HeaderIp) VALUES(''); SELECT CAST(@@IDENTITY AS int)";
					dr = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], CommandType.Text, sqlCmd);
					dr.Read();
					l_ID = (int) dr[0];
					dr.Close();
				}
				
				
				sqlCmd = "SELECT * FROM Acl_BlackList WHERE ID=" + l_ID;
				SqlDataAdapter adpt = new SqlDataAdapter(sqlCmd, SiteInfo.dbConnection);
				// The command builder derives the UPDATE statement that adpt.Update needs from
				// this single-table SELECT; without it Update throws.
				SqlCommandBuilder bld = new SqlCommandBuilder(adpt);
				DataTable dt = new DataTable();
				adpt.Fill(dt);
				
				// Rows[0] throws when no row has this ID, for example after Delete. Save then logs
				// the error and returns false.
				DataRow r = dt.Rows[0];
				
				r["HeaderIp"] = l_HeaderIp;
				r["HeaderIpNum"] = l_HeaderIpNum;
				r["TailIp"] = l_TailIp;
				r["TailIpNum"] = l_TailIpNum;
				r["UnlockTime"] = l_UnlockTime;
				adpt.Update(dt);
				
				returnValue = true;
			}
			catch (Exception ex)
			{
				ErrorProcessor.sfWriteErrorLog(ex, "");
			}
			
			return returnValue;
		}
		#endregion
		#region 删除数据
		
		public bool Delete()
		{
			
			try
			{
				
				string sqlCmd = "Delete FROM Acl_BlackList WHERE ID=" + this.l_ID;
				// Returns true even when no row matched, because the affected row count is not
				// checked. l_ID keeps its value after the delete.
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
