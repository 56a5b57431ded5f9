/*
 * Maps one Role_Student row, which ties a student's number, department and RtxID to a user account
 * and a class. The constructor loads by ID. Save validates the linked User and ClassList and then
 * inserts or updates. Delete removes the row by ID. A PIN is created once, at insert, and Save
 * never changes it afterwards; RegistTime and PIN are read-only to callers. Errors go to ErrorInfo
 * and the log instead of being thrown.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace CalvaZa.Role
{
	public class Student
	{
		private int l_ID;
		private string l_Name;
		private int l_UserID;
		private int l_ClassID;
		private string l_StudentNumber;
		private string l_Department;
		private DateTime l_RegistTime;
		private string l_RtxID;
		private string l_PIN;
		private string l_ErrorInfo;

        public int ID
        {
            get { return l_ID; }
        }

        public string Name
        {
            get { return l_Name; }
            set { l_Name = value; }
        }

        public int UserID
        {
            get { return l_UserID; }
            set { l_UserID = value; }
        }

        public int ClassID
        {
            get { return l_ClassID; }
            set { l_ClassID = value; }
        }

        public string StudentNumber
        {
            get { return l_StudentNumber; }
            set { l_StudentNumber = value; }
        }

        public string Department
        {
            get { return l_Department; }
            set { l_Department = value; }
        }

        public DateTime RegistTime
        {
            get { return l_RegistTime; }
        }

        public string RtxID
        {
            get { return l_RtxID; }
            set { l_RtxID = value; }
        }

        public object PIN
        {
            get { return l_PIN; }
        }

        public object ErrorInfo
        {
            get { return l_ErrorInfo; }
        }

        /// <summary>
        /// A pID of 0 or less, or no matching row, leaves ID at 0 and the defaults in place;
        /// RegistTime defaults to the moment of construction.
        /// </summary>
        public Student(int pID, string connectionString)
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
                l_Name = "";
				l_UserID = 0;
				l_ClassID = 0;
				l_StudentNumber = "";
				l_Department = "";
				l_RegistTime = DateTime.Now;
				l_RtxID = "";
				l_PIN = "";

				if(pID>0)
				{
					string strSQL = "SELECT * FROM Role_Student WHERE ID="+pID;
					dr = CalvaZa.Common.SqlHelper.ExecuteReader(connectionString,CommandType.Text,strSQL);
					if(dr.Read())
					{
                        // ID is set before the reads, so a failed cast leaves ID equal to pID with
                        // partly filled fields.
                        l_ID = pID;
                        l_Name = dr["Name"].ToString();
						l_UserID = (int)dr["UserID"];
						l_ClassID = (int)dr["ClassID"];
						l_StudentNumber = dr["StudentNumber"].ToString();
						l_Department = dr["Department"].ToString();
						l_RegistTime = (DateTime)dr["RegistTime"];
						l_RtxID = dr["RtxID"].ToString();
						l_PIN = dr["PIN"].ToString();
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
        /// Returns false with a SysInfos message when the user or class does not load with a
        /// non-zero ID. Returns false with the exception message on any failure, and true after the
        /// update.
        /// </summary>
        public bool Save(string connectionString)
		{
			try
			{

                if (connectionString == "")
                {
                    connectionString = CalvaZa.Common.AppConfig.UdfConfig["ConnectionString"];
                }

                if (new User(l_UserID, connectionString).ID == 0)
                {
                    this.l_ErrorInfo = CalvaZa.Common.SysInfos.Error_Student_InvalidUserID;
                    return false;
                }
                if (new ClassList(l_ClassID, connectionString).ID == 0)
                {
                    this.l_ErrorInfo = CalvaZa.Common.SysInfos.Error_Student_InvalidInstitutionID;
                    return false;
                }


				string strSQL;
                if (l_ID == 0)
				{	
					// The PIN is three random bytes rendered as hex. BitConverter gives text like
					// "0A-1B-2C", and removing the dashes leaves six uppercase characters,
					// "0A1B2C".
					byte[] pinBytes = new byte[3];
					using (System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
					{
						rng.GetBytes(pinBytes);
					}
					string strTemp = BitConverter.ToString(pinBytes).Replace("-", "");
					// As in ClassList.Save, the insert writes only some columns and reads the new
					// identity back; the update below fills the rest.
					strSQL = "INSERT INTO Role_Student(UserID,ClassID,PIN)"+
						" VALUES(" + l_UserID + "," + l_ClassID + "," + CalvaZa.Common.StrHelper.sfGetSqlString(strTemp) + "); SELECT CAST(@@IDENTITY AS int)";
					SqlDataReader dr= CalvaZa.Common.SqlHelper.ExecuteReader(connectionString,CommandType.Text,strSQL);
					dr.Read();
					l_ID = (int)dr[0];
					// l_PIN changes only after the row insert and the identity read succeed.
					l_PIN = strTemp;
					dr.Close();
				}

                // Rows[0] throws when the query returns nothing, and Save returns false.
                string strSelectSQL = "SELECT * FROM Role_Student WHERE ID=" +  l_ID;
				SqlDataAdapter sqlDA = new SqlDataAdapter(strSelectSQL,connectionString);
				SqlCommandBuilder sqlCB = new SqlCommandBuilder(sqlDA);
				sqlCB.QuotePrefix = @"[";
				sqlCB.QuoteSuffix = @"]";
				DataSet ds = new DataSet();
				sqlDA.Fill(ds);
                DataTable dt = ds.Tables[0];

                dt.Rows[0]["Name"] = l_Name;
                dt.Rows[0]["UserID"] = l_UserID;
                dt.Rows[0]["ClassID"] = l_ClassID;
                dt.Rows[0]["StudentNumber"] = l_StudentNumber;
                dt.Rows[0]["Department"] = l_Department;
                // PIN is not among the updated columns, so an existing PIN stays as it was
                // inserted. RegistTime is written on every Save, so a new student's registration
                // time is the moment this object was constructed.
                dt.Rows[0]["RegistTime"] = l_RegistTime;
                dt.Rows[0]["RtxID"] = l_RtxID;
				sqlDA.Update(ds);
	
                return true;
			}
			catch (Exception ex)
			{
                this.l_ErrorInfo = ex.Message;
                CalvaZa.Common.ErrorProcessor.sfWriteErrorLog(ex, "");
                return false;
			}

		}

        /// <summary>
        /// Deletes by the current ID and returns true whether or not a row matched; with ID 0 the
        /// statement runs against ID=0.
        /// </summary>
        public bool Delete(string connectionString)
        {
            try
			{

                if (connectionString == "")
                {
                    connectionString = CalvaZa.Common.AppConfig.UdfConfig["ConnectionString"];
                }

				string strSQL = "DELETE FROM Role_Student WHERE ID="+l_ID;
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
