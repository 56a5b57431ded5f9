/*
 * Represents one Role_Librarian record that links a user account to a staff department, with a
 * permission level, an access list, profile text and a photo. The constructor loads the record.
 * Save checks that the linked User and Staff exist and that the caller may write, then inserts or
 * updates. Delete removes the record inside a transaction. Failures are caught in these methods
 * and stored in ErrorInfo, either as a SysInfos error text or as the exception message, and Save
 * and Delete then return false. ID 0 means no stored record, and an empty connection string means
 * the configured default.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace CalvaZa.Role
{
	public class Librarian
	{
		
		private int l_ID;
		private int l_UserID;
		private int l_Level;
		private int l_StaffID;
		private string l_FunctionACL;
		private string l_Profession;
		private string l_EducationLevel;
		private string l_TechnicalTitle;
		private string l_ServiceRange;
		private string l_Biography;
		private string l_TelCode;
		private string l_EMail;
		private byte[] l_Photo;
		private string l_ErrorInfo;

        /// <summary>
        /// 返回馆员的唯一编号
        /// </summary>
        public int ID
        {
			get {  return l_ID; }
		}

        /// <summary>
        /// 返回馆员帐号指向的共通用户编号
        /// </summary>
        public int UserID
        {
			get { return l_UserID; }
		}

        /// <summary>
        /// 返获馆员帐号指向的共通用户对象
        /// </summary>
        public User User
        {
			// Builds a new User on each read with an empty connection string; nothing is cached,
			// so repeated reads construct repeated objects.
			get { return new User(l_UserID, ""); }
		}

        /// <summary>
        /// 返回或指定馆员的管理权限级别
        /// </summary>
        public int Level
        {
			get { return l_Level; }
			set { l_Level = value; }
		}

        /// <summary>
        /// 返回馆员的权限级别称谓
        /// </summary>
        public string LevelTitle
        {
			// l_Level is used directly as the index into the title table, so it has to lie within
			// that table's range.
			get{ return CalvaZa.Common.SysInfos.Enum.Title_LibrariabLevel[l_Level]; }
		}

        /// <summary>
        /// 返回或指定馆员所属部门的编号
        /// </summary>
        public int StaffID
        {
			get { return l_StaffID; }
			set { l_StaffID = value; }
		}

        /// <summary>
        /// 返回馆员的所属部门对象
        /// </summary>
        public Staff Staff
        {
			// Like User, this constructs a fresh Staff from l_StaffID on every read.
			get { return new Staff(l_StaffID, ""); }
		}

        /// <summary>
        /// 返回或指定馆员的管理权限配置信息
        /// </summary>
        public string FunctionACL
        {
			get { return l_FunctionACL; }
			set { l_FunctionACL= value; }
		}

        /// <summary>
        /// 返回或指定馆员的专业背景
        /// </summary>
        public string Profession
        {
			get { return l_Profession; }
			set { l_Profession = value; }
		}

        /// <summary>
        /// 返回或指定馆员的学历
        /// </summary>
        public string EducationLevel
        {
			get { return l_EducationLevel; }
			set { l_EducationLevel= value; }
		}

        /// <summary>
        /// 返回或指定馆员的技术职称
        /// </summary>
        public string TechnicalTitle
        {
			get { return l_TechnicalTitle; }
			set { l_TechnicalTitle = value; }
		}

        /// <summary>
        /// 返回或指定馆员的服务范围
        /// </summary>
        public string ServiceRange
        {
			get { return l_ServiceRange; }
			set { l_ServiceRange = value; }
		}

        /// <summary>
        /// 返回或设置馆员简介
        /// </summary>
        public string Biography
        {
			get { return l_Biography; }
			set { l_Biography = value; }
		}

        /// <summary>
        /// 返回或指定馆员的联系电话
        /// </summary>
        public string TelCode
        {
			get { return l_TelCode; }
			set { l_TelCode = value; }
		}

        /// <summary>
        /// 返回或指定馆员的办公邮箱
        /// </summary>
        public string EMail
        {
			get { return l_EMail; }
			set { l_EMail = value; }
		}

        /// <summary>
        /// 返回或指定馆员的照片数据，以二进制的形式保存
        /// </summary>
        public byte[] Photo
        {
			get {  return l_Photo; }
			set {  l_Photo = value; }
		}

        /// <summary>
        /// 返回错误信息
        /// </summary>
        public string ErrorInfo
        {
			get { return l_ErrorInfo; }
		}
        


        /// <summary>
        /// 构造函数
        /// </summary>
		public Librarian(int pID, string connectionString)
		{
			try
			{
                if (connectionString == "")
                {
                    connectionString = CalvaZa.Common.AppConfig.UdfConfig["ConnectionString"];
                }


                l_ErrorInfo = "";
				l_ID = 0;
				l_UserID = 0;
				// A new librarian starts at level 3 unless a row is loaded or Level is set.
				l_Level = 3;
				l_StaffID = 0;
				l_FunctionACL = "";
				l_Profession = "";
				l_EducationLevel = "";
				l_TechnicalTitle = "";
				l_ServiceRange = "";
				l_Biography = "";
				l_TelCode = "";
				l_EMail = "";

				l_Photo = null;

				if(pID>0)
				{
                    string strSQL = "SELECT * FROM Role_Librarian WHERE ID=" + pID;
					SqlDataReader dr = CalvaZa.Common.SqlHelper.ExecuteReader(connectionString,CommandType.Text,strSQL);
					if(dr.Read())
					{
						l_ID = (int)dr["ID"];
						l_UserID = (int)dr["UserID"];
						l_Level = (int)dr["Level"];
						l_StaffID = (int)dr["StaffID"];
						l_FunctionACL = dr["FunctionACL"].ToString();
						l_Profession = dr["Profession"].ToString();
						l_EducationLevel = dr["EducationLevel"].ToString();
						l_TechnicalTitle = dr["TechnicalTitle"].ToString();
						l_ServiceRange = dr["ServiceRange"].ToString();
						l_Biography = dr["Biography"].ToString();
						l_TelCode = dr["TelCode"].ToString();
						l_EMail = dr["EMail"].ToString();
                        // A DBNull photo becomes null; any other value must be a byte array or the
                        // cast throws.
                        l_Photo = Microsoft.VisualBasic.Information.IsDBNull(dr["Photo"]) ? null : (System.Byte[])dr["Photo"];
					}
					else
					{
                        l_ErrorInfo = CalvaZa.Common.SysInfos.Error_Librarian_InvalidAccount;
                    }
					dr.Close();				
                }
			}
			catch(Exception ex)
			{
				l_ErrorInfo = ex.Message;
				CalvaZa.Common.ErrorProcessor.sfWriteErrorLog(ex,"");
			}
		}

        /// <summary>
        /// 保存馆员的信息
        /// </summary>
        public bool Save(User objUser, string connectionString)
        {
            bool blnSuccess = false;
            try
            {
                if (connectionString == "")
                {
                    connectionString = CalvaZa.Common.AppConfig.UdfConfig["ConnectionString"];
                }


                // The existence checks run before the permission check, so a caller without rights
                // can still get the invalid-user or invalid-staff message first. Each check treats
                // a loaded ID of 0 as missing.
                User _user = new User(l_UserID, connectionString);
                if (_user.ID == 0)
                {
                    l_ErrorInfo = CalvaZa.Common.SysInfos.Error_Librarian_InvalidUserID;
                    return blnSuccess;
                }

                Staff _staff = new Staff(l_StaffID, connectionString);
                if (_staff.ID == 0)
                {
                    l_ErrorInfo = CalvaZa.Common.SysInfos.Error_Librarian_InvalidStaffID;
                    return blnSuccess;
                }

                // Only group 1 may insert: a new record has ID 0, which no librarian's own ID
                // matches.
                if (objUser.PrivilegeGroup == 1 || (this.l_ID != 0 && objUser.LibrarianID == this.l_ID))
                {
                    // The insert writes only UserID and StaffID and reads the new identity back.
                    // The update below fills the remaining columns, and it also runs for existing
                    // records.
                    if (l_ID == 0)
                    {
                        string strInsertSQL = "INSERT INTO Role_Librarian(UserID," +
                            "StaffID) VALUES(" + l_UserID + "," + l_StaffID + "); SELECT CAST(@@IDENTITY AS int)";
                        SqlDataReader dr = CalvaZa.Common.SqlHelper.ExecuteReader(connectionString, CommandType.Text, strInsertSQL);
                        dr.Read();
                        l_ID = (int)dr[0];
                        dr.Close();
                    }

                    string strSelectSQL = "SELECT * FROM Role_Librarian WHERE ID=" + l_ID;
                    SqlDataAdapter sqlDA = new SqlDataAdapter(strSelectSQL, connectionString);
                    SqlCommandBuilder sqlCB = new SqlCommandBuilder(sqlDA);
                    sqlCB.QuotePrefix = @"[";
                    sqlCB.QuoteSuffix = @"]";
                    DataSet ds = new DataSet();
                    // The table is named Role_Librarian in both Fill and Update, so the adapter
                    // writes back the same DataTable it filled.
                    sqlDA.Fill(ds, "Role_Librarian");
                    DataTable dt = ds.Tables["Role_Librarian"];
                    // Rows[0] throws if the select returned no row; the outer catch turns that
                    // into a false result with the exception message.
                    dt.Rows[0]["UserID"] = l_UserID;
                    dt.Rows[0]["Level"] = l_Level;
                    dt.Rows[0]["StaffID"] = l_StaffID;
                    dt.Rows[0]["FunctionACL"] = l_FunctionACL;
                    dt.Rows[0]["Profession"] = l_Profession;
                    dt.Rows[0]["EducationLevel"] = l_EducationLevel;
                    dt.Rows[0]["TechnicalTitle"] = l_TechnicalTitle;
                    dt.Rows[0]["ServiceRange"] = l_ServiceRange;
                    dt.Rows[0]["Biography"] = l_Biography;
                    dt.Rows[0]["TelCode"] = l_TelCode;
                    dt.Rows[0]["EMail"] = l_EMail;
                    dt.Rows[0]["Photo"] = l_Photo;
                    sqlDA.Update(ds, "Role_Librarian");
                    blnSuccess = true;
                }
                else
				{
					// Reached, for example, when a caller in privilege group 2 with LibrarianID 7
					// saves record 9.
					l_ErrorInfo = CalvaZa.Common.SysInfos.Error_Librarian_UpdateDenied;
				}
			}
			catch(Exception ex)
			{
                l_ErrorInfo = ex.Message;
                CalvaZa.Common.ErrorProcessor.sfWriteErrorLog(ex,"");
			}
            return blnSuccess;
        }


        /// <summary>
        /// 注销馆员的帐号
        /// </summary>
        public bool Delete(User objUser, string connectionString)
        {
            bool blnSuccess = false;
            try
			{

                if (connectionString == "")
                {
                    connectionString = CalvaZa.Common.AppConfig.UdfConfig["ConnectionString"];
                }

                // The same rights as Save but without the l_ID test: privilege group 1, or a
                // caller whose LibrarianID equals this record's ID.
                if (objUser.PrivilegeGroup == 1 || objUser.LibrarianID == this.l_ID)
                {
                    SqlConnection objConnection = new SqlConnection(connectionString);
                    objConnection.Open();
                    SqlCommand objSqlCommand = objConnection.CreateCommand();
                    // The single delete runs inside a transaction that is committed on success and
                    // rolled back on any error in the inner block. Errors while opening the
                    // connection or starting the transaction go to the outer catch instead.
                    SqlTransaction objTransaction = objConnection.BeginTransaction();
                    objSqlCommand.Connection = objConnection;
                    objSqlCommand.Transaction = objTransaction;
                    try
                    {
                        string strSQL = "DELETE FROM Role_Librarian WHERE ID=" + this.l_ID;
                        objSqlCommand.CommandText = strSQL;
                        objSqlCommand.ExecuteNonQuery();

                        objTransaction.Commit();
                        blnSuccess = true;
                    }
                    catch (Exception e)
                    {
                        objTransaction.Rollback();
                        l_ErrorInfo = e.Message;
                        CalvaZa.Common.ErrorProcessor.sfWriteErrorLog(e, "");
                    }
                    // Reached after both commit and rollback, so the connection is closed on
                    // either inner path.
                    objConnection.Close();
                }
                else
				{
					l_ErrorInfo = CalvaZa.Common.SysInfos.Error_Librarian_DeleteDenied;
				}
			}
			catch(Exception ex)
			{
                l_ErrorInfo = ex.Message;
                CalvaZa.Common.ErrorProcessor.sfWriteErrorLog(ex,"");
			}
            return blnSuccess;
        }
    }
}
