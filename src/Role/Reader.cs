/*
 * Loads one library borrower record by barcode from the l_reader table, using
 * SiteInfo.MilinsConnectionString, and exposes its columns as properties. The constructor first
 * gives every field except the memo a default (empty strings, zero amounts, current time, state
 * "正常"), then overwrites them only when exactly one row matches. ErrorInfo and CheckCode are
 * read-only: ErrorInfo holds the message of a caught exception, and CheckCode is only ever set to
 * the empty string here. The other setters change just the in-memory object; nothing here writes
 * back to the database.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using Microsoft.VisualBasic;
using CalvaZa;
using CalvaZa.Common;

namespace CalvaZa.Role
{
    /// <summary>
    /// Reader 图书借阅者类
    /// </summary>
    public class Reader
    {
        /// <summary>
        /// Empty after construction when no single borrower matched, the barcode was empty, or
        /// loading failed before this field was set; RolesManager.HasReader relies on this.
        /// </summary>
        private string l_ReaderID;
        private string l_Name;
        private string l_CheckCode;
        private string l_Sex;
        private string l_Department;
        private string l_TelCode;
        private string l_PassNumber;
        private string l_ReaderType;
        private string l_JobTitle;
        private decimal l_Deposit;
        private decimal l_ManageFee;
        private System.DateTime l_StartTime;
        private System.DateTime l_EndTime;
        private string l_Memo;
        /// <summary>
        /// Widths follow the unboxing casts in the constructor, so byte and short must match the
        /// column types exactly.
        /// </summary>
        private byte l_Circulating;
        private short l_Circulated;
        private decimal l_Arrearage;
        private string l_State;
        /// <summary>
        /// Empty unless the constructor caught an exception, in which case it holds that
        /// exception's message.
        /// </summary>
        private string l_ErrorInfo;
        private string l_PIN;

        public string ReaderID
        {
            get
            {
                return l_ReaderID;
            }
            set
            {
                l_ReaderID = value;
            }
        }

        public string Name
        {
            get
            {
                return l_Name;
            }
            set
            {
                l_Name = value;
            }
        }

        public string Sex
        {
            get
            {
                return l_Sex;
            }
            set
            {
                l_Sex = value;
            }
        }

        public string Department
        {
            get
            {
                return l_Department;
            }
            set
            {
                l_Department = value;
            }
        }

        public string TelCode
        {
            get
            {
                return l_TelCode;
            }
            set
            {
                l_TelCode = value;
            }
        }

        public string PassNumber
        {
            get
            {
                return l_PassNumber;
            }
            set
            {
                l_PassNumber = value;
            }
        }

        public string ReaderType
        {
            get
            {
                return l_ReaderType;
            }
            set
            {
                l_ReaderType = value;
            }
        }

        public string JobTitle
        {
            get
            {
                return l_JobTitle;
            }
            set
            {
                l_JobTitle = value;
            }
        }

        public decimal Deposit
        {
            get
            {
                return l_Deposit;
            }
            set
            {
                l_Deposit = value;
            }
        }

        public decimal ManageFee
        {
            get
            {
                return l_ManageFee;
            }
            set
            {
                l_ManageFee = value;
            }
        }

        public System.DateTime StartTime
        {
            get
            {
                return l_StartTime;
            }
            set
            {
                l_StartTime = value;
            }
        }

        public System.DateTime EndTime
        {
            get
            {
                return l_EndTime;
            }
            set
            {
                l_EndTime = value;
            }
        }

        public string Memo
        {
            get
            {
                return l_Memo;
            }
            set
            {
                l_Memo = value;
            }
        }

        public byte Circulating
        {
            get
            {
                return l_Circulating;
            }
            set
            {
                l_Circulating = value;
            }
        }

        public short Circulated
        {
            get
            {
                return l_Circulated;
            }
            set
            {
                l_Circulated = value;
            }
        }

        public decimal Arrearage
        {
            get
            {
                return l_Arrearage;
            }
            set
            {
                l_Arrearage = value;
            }
        }

        public string State
        {
            get
            {
                return l_State;
            }
            set
            {
                l_State = value;
            }
        }

        public string ErrorInfo
        {
            get
            {
                return l_ErrorInfo;
            }
        }

        public string CheckCode
        {
            get
            {
                return l_CheckCode;
            }
        }

        public string PIN
        {
            get
            {
                return l_PIN;
            }
            set
            {
                l_PIN = value;
            }
        }

        public Reader(string strReaderID)
        {
            //功能：构造方法
            //输入：strReaderID：图书借阅者ID
            //输出：无
            //参数：无
            SqlConnection objCon = null;
            try
            {
                l_ErrorInfo = "";
                l_ReaderID = "";
                l_Name = "";
                l_Sex = "";
                l_Department = "";
                l_TelCode = "";
                l_PassNumber = "";
                l_ReaderType = "";
                l_JobTitle = "";
                l_Deposit = 0;
                l_ManageFee = 0;
                l_StartTime = DateTime.Now;
                l_EndTime = DateTime.Now;
                l_Circulating = 0;
                l_Circulated = 0;
                l_Arrearage = 0;
                // This default stays when no row is loaded; a loaded row replaces it with the
                // trimmed _证件状态 value.
                l_State = "正常";
                l_CheckCode = "";
                l_PIN = "";
                // An empty barcode skips the query and keeps all defaults; a null barcode is not
                // equal to "" and is sent to the query as DBNull.
                if (strReaderID != "")
                {
                    string strSql = "SELECT * FROM l_reader WHERE _读者条码=@ReaderID";
                    // Uses its own SqlConnection and a DataTable rather than SqlHelper, because
                    // the data lives in the database named by SiteInfo.MilinsConnectionString
                    // instead of AppConfig.UdfConfig.
                    objCon = new SqlConnection();
                    objCon.ConnectionString = CalvaZa.Globals.SiteInfo.MilinsConnectionString;
                    objCon.Open();

                    SqlCommand objCmd = new SqlCommand();
                    objCmd.Connection = objCon;
                    objCmd.CommandText = strSql;
                    objCmd.Parameters.AddWithValue("@ReaderID", (object)strReaderID ?? DBNull.Value);
                    SqlDataAdapter objAdapter = new SqlDataAdapter();
                    objAdapter.SelectCommand = objCmd;
                    DataTable objTable = new DataTable();
                    // Fill buffers every matching row, so the count can be checked before any
                    // field is read.
                    objAdapter.Fill(objTable);

                    // Zero matches and several matches are both treated as not found: fields keep
                    // their defaults and ReaderID stays empty.
                    if (objTable.Rows.Count == 1)
                    {
                        DataRow objRow = objTable.Rows[0];
                        // Text values lose leading and trailing whitespace, e.g. "A001  " becomes
                        // "A001".
                        l_ReaderID = objRow["_读者条码"].ToString().Trim();
                        l_Name = objRow["_读者姓名"].ToString().Trim();
                        l_Sex = objRow["_性别"].ToString().Trim();
                        l_Department = objRow["_单位名称"].ToString().Trim();
                        l_TelCode = objRow["_单位电话"].ToString().Trim();
                        l_PassNumber = objRow["_证件号码"].ToString().Trim();
                        l_ReaderType = objRow["_读者类型"].ToString().Trim();
                        l_JobTitle = objRow["_职别"].ToString().Trim();
                        l_StartTime = (DateTime)objRow["_办证日期"];
                        // Direct unboxing casts: a NULL or a different SQL type in any of these
                        // columns throws InvalidCastException, and the catch keeps only the fields
                        // set before it.
                        l_Circulating = (byte)objRow["_已借册数"];
                        l_Circulated = (short)objRow["_累借册次"];
                        l_Arrearage = (decimal)objRow["_欠款金额"];
                        l_State = objRow["_证件状态"].ToString().Trim();
                        // Deposit, management fee and expiry columns are optional; when a column
                        // is absent its default of 0 or the current time stays.
                        if (objTable.Columns.Contains("_押金"))
                        {
                            l_Deposit = (decimal)objRow["_押金"];
                        }
                        if (objTable.Columns.Contains("_管理费"))
                        {
                            l_ManageFee = (decimal)objRow["_管理费"];
                        }
                        if (objTable.Columns.Contains("_证件有效期"))
                        {
                            l_EndTime = (DateTime)objRow["_证件有效期"];
                        }
                        // _附注 is the only column checked for NULL, which becomes the empty string;
                        // l_Memo gets no default above, so it stays null when no row is loaded.
                        if (Information.IsDBNull(objRow["_附注"]))
                        {
                            l_Memo="";
                        }else{
                            l_Memo=objRow["_附注"].ToString();
                        }
                    }
                    objCon.Close();
                }
            }
            catch (Exception ex)
            {
                // On failure the connection is closed if it was created, the message is kept in
                // ErrorInfo, and the exception is logged rather than rethrown.
                if (objCon != null) objCon.Close();
                l_ErrorInfo = ex.Message;
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }
        }

    }
}
