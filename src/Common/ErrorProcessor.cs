/*
 * Records exceptions either as rows in the Log_Error table or as lines appended to a text file,
 * and loads a custom configuration section into a shared dictionary. The static fields of
 * ErrorProcessor must be set before logging: blnWriteLogToDB picks the target, and
 * sqlConnectionString or LogFileName names it. A failed database write turns database logging off
 * for the rest of the process, and later entries go to the file. AppConfig.Create pairs a
 * '#'-separated key list with a default list in the same order and fills UdfConfig, which other
 * classes read for their connection string.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Microsoft.VisualBasic;
using System.Configuration;
using System.Xml;
using System.Collections.Specialized;

namespace CalvaZa.Common
{
	#region 异常处理类
	/// <summary>
	/// 异常处理类
	/// </summary>
	public sealed class ErrorProcessor
	{
		#region 字段
		public static string LogFileName;
		public static string sqlConnectionString;
		public static bool blnWriteLogToDB=false;
		#endregion

		#region 成员方法
		#region 将异常信息写入错误日志
		/// <summary>
		/// 将异常信息写入错误日志
		/// </summary>
		/// <param name="objEx">异常对象</param>
		/// <param name="StrUserDefineError">用户自定义异常信息</param>
		public static void sfWriteErrorLog(Exception objEx,string StrUserDefineError)
		{
			try
			{
				//不要对终止线程的异常进行记录!
				if(objEx.Message!="Thread was being aborted.")
				{
					string SQLstr="";
					string strMessage="[错误描述]"+objEx.Message;
					if(StrUserDefineError!="") strMessage+=" [自定义错误描述]"+StrUserDefineError;
					if(blnWriteLogToDB)
					{//将错误存入数据库
						SQLstr="INSERT INTO Log_Error(StackTrace,Description) VALUES(";
						SQLstr=SQLstr+StrHelper.sfGetSqlString(objEx.StackTrace)+",";
						SQLstr=SQLstr+StrHelper.sfGetSqlString(strMessage)+")";
						SqlHelper.ExecuteNonQuery(sqlConnectionString,System.Data.CommandType.Text,SQLstr);
					}//将错误写入文件
					else
					{
						// Opens the file in append mode with GB18030 encoding, so each call adds
						// one line; the finally block closes the file even if WriteLine throws.
						StreamWriter sw=new StreamWriter(LogFileName, true, Encoding.GetEncoding("GB18030"));
						string strTxt=System.DateTime.Now.ToString()+" 错误源："+objEx.StackTrace;
						strTxt=strTxt+" 异常信息："+objEx.Message;
						if(StrUserDefineError!="") strTxt=strTxt+" 自定义错误描述："+StrUserDefineError;
						try { sw.WriteLine(strTxt); }
						finally { sw.Close(); }
					}
				}
			}
			catch(Exception e)
			{//若没有正确写入日志自动处理并不中断目前的处理流程
				// When the database write fails, the static flag is switched off and the new
				// exception is logged again, so it goes to the file; because the flag is already
				// false, the recursion goes at most one level deep. A failed file write is dropped
				// so that logging never throws to the caller.
				if(blnWriteLogToDB)
				{
					blnWriteLogToDB=false;
					ErrorProcessor.sfWriteErrorLog(e,"");
				}
			}
			finally
			{
				// Clears the Visual Basic Err object on every path.
				Information.Err().Clear();
			}
		}
		#endregion

		#region 清除错误日志
		/// <summary>
		/// 清除错误日志
		/// </summary>
		/// <param name="dateLimit">操作时间限制</param>
		public static bool sfClearErrorLog(string dateLimit)
		{
			try
			{
				string SQLStr="DELETE FROM Log_Error";

				// An empty dateLimit deletes every row; otherwise only rows whose ErrorTime is
				// earlier than the given value are removed.
				if(dateLimit!="")
				{
					SQLStr+=" WHERE [ErrorTime]<"+StrHelper.sfGetSqlString(dateLimit);
				}

				SqlHelper.ExecuteNonQuery(sqlConnectionString,System.Data.CommandType.Text,SQLStr);

				return true;

			}
			catch(Exception e)
			{
				sfWriteErrorLog(e,"");
				return false;
			}
		}
		#endregion 
		#endregion

	}
	#endregion

	#region 系统配置相关处理类
	/// <summary>
	/// 读取自定义配置节并存入配置集合
	/// </summary>
	public class AppConfig :IConfigurationSectionHandler
	{
		//定义存储UdfConfig数据集合
		public static StringDictionary UdfConfig=new StringDictionary();

		public static string SectionName;
		public static string KeyList;
		public static string DefaultValueList;

		public object Create(object parent, object configContext, XmlNode input)
		{
			object result=null;
			NameValueCollection setting=null;

			//读取配置节
			try
			{
				NameValueSectionHandler cs=new NameValueSectionHandler();
				// A section that cannot be parsed leaves setting null, and every key then gets its
				// default.
				setting=(NameValueCollection)cs.Create(parent,configContext,input);
			}
			catch{}

			KeyList=ApplicationConfiguration.AppConfigKeyList;
			DefaultValueList=ApplicationConfiguration.AppConfigDefaultValueList;
			// Keys and defaults are matched by position after empty entries are dropped, so keys
			// "A#B" with defaults "1#2" give A=1 and B=2; the default list needs at least as many
			// entries as the key list.
			string[] uKeyList=KeyList.Split(new char[]{'#'},StringSplitOptions.RemoveEmptyEntries);
			string[] uDefaultValueList=DefaultValueList.Split(new char[]{'#'},StringSplitOptions.RemoveEmptyEntries);
			if(setting==null)
			{//如果配置为空则使用默认值
				for(int i=uKeyList.GetLowerBound(0);i<=uKeyList.GetUpperBound(0);i++)
				{
					// StringDictionary.Add throws on a key that is already present, so a repeated
					// key or a second run of Create fails here.
					UdfConfig.Add(uKeyList[i],uDefaultValueList[i].Trim());
				}
			}
			else
			{//将当前的配置读入集合中
				for(int i=uKeyList.GetLowerBound(0);i<=uKeyList.GetUpperBound(0);i++)
				{
					UdfConfig.Add(uKeyList[i],ApplicationConfiguration.ReadSetting(setting,uKeyList[i],uDefaultValueList[i].Trim()));
				}
			}
			// Always returns null; the values are kept only in the static UdfConfig.
			return result;
		}
	}



	#endregion
}
