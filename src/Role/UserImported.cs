/*
 * Builds a read-only snapshot of one row of the workUser table, found either by numeric ID or by
 * user name. Each constructor reads the first matching row on the AppConfig connection, then runs
 * a second query on Globals.SiteInfo.jxConnection to add the department name. When no row matches,
 * the fields get empty defaults and userID is 0. On an exception, the error is logged and userID
 * is 0.
 */
using System;
using System.Data.SqlClient;
using CalvaZa.Common;

namespace CalvaZa.Role
{
	public class UserImported
	{
	    /// <summary>
	    /// Backing fields are written only by the constructors, and the properties below expose
	    /// them without setters.
	    /// </summary>
	    private int l_userID;
	    private string l_userName;
	    private string l_trueName;
	    private string l_idNumber;
	    private int l_deptId;
	    /// <summary>
	    /// Not a workUser column: it is filled by the separate dept lookup, and it stays null when
	    /// that lookup finds no row.
	    /// </summary>
	    private string l_deptName;
	    private string l_myDuty;
	    private DateTime l_regTime;
	    private string l_regIP;

	    public int userID
	    {
            get { return l_userID; }
	    }
        public string userName
        {
            get { return l_userName; }
        }

        public string trueName
        {
            get { return l_trueName; }
        }
        public string idNumber
        {
            get { return l_idNumber; }
        }
	    public string myDuty
	    {
            get { return l_myDuty; }
	    }
	    public int deptId
	    {
            get { return l_deptId; }
	    }
        public string deptName
        {
            get { return l_deptName; }
        }
	    public string regIP
	    {
            get { return l_regIP; }
	    }
	    public DateTime regTime
	    {
            get { return l_regTime; }
	    }
	    /// <summary>
		/// 构造函数，获取UserImported的内容，userID作为输入参数。
		/// </summary>
		/// <param name="userID">userID</param>
		public UserImported(int userID)
		{
			// Declared outside the try so the catch block can close the reader if a later step
			// throws.
			SqlDataReader sdrUserInfo = null;
			try
			{
				string strSqlString = "SELECT * FROM workUser WHERE userID=" + userID;

				sdrUserInfo = SqlHelper.ExecuteReader(AppConfig.UdfConfig["Jx001ConnectionString"], System.Data.CommandType.Text, strSqlString);
				// Only the first row is read; any further rows with the same userID are ignored.
				if(sdrUserInfo.Read())
				{
                    // The int and DateTime columns use direct casts, so a DBNull value throws and
                    // control goes to the catch block. The string columns go through
                    // StrHelper.sfGetFieldValue instead.
                    l_userID = (int)sdrUserInfo["userID"];
                    l_userName = StrHelper.sfGetFieldValue(sdrUserInfo, "userName");
                    l_trueName = StrHelper.sfGetFieldValue(sdrUserInfo, "truename");
                    l_idNumber = StrHelper.sfGetFieldValue(sdrUserInfo, "idNumber");
                    l_myDuty = StrHelper.sfGetFieldValue(sdrUserInfo, "myDuty");
                    l_regTime = (DateTime)sdrUserInfo["regTime"];
                    l_regIP = StrHelper.sfGetFieldValue(sdrUserInfo, "regIP");
                    l_deptId = (int)sdrUserInfo["deptId"];

                    // The ID just read keys the second query; for example, deptId 7 gives "SELECT
                    // deptName FROM dept WHERE deptId=7".
                    strSqlString = "SELECT deptName FROM dept WHERE deptId=" + l_deptId;
                    SqlDataReader sdr=SqlHelper.ExecuteReader(Globals.SiteInfo.jxConnection,System.Data.CommandType.Text, strSqlString);
                    // Without a matching dept row, l_deptName keeps its default of null rather
                    // than the "" set in the not-found branch.
                    if (sdr.Read())
                        l_deptName = sdr[0].ToString();
                    sdr.Close();
				}
				else
				{
					//记录不存在，则设置为默认值
                    l_userID = 0;
                    l_userName = "";
                    l_trueName = "";
                    l_idNumber = "";
                    l_myDuty = "";
                    l_deptId = 0;
                    l_deptName = "";
                    // regTime gets the construction time, so callers should test userID == 0, not
                    // regTime, to detect a missing user.
                    l_regTime = DateTime.Now;
                    l_regIP = "";
				}
				sdrUserInfo.Close();
			}
			catch (Exception e)
			{
				// Fields assigned before the exception keep their values; only userID is reset.
				if (sdrUserInfo != null) sdrUserInfo.Close();
				// Errors are logged and swallowed, so construction always succeeds; userID goes
				// back to 0, as for a missing user, so the caller can tell that the load failed.
				l_userID = 0;
				ErrorProcessor.sfWriteErrorLog(e,"");
			}
		}

		/// <summary>
		/// Same steps as the ID constructor, but the name passes through StrHelper.sfGetSqlString
		/// before it is appended to the query.
		/// </summary>
		public UserImported(string UserName)
		{
			SqlDataReader sdrUserInfo = null;
			try
			{
				string strSqlString = "SELECT * FROM workUser WHERE userName=" + StrHelper.sfGetSqlString(UserName);

				sdrUserInfo = SqlHelper.ExecuteReader(AppConfig.UdfConfig["Jx001ConnectionString"], System.Data.CommandType.Text, strSqlString);
				// The query has no ORDER BY, so if several rows share the name, which one is read
				// is up to the server.
				if(sdrUserInfo.Read())
				{
                    l_userID = (int)sdrUserInfo["userID"];
                    l_userName = StrHelper.sfGetFieldValue(sdrUserInfo, "userName");
                    l_trueName = StrHelper.sfGetFieldValue(sdrUserInfo, "truename");
                    l_idNumber = StrHelper.sfGetFieldValue(sdrUserInfo, "idNumber");
                    l_myDuty = StrHelper.sfGetFieldValue(sdrUserInfo, "myDuty");
                    l_regTime = (DateTime)sdrUserInfo["regTime"];
                    l_regIP = StrHelper.sfGetFieldValue(sdrUserInfo, "regIP");
                    l_deptId = (int)sdrUserInfo["deptId"];

                    strSqlString = "SELECT deptName FROM dept WHERE deptId=" + l_deptId;
                    SqlDataReader sdr = SqlHelper.ExecuteReader(Globals.SiteInfo.jxConnection, System.Data.CommandType.Text, strSqlString);
                    if (sdr.Read())
                        l_deptName = sdr[0].ToString();
                    sdr.Close();
				}
				else
				{
					//记录不存在，则设置为默认值
                    l_userID = 0;
                    l_userName = "";
                    l_trueName = "";
                    l_idNumber = "";
                    l_myDuty = "";
                    l_regTime = DateTime.Now;
                    l_regIP = "";
                    l_deptId = 0;
                    l_deptName = "";
				}
				sdrUserInfo.Close();
			}
			catch (Exception e)
			{
				if (sdrUserInfo != null) sdrUserInfo.Close();
				// As in the ID constructor, this marks the object as not loaded.
				l_userID = 0;
				ErrorProcessor.sfWriteErrorLog(e,"");
			}
		}
    }
}
