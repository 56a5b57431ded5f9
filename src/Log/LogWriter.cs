/*
 * Appends one row holding a user's account and name, an operation and a memo to Log_Librarian,
 * letting a command builder generate the INSERT. Returns true on success; any exception is logged
 * and yields false.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Microsoft.VisualBasic;

using CalvaZa.Common;

namespace CalvaZa.Log
{
	/// <summary>
	/// 日志记录器（套）。
	/// </summary>
	public sealed class LogWriter
	{
		/// <summary>
		/// 写馆员操作日志。
		/// </summary>
		/// <param name="objUser">用户实例。</param>
		/// <param name="Operation">操作。</param>
		/// <param name="Memo">操作说明。</param>
		public static bool WriteLogOfLibrarianOperation(CalvaZa.Role.User objUser,
			string Operation, string Memo)
		{
			bool Result=false;
			
			try
			{
				// The condition never holds, so Fill loads only the column schema; NewRow gets the
				// right columns and the command builder can derive the INSERT.
				string sqlText="SELECT * FROM Log_Librarian WHERE 1<>1";

				SqlDataAdapter da=new SqlDataAdapter(sqlText,
					AppConfig.UdfConfig["ConnectionString"]);

				SqlCommandBuilder cb=new SqlCommandBuilder(da);

				cb.QuotePrefix="[";

				cb.QuoteSuffix="]";

				DataSet ds=new DataSet();
				
				da.Fill(ds,"Log_Librarian");

				DataTable myTable=ds.Tables["Log_Librarian"];

				DataRow dr=myTable.NewRow();

				dr["Account"]=objUser.Account;

				dr["Name"]=objUser.Name;

				dr["Operation"]=Operation;

				dr["Memo"]=Memo;

				myTable.Rows.Add(dr);

				da.Update(ds,"Log_Librarian");

				Result = true;
			
			}		
			catch(Exception ex)
			{
				ErrorProcessor.sfWriteErrorLog(ex, "");
			}

			return Result;
		}
	}
}
