/*
 * Loads, saves and deletes one row of Role_PrivilegeGroup_Acl, which ties a privilege group to a
 * project with hourly and daily limits and five integer flags. The constructors fill the fields
 * either with defaults or from a row found by ID or by group and project; Save inserts a bare row
 * when ID is 0 and then writes every field back through a data adapter, and Delete removes the row
 * by ID. Errors are logged and their message kept in ErrorInfo instead of being thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using CalvaZa.Common;
using CalvaZa.Globals;

namespace CalvaZa.ACL
{
	public class ProjectAclItem 
	{
		/// <summary>
		/// Zero means no database row yet; Save uses it to choose between insert and update.
		/// </summary>
		private int l_ID;
		private int l_PrivilegeGroupID;
		private int l_ProjectID;
		private int l_RestrictPerHour;
		private int l_RestrictPerDay;
		private int l_JM;
		private string l_ErrorInfo;
		private int l_JiM;
		private int l_MM;
		private int l_NB;
		private int l_GK;
		/// <summary>
		/// Read-only; set only by loading a row or by the insert in Save.
		/// </summary>
		public int ID 
		{
			get 
			{
				return l_ID;
			}
		}

		public int PrivilegeGroupID 
		{
			get
			{
				return l_PrivilegeGroupID;
			}
			set
			{
				l_PrivilegeGroupID = value;
			}
		}

		public int ProjectID 
		{
			get
			{
				return l_ProjectID;
			}

			set
			{
				l_ProjectID = value;
			}
		}

		public int RestrictPerHour 
		{
			get
			{
				return l_RestrictPerHour;
			}

			set
			{
				l_RestrictPerHour = value;
			}
		}

		public int RestrictPerDay 
		{
			get
			{
				return l_RestrictPerDay;
			}
			set
			{
				l_RestrictPerDay = value;
			}
		}
        public int GK
        {
            get
            {
                return l_GK;
            }
            set
            {
                l_GK = value;
            }
        }
        public int NB
        {
            get
            {
                return l_NB;
            }
            set
            {
                l_NB = value;
            }
        }
        public int MM
        {
            get
            {
                return l_MM;
            }
            set
            {
                l_MM = value;
            }
        }
		public int JiM 
		{
			get
			{
				return l_JiM;
			}
			set
			{
				l_JiM = value;
			}
		}
		public int JM 
		{
			get
			{
				return l_JM;
			}
			set
			{
				l_JM = value;
			}
		}

		/// <summary>
		/// Message of the last caught exception; null until something fails.
		/// </summary>
		public string ErrorInfo 
		{
			get
			{
				return l_ErrorInfo;
			}
		}

		/// <summary>
		/// Item for a new row: ID 0 so Save inserts, GK and NB start at 1 and all other values at
		/// 0.
		/// </summary>
		public ProjectAclItem()
		{
			l_ID = 0;
			l_PrivilegeGroupID = 0;
			l_ProjectID = 0;
			l_RestrictPerDay = 0;
			l_RestrictPerHour = 0;
            l_GK = 1;
            l_NB = 1;
			l_MM = 0;
			l_JiM = 0;
			l_JM = 0;

		}

		public ProjectAclItem(int pID)
		{
			try
			{
				string sql = "SELECT * FROM Role_PrivilegeGroup_Acl WHERE ID=" + pID;
				SqlDataReader sr =  SqlHelper.ExecuteReader(SiteInfo.dbConnection, CommandType.Text, sql);
				// No row found: fields reset with ID 0, and GK and NB at 2 rather than the
				// parameterless constructor's 1.
				if (sr.Read())
				{
					l_ID = pID;
					// A cast throws on DBNull or a non-int column; the catch then keeps the fields
					// assigned so far and sets ErrorInfo.
					l_PrivilegeGroupID = (int)sr["PrivilegeGroupID"];
					l_ProjectID = (int)sr["ProjectID"];
					l_RestrictPerDay = (int)sr["RestrictPerDay"];
					l_RestrictPerHour = (int)sr["RestrictPerHour"];
					l_GK = (int)sr["GK"];
					l_NB = (int)sr["NB"];
					l_MM = (int)sr["MM"];
					l_JiM = (int)sr["JiM"];
					l_JM = (int)sr["JM"];
				}
				else
				{
					l_ID = 0;
					l_PrivilegeGroupID = 0;
					l_ProjectID = 0;
					l_RestrictPerDay = 0;
					l_RestrictPerHour = 0;
                    l_GK = 2;
                    l_NB = 2;
                    l_MM = 0;
					l_JiM = 0;
					l_JM = 0;
				}
				sr.Close();
			}
			catch(Exception err)
			{
				l_ErrorInfo = err.Message;
				ErrorProcessor.sfWriteErrorLog(err, "");
			}
		}

		/// <summary>
		/// If several rows share the group and project, only the first returned by the query is
		/// used.
		/// </summary>
		public ProjectAclItem(int p_PrivilegeGroupID, int p_ProjectID)
		{
			try
			{
				string sql = "SELECT * FROM Role_PrivilegeGroup_Acl WHERE PrivilegeGroupID=" + p_PrivilegeGroupID + " AND ProjectID=" + p_ProjectID;
				SqlDataReader sr =  SqlHelper.ExecuteReader(SiteInfo.dbConnection, CommandType.Text, sql);
				if (sr.Read())
				{
					l_ID = (int)sr["ID"];
					l_PrivilegeGroupID = (int)sr["PrivilegeGroupID"];
					l_ProjectID = (int)sr["ProjectID"];
					l_RestrictPerDay = (int)sr["RestrictPerDay"];
					l_RestrictPerHour = (int)sr["RestrictPerHour"];
                    l_GK = (int)sr["GK"];
                    l_NB = (int)sr["NB"];
                    l_MM = (int)sr["MM"];
					l_JiM = (int)sr["JiM"];
					l_JM = (int)sr["JM"];
				}
				else
				{
					// No match also resets PrivilegeGroupID and ProjectID to 0, so callers must
					// set them again before Save inserts a row.
					l_ID = 0;
					l_PrivilegeGroupID = 0;
					l_ProjectID = 0;
					l_RestrictPerDay = 0;
					l_RestrictPerHour = 0;
                    l_GK = 2;
                    l_NB = 2;
					l_MM = 0;
					l_JiM = 0;
					l_JM = 0;
				}
				sr.Close();
			}
			catch(Exception err)
			{
				l_ErrorInfo = err.Message;
				ErrorProcessor.sfWriteErrorLog(err, "");
			}
		}

		public bool Save()
		{
			bool returnValue = false;
			try
			{	
				// The new row gets only the two keys; @@IDENTITY returns its ID so the update
				// below can target it.
				if (l_ID == 0)
				{
					string sql = "INSERT INTO Role_PrivilegeGroup_Acl(PrivilegeGroupID,ProjectID) VALUES(" + l_PrivilegeGroupID + "," + l_ProjectID + "); SELECT CAST(@@IDENTITY AS int)";
					SqlDataReader sr =  SqlHelper.ExecuteReader(SiteInfo.dbConnection, CommandType.Text, sql);
					sr.Read();
					l_ID = (int)sr[0];
					sr.Close();
				}
				// The single row is reloaded so SqlCommandBuilder can derive the UPDATE from this
				// SELECT, with column names quoted in brackets.
				string sql_s = "SELECT * FROM Role_PrivilegeGroup_Acl WHERE ID=" +l_ID;
				SqlDataAdapter m_da = new SqlDataAdapter(sql_s, AppConfig.UdfConfig["ConnectionString"]);
				SqlCommandBuilder builder = new SqlCommandBuilder(m_da);
				builder.QuotePrefix = "[";
				builder.QuoteSuffix = "]";
				DataSet ds = new DataSet();
				m_da.Fill(ds, "Role_PrivilegeGroup_Acl");
				DataTable dt = ds.Tables["Role_PrivilegeGroup_Acl"];
				// Rows[0] throws if no row has this ID, such as after Delete; Save then returns
				// false.
				dt.Rows[0]["PrivilegeGroupID"] = l_PrivilegeGroupID;
				dt.Rows[0]["ProjectID"] = l_ProjectID;
				dt.Rows[0]["RestrictPerDay"] = l_RestrictPerDay;
				dt.Rows[0]["RestrictPerHour"] = l_RestrictPerHour;
				dt.Rows[0]["GK"] = l_GK;
                dt.Rows[0]["NB"] = l_NB;
                dt.Rows[0]["MM"] = l_MM;
				dt.Rows[0]["JiM"] = l_JiM;
				dt.Rows[0]["JM"] = l_JM;
				m_da.Update(ds, "Role_PrivilegeGroup_Acl");

				// True only when the insert, fill and update all completed.
				returnValue = true;
			}
			catch(Exception err)
			{
				l_ErrorInfo = err.Message;
				ErrorProcessor.sfWriteErrorLog(err, "");
			}
			return returnValue;
		}

		public bool Delete()
		{
			try
			{
				// l_ID is left unchanged, so a later Save on this item finds no row and fails.
				string sql = "DELETE FROM Role_PrivilegeGroup_Acl WHERE ID=" + l_ID;
				SqlHelper.ExecuteNonQuery(SiteInfo.dbConnection, CommandType.Text, sql);
				// Returns true even when no row matched, including ID 0.
				return true;
			}
			catch(Exception err)
			{
				l_ErrorInfo = err.Message;
				ErrorProcessor.sfWriteErrorLog(err, "");
				return false;
			}

		}
	}
}
