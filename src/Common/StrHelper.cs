/*
 * String helpers for building SQL text, reading database fields as strings, converting IPv4
 * addresses to numbers, formatting short times, and removing control characters. Each method is
 * static and independent, with no shared state. Most catch their own exceptions, log them through
 * ErrorProcessor and return a fallback such as "" or 0, so callers get a value rather than an
 * exception.
 */
using System;
using System.Text.RegularExpressions;

namespace CalvaZa.Common
{
    #region 字符串处理类-------------------------------------------------------------------------
    public sealed class StrHelper
    {
        //SQL字符串加锁
        public static string sfGetSqlString(string strSource)	//给字符串加上单引号
        {
            // Doubling each single quote keeps the text inside one SQL literal: O'Brien becomes
            // 'O''Brien'.
            return "'" + strSource.Replace("'", "''") + "'";
        }
        public static string sfGetSqlString(object strSource)
        {
            return "'" + strSource.ToString().Replace("'", "''") + "'";
        }

        public static string sfGetShortSqlString(string strSource)
        {
            // Same quote doubling without the surrounding quotes, for text placed inside a literal
            // the caller builds.
            return strSource.Replace("'", "''");
        }

        public static string sfClearOrderBy(string strSource)//去除SQL串的Order by子串
        {
            string strOut = "";
            try
            {
                // The search is case-insensitive, and cutting at intpos - 2 also drops the
                // character before the clause: in "SELECT a FROM t ORDER BY a" the match is at 16
                // and the result is "SELECT a FROM t". A clause at position 0 gives a negative
                // length, which is caught and returns "".
                int intpos = strSource.ToLower().IndexOf("order by") + 1;
                if (intpos > 0)
                {
                    strOut = strSource.Substring(0, intpos - 2);
                }
                else
                {
                    strOut = strSource;
                }
            }
            catch (Exception ex)
            {
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }
            return strOut;
        }
        public static string sfGetFullShortTime(DateTime oriDate)
        {
            string strOut = "";
            try
            {
                string strTemp = oriDate.ToString("t");
                // The "t" pattern follows the current culture, so a one-digit hour such as "9:05"
                // is padded to "09:05".
                if (strTemp.Length < 5)
                {
                    strTemp = "0" + strTemp;
                }
                strOut = strTemp;
            }
            catch (Exception ex)
            {
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }
            return strOut;
        }

        /// <summary>
        /// 由DataReader读入字符串
        /// </summary>
        /// <param name="myDR"> SQL DataReader </param>
        /// <param name="strFieldName">字段名</param>
        /// <returns></returns>
        public static string sfGetFieldValue(System.Data.SqlClient.SqlDataReader myDR, string strFieldName)
        {
            string strOut = "";
            try
            {
                // A missing column makes GetOrdinal throw, which is logged; both that and a DB
                // null give "".
                if (myDR.IsDBNull(myDR.GetOrdinal(strFieldName)) == false)
                {
                    strOut = myDR[strFieldName].ToString();
                }
            }
            catch (Exception ex)
            {
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }
            return strOut;
        }

        public static string sfGetFieldValue(System.Data.Odbc.OdbcDataReader myDR, string strFieldName)
        {
            string strOut = "";
            try
            {
                if (myDR.IsDBNull(myDR.GetOrdinal(strFieldName)) == false)
                {
                    // The direct string cast works only for text columns; other types throw, are
                    // logged and give "".
                    strOut = (string)myDR[strFieldName];
                }
            }
            catch (Exception ex)
            {
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }
            return strOut;
        }

        public static string sfGetFieldValue(object obj)
        {
            try
            {
                // DBNull gives "" and any other value is trimmed text.
                if (Microsoft.VisualBasic.Information.IsDBNull(obj) == false)
                {
                    return obj.ToString().Trim();
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                ErrorProcessor.sfWriteErrorLog(ex, "");
                // On failure the exception's message is returned as the value, not an empty
                // string.
                return ex.Message;
            }
        }

        public static string sfReplace(string strOrigin, string strDeleted, string strSplitor)
        {

            string strOut = "";
            try
            {
                // Wrapping both ends lets the first and last items match the same delimited
                // pattern as the middle ones: "a,b,c" with "b" and "," gives ",a,c," and then
                // "a,c".
                strOrigin = strSplitor + strOrigin + strSplitor;
                strOrigin = strOrigin.Replace(strSplitor + strDeleted + strSplitor, strSplitor);
                if (strOrigin.Length > 2)
                {
                    // Dropping one character from each end fits a one-character separator; a
                    // result of two characters or fewer comes back as "".
                    strOut = strOrigin.Substring(1, strOrigin.Length - 2);
                }
            }
            catch (Exception ex)
            {
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }
            return strOut;
        }

        //将IP地址转换为数字
        public static long sfConvertIpIntoIntegerFormat(string IPAddress)
        {
            long longOut; // return value

            try
            {
                // convert to number
                longOut = 0;
                string[] IpByteValues = IPAddress.Split('.');
                for (int i = IpByteValues.GetLowerBound(0); i <= IpByteValues.GetUpperBound(0); i++)
                {
                    longOut = longOut * 256 + int.Parse(IpByteValues[i]);
                }
            }
            catch (Exception ex)
            {
                ErrorProcessor.sfWriteErrorLog(ex, "");
                longOut = 0;
            }
            return longOut;
        }

        public static string sfGetStringArrayValue(String[] StringArray, int intIndex)
        {
            try
            {
                // An out-of-range index or a null array gives "" instead of an exception.
                return StringArray[intIndex];
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string sfRegex2Xml(string input)
        {
            string strRet;
            strRet = input;
            try
            {
                // Removes characters 0x00 to 0x1F except line feed and carriage return, so tab is
                // removed too. If the regex throws, the input is returned unchanged.
                strRet = Regex.Replace(input, "[\\x00-\\x09\\x0B\\x0C\\x0E-\\x1F]*", "");
            }
            catch (Exception)
            {
                strRet = input;
            }
            return strRet;
        }

    }
    #endregion
}
