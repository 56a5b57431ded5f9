/*
 * Holds site-wide settings as static fields shared by the whole application domain and fills them
 * through Init. Init first pulls connection strings from AppConfig.UdfConfig. It then reads the
 * first row of Parameter_Site over the main connection and copies its columns into the fields, or
 * falls back to built-in defaults when no row comes back. ReadVistiNumber does not depend on Init
 * and counts rows in Log_VisitSite. Both methods log exceptions through ErrorProcessor instead of
 * throwing them.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Web;
using Microsoft.VisualBasic;
using CalvaZa.Common;

namespace CalvaZa.Globals
{
	public sealed class SiteInfo
	{
        /// <summary>
        /// Init sets this to false only after a successful read; a failed Init leaves it unchanged.
        /// </summary>
        public static bool blnLock;
        public static string DptCode;
        public static string DptName;
        public static string Copyright;
        public static string Version;
        public static string ReleaseDate;
        public static string Address;
        public static string Tel;
        public static bool blnApplyIpRedList;
        public static bool blnMustCetified;
        public static bool blnEnableSuperCertify;
        public static System.DateTime AppDeployTime;
        public static System.DateTime AppStartTime;
        public static string MilinsConnectionString;
        public static string dbConnection;
        public static string iimsConnectString;
        public static string jxConnection;
        public static string jxLoginPage;
        public static string siteTheme;
        public static bool blnVerifyReaderByCheckCode;
        
        /// <summary>
        /// 产品名称
        /// </summary>
        public static string producName;
		
        /// <summary>
        /// 产品的版本编号
        /// </summary>
        public static int productVersion;

        /// <summary>
        /// Must run before any code reads these fields. The catch only closes the reader and logs,
        /// so after a failure the fields assigned before the exception hold new values and the rest
        /// keep their old ones.
        /// </summary>
        public static void Init()
		{
			System.Data.SqlClient.SqlDataReader dr = null;
			try
			{
                producName = "军校数字图书馆网站框架";
                productVersion = 0;

                //读取数据库连接
                dbConnection = AppConfig.UdfConfig["ConnectionString"];
                iimsConnectString = AppConfig.UdfConfig["IimsConnectionString"];
                jxConnection = AppConfig.UdfConfig["Jx001ConnectionString"];
                jxLoginPage = AppConfig.UdfConfig["Jx001LoginPage"];

                //获取系统当前使用的界面主题
                siteTheme = "NormalThemes";

				string strSQL = "SELECT * FROM Parameter_Site";
				dr = CalvaZa.Common.SqlHelper.ExecuteReader(dbConnection, System.Data.CommandType.Text, strSQL);
				// Only the first row is used; any further rows are ignored.
				if(dr.Read())
				{
                    DptCode = CalvaZa.Common.StrHelper.sfGetFieldValue(dr, "DptCode");
					DptName= CalvaZa.Common.StrHelper.sfGetFieldValue(dr,"DptName");
					Copyright = CalvaZa.Common.StrHelper.sfGetFieldValue(dr["Copyright"]);
					Version = CalvaZa.Common.StrHelper.sfGetFieldValue(dr["Version"]);
					ReleaseDate = CalvaZa.Common.StrHelper.sfGetFieldValue(dr["ReleaseDate"]);
					Address = CalvaZa.Common.StrHelper.sfGetFieldValue(dr["Address"]);
					Tel = CalvaZa.Common.StrHelper.sfGetFieldValue(dr["Tel"]);
                    // Convert.ToDateTime and the bool casts throw on a DBNull column. That skips
                    // the remaining assignments and blnLock and ends in the catch.
                    AppDeployTime = Convert.ToDateTime(dr["AppDeployTime"]);
                    blnApplyIpRedList = (bool)dr["ApplyIpRedList"];
                    blnMustCetified = (bool)dr["MustCetified"];
                    blnEnableSuperCertify = (bool)dr["EnableSuperCertify"];                  
                    // DBNull.ToString() yields an empty string, so a null column gives "" here.
                    MilinsConnectionString = dr["MilinsConnectionString"].ToString();    
                    blnVerifyReaderByCheckCode = (bool)dr["VerifyReaderByCheckCode"];     
                }
                else
                {
                    DptName = "学院图书馆";
                    Copyright = "©2006-" + DateTime.Now.Year + " 示例主管单位 版权所有 示例书院图书馆提供技术支持";
                    // Joins the Title and Version reported by ConsoleApplicationBase.Info with "
                    // Ver ".
                    Version = new Microsoft.VisualBasic.ApplicationServices.ConsoleApplicationBase().Info.Title + " Ver " + new Microsoft.VisualBasic.ApplicationServices.ConsoleApplicationBase().Info.Version.ToString();
                    ReleaseDate = DateTime.Now.ToShortDateString();
                    DptCode = "000";
                    Address = "";
                    Tel = "";
                    AppDeployTime = DateTime.Now;
                    blnApplyIpRedList = false;
                    blnMustCetified = false;
                    blnEnableSuperCertify = false;
                    MilinsConnectionString = "";
                    blnVerifyReaderByCheckCode = false;
                }
                dr.Close();
				blnLock = false;
            }
			catch(Exception ex)
			{
                if (dr != null) dr.Close();
                CalvaZa.Common.ErrorProcessor.sfWriteErrorLog(ex,"");
			}
        }

        /// <summary>
        /// Reads the connection string from configuration directly, so it works even if Init has
        /// not run. Any failure is logged and yields 0, which is the same result as an empty table.
        /// </summary>
        public static int ReadVistiNumber()
        {
            int intNums = 0;
            try
            {

                string strSQL = "SELECT COUNT(ID) FROM Log_VisitSite";
                System.Data.SqlClient.SqlDataReader dr = CalvaZa.Common.SqlHelper.ExecuteReader(CalvaZa.Common.AppConfig.UdfConfig["ConnectionString"], CommandType.Text, strSQL);
                dr.Read();
                intNums = (int)dr[0];
                dr.Close();  
            }
            catch (Exception ex)
            {
                CalvaZa.Common.ErrorProcessor.sfWriteErrorLog(ex, "");
            }
            return intNums;
        }
	}
}
