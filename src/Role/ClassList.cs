/*
 * Maps one row of Role_Class to an object: the constructor loads a row by ID, Save inserts or
 * updates it, and Delete removes it. Every method uses the ConnectionString config entry when
 * given an empty connection string. Each one reports failure by storing the exception message in
 * ErrorInfo and logging it, rather than throwing. An ID of 0 marks an object with no stored row,
 * and Save relies on this to choose between insert and update.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace CalvaZa.Role
{
	public class ClassList
	{
		/// <summary>
		/// Zero until a row is loaded or inserted; within this class only the constructor and Save
		/// assign it.
		/// </summary>
		private int l_ID;
		private int l_ManagerID;
		private string l_Title;
		private string l_Principal;
		private string l_PrincipalContact;
		private DateTime l_InitDate;
		private DateTime l_OverDate;
		private string l_EducateSystem;
		private int l_OpenDegree;		
		private string l_ErrorInfo;


        public int ID
        {
            get { return l_ID; }
        }

		public int ManagerID
		{
			get { return l_ManagerID; }
			set { l_ManagerID = value; }
		}
		
		public string Title
		{
			get { return l_Title; }
			set { l_Title = value; }
		}
	
		public string Principal
		{
			get { return l_Principal; }
			set { l_Principal= value; }
		}
	
		public string PrincipalContact
		{
			get { return l_PrincipalContact; }
			set { l_PrincipalContact = value; }
		}

        public int OpenDegree
		{
			get { return l_OpenDegree; }
			set { l_OpenDegree = value; }
		}

        public DateTime InitDate
		{
			get { return l_InitDate; }
			set { l_InitDate = value; }
		}
	
		public DateTime OverDate
		{
			get { return l_OverDate; }
			set { l_OverDate = value; }
		}
	
		public string EducateSystem
		{
			get { return l_EducateSystem; }
			set { l_EducateSystem = value; }
		}	

        public object ErrorInfo
        {
            get { return l_ErrorInfo; }
        }

		/// <summary>
		/// A pID of 0 or below, or an ID with no matching row, leaves every field at its default
		/// and ID at 0. Student.Save relies on that 0 to detect an unknown class.
		/// </summary>
		public ClassList(int pID, string connectionString)
		{
			SqlDataReader dr = null;
			try
			{
                l_ErrorInfo = "";
                if (connectionString == "")
                {
                    connectionString = CalvaZa.Common.AppConfig.UdfConfig["ConnectionString"];
                }

				l_ID = 0;
				// A new class gets manager 1 by default.
				l_ManagerID = 1;
                l_Title = "";
                l_Principal = "";
                l_PrincipalContact = "";
				l_EducateSystem = "";
				l_OpenDegree = 0;
				l_InitDate = DateTime.Now;
				l_OverDate = DateTime.Now;

				if(pID>0)
				{
					string strSQL = "SELECT * FROM Role_Class WHERE ID=" + pID;
					dr = CalvaZa.Common.SqlHelper.ExecuteReader(connectionString,CommandType.Text,strSQL);
					if(dr.Read())
					{
                        // ID is set before the column reads. If one of the casts throws, ID
                        // already equals pID while the later fields keep their defaults.
                        l_ID = pID;
						l_ManagerID = (int)dr["ManagerID"];
                        l_Title = dr["Title"].ToString();
                        l_Principal = dr["Principal"].ToString();
                        l_PrincipalContact = dr["PrincipalContact"].ToString();
						l_EducateSystem = dr["EducateSystem"].ToString();
						l_OpenDegree = (int)dr["OpenDegree"];
						l_InitDate = (DateTime)dr["InitDate"];
						l_OverDate = (DateTime)dr["OverDate"];
					}
					dr.Close();				
				}
            }
			catch(Exception ex)
			{
                if (dr != null) dr.Close();
                l_ErrorInfo = ex.Message;
                CalvaZa.Common.ErrorProcessor.sfWriteErrorLog(ex,"");
            }
		}


        /// <summary>
        /// Returns true once the adapter update finishes and false on any exception.
        /// </summary>
        public bool Save(string connectionString)
		{
			try
			{
                if (connectionString == "")
                {
                    connectionString = CalvaZa.Common.AppConfig.UdfConfig["ConnectionString"];
                }
                
                if (l_ID == 0)
                {
                    // A new row first receives only Title; the select and adapter update below
                    // then write all the other columns. If the update fails after this insert,
                    // l_ID stays non-zero, so the next Save updates the partial row instead of
                    // inserting again.
                    string strSQL = "INSERT INTO Role_Class(Title) VALUES(" + CalvaZa.Common.StrHelper.sfGetSqlString(this.Title) + "); SELECT CAST(@@IDENTITY AS int)";
                    SqlDataReader dr = CalvaZa.Common.SqlHelper.ExecuteReader(connectionString, CommandType.Text, strSQL);
                    dr.Read();
                    l_ID = (int)dr[0];
                    dr.Close();
                }


				// Rows[0] below throws when the query returns no row, which lands in the catch
				// and returns false.
				string strSelectSQL = "SELECT * FROM Role_Class WHERE ID=" + l_ID;
				SqlDataAdapter sqlDA = new SqlDataAdapter(strSelectSQL,connectionString);
				// SqlCommandBuilder derives the UPDATE from this SELECT, which needs the table's
				// key column among the selected ones. The bracket prefix and suffix quote column
				// names in the generated SQL.
				SqlCommandBuilder sqlCB = new SqlCommandBuilder(sqlDA);
				sqlCB.QuotePrefix = @"[";
				sqlCB.QuoteSuffix = @"]";
				DataSet ds = new DataSet();
				sqlDA.Fill(ds);
				DataTable dt = ds.Tables[0];					 
				
				dt.Rows[0]["ManagerID"] = l_ManagerID;
				dt.Rows[0]["Title"] = l_Title;
				dt.Rows[0]["Principal"] = l_Principal;
				dt.Rows[0]["PrincipalContact"] = l_PrincipalContact;
				dt.Rows[0]["InitDate"] = l_InitDate;
				dt.Rows[0]["EducateSystem"] = l_EducateSystem;
				dt.Rows[0]["OverDate"] = l_OverDate;
				dt.Rows[0]["OpenDegree"] = l_OpenDegree;			
				dt.Rows[0]["OpenDegree"] = l_OpenDegree;			

				sqlDA.Update(ds);
		
                return true;
			}
			catch (Exception ex)
			{
                l_ErrorInfo = ex.Message;
                CalvaZa.Common.ErrorProcessor.sfWriteErrorLog(ex,"");
                return false;
			}
		}

        /// <summary>
        /// Returns true even when no row matched, because the affected-row count is ignored. Fields
        /// are not cleared, so a later Save selects a missing row and returns false.
        /// </summary>
        public bool Delete(string connectionString)
        {
            try
			{
                if (connectionString == "")
                {
                    connectionString = CalvaZa.Common.AppConfig.UdfConfig["ConnectionString"];
                }

                string strSQL = "DELETE FROM Role_Class WHERE ID=" + l_ID;
				CalvaZa.Common.SqlHelper.ExecuteNonQuery(connectionString,CommandType.Text,strSQL);
                return true;
            }
			catch (Exception ex)
			{
                l_ErrorInfo = ex.Message;
                CalvaZa.Common.ErrorProcessor.sfWriteErrorLog(ex, "");
                return false;
            }

        }
	}
}
