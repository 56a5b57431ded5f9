/*
 * Represents one site visit recorded in the Log_VisitSite table. One constructor inserts a new
 * visit row and takes its generated identity as the guest ID; the other reloads an existing visit
 * by ID. Release computes the whole minutes since ArriveTime and writes them back to the same row.
 * Each method falls back to AppConfig.UdfConfig["ConnectionString"] when given an empty connection
 * string, and logs exceptions through ErrorProcessor.sfWriteErrorLog instead of throwing.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Xml.XPath;
using Microsoft.VisualBasic;
using CalvaZa;
using CalvaZa.Common;

namespace CalvaZa.Role
{
    /// <summary>
    /// Guest 访客类
    /// </summary>
    public class Guest
    {
        #region 类的属性
        /// <summary>
        /// Read-only; set only by a constructor, and GlobalData uses it as the key of its
        /// online-user map.
        /// </summary>
        private decimal l_ID;
        /// <summary>
        /// ID属性
        /// </summary>
        public decimal ID
        {
            get
            {
                return l_ID;
            }
        }
        /// <summary>
        /// 0 means no logged-in user; GlobalData.SetUser treats any other value as a user ID.
        /// </summary>
        private int l_UserID;
        /// <summary>
        /// UserID属性
        /// </summary>
        public int UserID
        {
            set
            {
                l_UserID = value;
            }
            get
            {
                return l_UserID;
            }
        }
        private string l_ClientIP;
        /// <summary>
        /// ClientIP属性
        /// </summary>
        public string ClientIP
        {
            set
            {
                l_ClientIP = value;
            }
            get
            {
                return l_ClientIP;
            }
        }
        private string l_Browser;
        /// <summary>
        /// Browser属性
        /// </summary>
        public string Browser
        {
            set
            {
                l_Browser = value;
            }
            get
            {
                return l_Browser;
            }
        }
        private System.DateTime l_ArriveTime;
        /// <summary>
        /// ArriveTime属性
        /// </summary>
        public System.DateTime ArriveTime
        {
            set
            {
                l_ArriveTime = value;
            }
            get
            {
                return l_ArriveTime;
            }
        }
        private int l_ServiceTime;
        /// <summary>
        /// ServiceTime属性
        /// </summary>
        public int ServiceTime
        {
            set
            {
                l_ServiceTime = value;
            }
            get
            {
                return l_ServiceTime;
            }
        }
        #endregion

        /// <summary>
        /// 功能：构造方法
        ///输入：pClientIP：IP
        ///输出：无
        ///参数：无
        /// </summary>
        public Guest(string pClientIP, string pBrowser, string connectionString)
        {
            try
            {
                //初始化数据库连接
                if (connectionString =="")
                {
                    connectionString = AppConfig.UdfConfig["ConnectionString"];
                }
                string strSql = "INSERT INTO Log_VisitSite(ClientIP,Browser) VALUES(";
                strSql = strSql + "@ClientIP,";
                // SELECT @@IDENTITY in the same batch returns the new row's identity as a SQL
                // numeric, which is why it is read with GetDecimal.
                strSql = strSql + "@Browser);SELECT @@IDENTITY";
                SqlDataReader objResult = SqlHelper.ExecuteReader(connectionString, System.Data.CommandType.Text, strSql,
                    new SqlParameter("@ClientIP", (object)pClientIP ?? DBNull.Value),
                    new SqlParameter("@Browser", (object)pBrowser ?? DBNull.Value));
                objResult.Read();
                l_ID = objResult.GetDecimal(0);
                objResult.Close();
                // These fields are set only after the insert succeeds; on failure the object keeps
                // ID 0, a null ClientIP and DateTime.MinValue as ArriveTime.
                l_UserID = 0;
                l_ClientIP = pClientIP;
                l_Browser = pBrowser;
                l_ArriveTime = DateTime.Now;
                l_ServiceTime = 0;
            }
            catch (Exception ex)
            {
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }
        }
        public Guest(decimal pGuestID, string connectionString)
        {
            try
            {
                if (connectionString == "")
                {
                    connectionString = AppConfig.UdfConfig["ConnectionString"];
                }
                string strSql = "SELECT * FROM Log_VisitSite WHERE ID=" + pGuestID.ToString();
                SqlDataReader objResult = SqlHelper.ExecuteReader(connectionString, System.Data.CommandType.Text, strSql);
                // When no row matches, fields get neutral defaults but l_ID stays 0 rather than
                // the requested ID.
                if (objResult.Read())
                {
                    l_ID = pGuestID;
                    // The casts require UserID and ServiceTime to be int and ArriveTime a
                    // datetime; a NULL or another type throws, and the catch keeps only the fields
                    // assigned before it.
                    l_UserID = (int)objResult["UserID"];
                    l_ClientIP = objResult["ClientIP"].ToString();
                    l_Browser = objResult["Browser"].ToString();
                    l_ArriveTime = (DateTime)objResult["ArriveTime"];
                    l_ServiceTime = (int)objResult["ServiceTime"];
                }
                else
                {
                    l_UserID = 0;
                    l_ClientIP = "";
                    l_Browser = "";
                    l_ArriveTime = DateTime.Now;
                    l_ServiceTime = 0;
                }
                objResult.Close();
            }
            catch (Exception ex)
            {
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }
        }

        /// <summary>
        /// 功能：计算本次留访时间
	    ///输入：无
	    ///输出：无
	    ///参数：无
        /// </summary>
        public void Release(string connectionString)
        {
            try
            {
                if (connectionString == "")
                {
                    connectionString = AppConfig.UdfConfig["ConnectionString"];
                }

                // Truncates to whole minutes: arriving at 10:00:00 and releasing at 10:02:59
                // stores 2.
                l_ServiceTime = (int)(DateTime.Now.Subtract(l_ArriveTime).TotalMinutes);

                //更改服务端数据库信息
                string strSql = "UPDATE Log_VisitSite SET ServiceTime=" + l_ServiceTime;
                strSql = strSql + " WHERE ID=" + l_ID;
                SqlHelper.ExecuteNonQuery(connectionString, System.Data.CommandType.Text, strSql);
            }
            catch (Exception ex)
            {
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }
        }
    }
}
