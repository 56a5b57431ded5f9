/*
 * Starts full-text index population for a table through SQL Server's sp_fulltext_table procedure,
 * either incremental or full. Both methods return true once the procedure call returns, and false
 * after logging an error.
 */
using System;
using System.Data;

namespace CalvaZa.Common
{
	public sealed class SqlFullText
	{
		/// <summary>
		/// 启动表的增量全文目录填充。
		/// </summary>
		public static bool ExecStartIncremental(string SqlCon,string Table)
		{
			try
			{
				// The table name is quoted as a string literal by StrHelper.sfGetSqlString before
				// it becomes the procedure's first argument.
				string strSQL="sp_fulltext_table "+StrHelper.sfGetSqlString(Table);
				strSQL=strSQL+",'start_incremental'";	

				SqlHelper.ExecuteNonQuery(SqlCon ,CommandType.Text,strSQL);				
				return true;
			}
			catch(System.Exception e)
			{
				ErrorProcessor.sfWriteErrorLog(e,"");
				return false;
			}
		}

		/// <summary>
		/// 启动表的全面全文目录填充。
		/// </summary>
		public static bool ExecStartFull(string SqlCon,string Table)
		{
			try
			{
				string strSQL="sp_fulltext_table "+StrHelper.sfGetSqlString(Table);
				strSQL=strSQL+",'start_full'";

				SqlHelper.ExecuteNonQuery(SqlCon ,CommandType.Text,strSQL);
				return true;
			}
			catch(System.Exception e)
			{
				ErrorProcessor.sfWriteErrorLog(e,"");
				return false;
			}
		}	
	}
}
