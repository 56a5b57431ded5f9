/*
 * Decides whether a user may open a record of a project, given the record's secrecy level and
 * whether only its metadata is wanted. It first finds the project's access item for the user's
 * privilege group in a dictionary held on the shared global data, creating and caching one if
 * absent. For full access it then counts the past hour's and day's downloads in UnionSearch_Log
 * against that item's limits. It looks up the record's level code in Parameter_SecurityCode and
 * compares it with the item's value for that level. Any exception is logged and the answer is
 * false.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using CalvaZa.Common;

namespace CalvaZa.ACL
{
    public sealed class Acl2RecsourceCheckor
    {
        /// <summary>
        /// Returns true only when no download limit is exceeded and the level's ACL value allows
        /// the requested kind of access; every other path, including errors, leaves the result
        /// false.
        /// </summary>
        public static bool CheckAccessToRecord(Globals.GlobalData objGlobalData, Role.User objUser, string clientIP, int ProjectID, string RecordSecretlevel, bool blnOnlyViewMetedata)
        {
            bool blnOut = false;
            try
            {
                ProjectAclItem objProjectAcl;

                //获取项目资源指标
                string strKey = objUser.PrivilegeGroup + "-" + ProjectID;
                if (objGlobalData.PrivilegeGroupResourceAclDictionary.ContainsKey(strKey))
                {
                    objProjectAcl = objGlobalData.PrivilegeGroupResourceAclDictionary[strKey];
                }
                else
                {
                    objProjectAcl = new ProjectAclItem(objUser.PrivilegeGroup, ProjectID);
                    // The new item is stored in the shared dictionary, so later calls for the same
                    // pair reuse it instead of building another.
                    objGlobalData.PrivilegeGroupResourceAclDictionary.Add(strKey, objProjectAcl);
                }

                // Download quotas are checked only for full access; metadata-only views never hit
                // the log queries.
                if (blnOnlyViewMetedata == false)
                {
                    //[1]先从日志中判断用户是否超标

                    int intQueryResulcount;
                    IDataReader LocalReader;

                    intQueryResulcount = 0;

                    // A limit of zero or less means no hourly limit, and the query is skipped.
                    if (objProjectAcl.RestrictPerHour > 0)
                    {

                        // UserID 0 is counted per client IP across all projects; any other user is
                        // counted per project across all IPs.
                        if (objUser.UserID == 0)
                        {
                            //限制访问
                            LocalReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"],
                                CommandType.Text,
                               "SELECT COUNT(ID) FROM UnionSearch_Log WHERE [ExecuteTime]>DATEADD(hour,-1,GETDATE()) AND Download=1 AND UserID=@UserID AND ClientIp=@ClientIp",
                                new SqlParameter("@UserID", objUser.UserID.ToString()),
                                new SqlParameter("@ClientIp", clientIP));
                        }
                        else
                        {
                            //限制访问
                            LocalReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"],
                                CommandType.Text,
                               "SELECT COUNT(ID) FROM UnionSearch_Log WHERE [ExecuteTime]>DATEADD(hour,-1,GETDATE()) AND Download=1 AND UserID=@UserID AND ProjectID=@ProjectID",
                                new SqlParameter("@UserID", objUser.UserID.ToString()),
                                new SqlParameter("@ProjectID", ProjectID));
                        }

                        // COUNT returns one row even when nothing matches, so Read and the int
                        // cast of column 0 expect that single value.
                        LocalReader.Read();
                        intQueryResulcount = (int)LocalReader[0];
                        LocalReader.Close();

                        // The test is strictly greater: with RestrictPerHour 10, a count of 10
                        // still passes and 11 is refused.
                        if (intQueryResulcount > objProjectAcl.RestrictPerHour)
                        {
                            return false;
                        }
                    }

                    // The day window is the last 24 hours from the database server's clock, not
                    // the calendar day.
                    if (objProjectAcl.RestrictPerDay > 0)
                    {

                        if (objUser.UserID == 0)
                        {
                            //限制访问
                            LocalReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"],
                                CommandType.Text,
                               "SELECT COUNT(ID) FROM UnionSearch_Log WHERE [ExecuteTime]>DATEADD(day,-1,GETDATE()) AND Download=1 AND UserID=@UserID AND ClientIp=@ClientIp",
                                new SqlParameter("@UserID", objUser.UserID.ToString()),
                                new SqlParameter("@ClientIp", clientIP));
                        }
                        else
                        {
                            //限制访问
                            LocalReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"],
                                CommandType.Text,
                               "SELECT COUNT(ID) FROM UnionSearch_Log WHERE [ExecuteTime]>DATEADD(day,-1,GETDATE()) AND Download=1 AND UserID=@UserID AND ProjectID=@ProjectID",
                                new SqlParameter("@UserID", objUser.UserID.ToString()),
                                new SqlParameter("@ProjectID", ProjectID));
                        }

                        LocalReader.Read();
                        intQueryResulcount = (int)LocalReader[0];
                        LocalReader.Close();

                        if (intQueryResulcount > objProjectAcl.RestrictPerDay)
                        {
                            return false;
                        }
                    }
                }

                //确定密级对应密级码
                int intSecCode;
                // A record with no level is treated as code 0, the public level.
                if (RecordSecretlevel == null)
                {
                    intSecCode = 0; //公开
                }
                else
                {
                    // Characters holds level names wrapped in '#', so matching "%#NB#%" finds "NB"
                    // in a value like "#NB#MM#" but not inside a longer name; only the first row
                    // is read.
                    IDataReader LocalReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"],
                        CommandType.Text,
                          "SELECT Code FROM Parameter_SecurityCode WHERE Characters LIKE @Characters",
                          new SqlParameter("@Characters", "%#" + RecordSecretlevel + "#%"));
                    if (LocalReader.Read())
                    {
                        intSecCode = (int)LocalReader[0];
                    }
                    else
                    {
                        // An unknown level name also falls back to code 0.
                        intSecCode = 0; //公开
                    }
                    LocalReader.Close();
                }

                // Codes 0 to 4 pick the GK, NB, MM, JiM and JM fields; any other code matches no
                // case and the result stays false.
                switch (intSecCode)
                {
                    //"GK"
                    case 0:	//Fill GKs
                        // In each case a value of 2 grants both full and metadata access, 1 grants
                        // metadata only, and anything else denies. Example: MM = 1 with code 2
                        // gives true for a metadata request and false for a full one.
                        if (objProjectAcl.GK == 2)
                        {
                            blnOut = true;
                        }
                        else if (objProjectAcl.GK == 1)
                        {
                            if (blnOnlyViewMetedata == true)
                            {
                                blnOut = true;
                            }
                        }

                        break;
                    //"NB"
                    case 1: //Fill NBs

                        if (objProjectAcl.NB == 2)
                        {
                            blnOut = true;
                        }
                        else if (objProjectAcl.NB == 1)
                        {
                            if (blnOnlyViewMetedata == true)
                            {
                                blnOut = true;
                            }
                        }
                        break;
                    //"MM"
                    case 2: // Fill MMs

                        if (objProjectAcl.MM == 2)
                        {
                            blnOut = true;
                        }
                        else if (objProjectAcl.MM == 1)
                        {
                            if (blnOnlyViewMetedata == true)
                            {
                                blnOut = true;
                            }
                        }
                        break;
                    //"JiM"	
                    case 3: // Fill JiMs

                        if (objProjectAcl.JiM == 2)
                        {
                            blnOut = true;
                        }
                        else if (objProjectAcl.JiM == 1)
                        {
                            if (blnOnlyViewMetedata == true)
                            {
                                blnOut = true;
                            }
                        }
                        break;
                    //"JM"	
                    case 4: // Fill JMs

                        if (objProjectAcl.JM == 2)
                        {
                            blnOut = true;
                        }
                        else if (objProjectAcl.JM == 1)
                        {
                            if (blnOnlyViewMetedata == true)
                            {
                                blnOut = true;
                            }
                        }
                        break;

                }
            }
            catch (Exception ex)
            {
                // Errors such as a failed query or a missing connection-string key are logged and
                // swallowed, so the caller sees a denial rather than an exception.
                Common.ErrorProcessor.sfWriteErrorLog(ex, "");
            }

            return blnOut;

        }
    }
}
