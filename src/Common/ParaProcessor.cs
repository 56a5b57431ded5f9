/*
 * Reads and writes key/value settings stored as rows of the Parameter_udf table, using the
 * connection string in AppConfig.UdfConfig. ReadParameter and WriteParameter each call
 * HasParameterByKey first, so every read or write runs two queries. WriteParameter uses that check
 * to choose between UPDATE and INSERT. All three methods catch every exception, pass it to
 * ErrorProcessor.sfWriteErrorLog and return a fallback value instead of throwing.
 */
using System;
using System.Data.SqlClient;
using Microsoft.VisualBasic;
using CalvaZa.Common;
using CalvaZa;

namespace CalvaZa.Common
{
    /// <summary>
    /// ParaProcessor 参数处理类
    /// </summary>
    public class ParaProcessor
    {
        /// <summary>
        /// 构造方法
        /// 输入：无
        ///输出：无
        ///参数：无
        /// </summary>
        public ParaProcessor()
        {
        }

        #region 参数获取处理
        /// <summary>
        /// 读配置参数表的值
        /// 输入：Key-参数的关键字
        /// 参数：无
        /// </summary>
        public string ReadParameter(string Key)
        {
            string _ObjValue = "";
            SqlDataReader objResult = null;
            try
            {
                // An unknown key, a failed lookup and a stored empty value all return the empty
                // string, so callers cannot tell them apart.
                if (HasParameterByKey(Key))
                {
                    string _strSql = "SELECT * FROM Parameter_udf WHERE ParaKey=@ParaKey";
                    objResult = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], System.Data.CommandType.Text, _strSql,
                        new SqlParameter("@ParaKey", (object)Key ?? DBNull.Value));
                    // The result of Read is not checked; if the row vanished after
                    // HasParameterByKey saw it, the indexer below throws and the catch returns the
                    // empty string.
                    objResult.Read();
                    _ObjValue = objResult["ParaValue"].ToString();
                    objResult.Close();
                }
            }
            catch (Exception Exp)
            {
                if (objResult != null) objResult.Close();
                ErrorProcessor.sfWriteErrorLog(Exp,"");
            }
            return _ObjValue;
        }

        public string WriteParameter(string Key, string Value)
        {
            string _ObjValue = "";

            try
            {
                string _strSql;
                // The existence check picks the statement: an existing key has its value
                // overwritten in every row with that key, otherwise a new row is inserted.
                if (HasParameterByKey(Key) == true)
                {
                    _strSql = "UPDATE Parameter_udf SET ParaValue=@ParaValue";
                    _strSql = _strSql+" WHERE ParaKey=@ParaKey";
                }else{
                    _strSql = "INSERT INTO Parameter_udf(ParaKey,ParaValue) VALUES(";
                    _strSql = _strSql + "@ParaKey,";
                    _strSql = _strSql + "@ParaValue)";
                }
                SqlHelper.ExecuteNonQuery(AppConfig.UdfConfig["ConnectionString"], System.Data.CommandType.Text, _strSql,
                    new SqlParameter("@ParaKey", (object)Key ?? DBNull.Value),
                    new SqlParameter("@ParaValue", (object)Value ?? DBNull.Value));
            }
            catch (Exception Exp)
            {
                // Returns the empty string on success and the exception message on failure.
                _ObjValue = Exp.Message;
                ErrorProcessor.sfWriteErrorLog(Exp,"");
            }
            return _ObjValue;
        }

        public bool HasParameterByKey(string Key)
        {
            bool _ObjValue = false;
            try
            {
                string _strSql = "SELECT * FROM Parameter_udf WHERE ParaKey=@ParaKey";
                SqlDataReader objResult = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], System.Data.CommandType.Text, _strSql,
                    new SqlParameter("@ParaKey", (object)Key ?? DBNull.Value));
                // HasRows is true when at least one row matches; an exception also yields false,
                // the same as an absent key.
                _ObjValue = objResult.HasRows;
                objResult.Close();
            }
            catch (Exception Exp)
            {
                ErrorProcessor.sfWriteErrorLog(Exp,"");
            }
            return _ObjValue;
        }



        #endregion
    }
}
