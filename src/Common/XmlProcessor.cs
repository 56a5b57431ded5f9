/*
 * Helpers for XML text and for XML documents stored in the XmlFile table. The attribute and
 * sub-node readers return empty strings instead of throwing. The two format methods escape and
 * unescape the five XML special characters. The database methods read, write and delete a document
 * by FileName, stamping Modified on each write, and ExecWriteXmlToDatabase calls
 * ExecReadXmlFromDatabase first to decide whether a row must be inserted before it updates
 * Content.
 */
using System;
using System.Xml;
using System.Text.RegularExpressions;

using System.Security.Cryptography;

namespace CalvaZa.Common
{
	public sealed class XmlProcessor
	{
		#region 属性操作
		public static string sfXMLValue(XmlAttribute obj)
		{
			try
			{
				if(obj==null) return "";
				else return obj.Value;
			}
			catch(System.Exception)
			{
				return "";
			}
		}

		public static string sfXMLValueInt(XmlAttribute obj)
		{
			try
			{
				if(obj==null) return "0";
				else return obj.Value;
			}
			catch(System.Exception)
			{
				return "0";
			}
		}

		public static string sfGetNodeAttribute(XmlNode XmlNode, string strAttributesName)
		{
			try
			{
				// A null node or a missing attribute throws here, and the catch turns that into an
				// empty string.
				return XmlNode.Attributes[strAttributesName].Value;
			}
			catch
			{
				return "";
			}
		}

		#endregion		

		#region 获取指定子节点的值
		/// <summary>
		/// 获取指定子节点的值
		/// </summary>
		public static string ExecGetSubNodeValue(XmlNode xmlNode,string strSubNodeName)
		{
			string reValue="";
			try
			{
				// strSubNodeName is an XPath expression evaluated relative to xmlNode. Only the
				// first match is used, and an invalid expression is logged and gives an empty
				// string.
				XmlNode xmlTempNode=xmlNode.SelectSingleNode(strSubNodeName);
				if(xmlTempNode!=null)
				{
					reValue=xmlTempNode.InnerText;
				}
			}
			catch(System.Exception e)
			{
				ErrorProcessor.sfWriteErrorLog(e,"");
			}
			return reValue;
		}

		#endregion

		#region Xml中的特殊字符内容处理
		/// <summary>
		/// 把字符串中的特殊字符格式为Xml兼容格式
		/// </summary>
		public static string ExecFormatStringForXml(string strUnFormat)
		{
			string reValue="";
			try
			{
				// The ampersand must be replaced first; otherwise the ampersands of the entities
				// added below would be escaped again, turning "<" into "&amp;lt;".
				strUnFormat=strUnFormat.Replace("&","&amp;");
				strUnFormat=strUnFormat.Replace("<","&lt;");
				strUnFormat=strUnFormat.Replace(">","&gt;");
				strUnFormat=strUnFormat.Replace("'","&apos;");
				strUnFormat=strUnFormat.Replace("\"","&quot;");
				// Characters 0x00 to 0x1F are removed, which also drops tabs and line breaks.
				strUnFormat=Regex.Replace(strUnFormat,"[\\x00-\\x1F]","");
				reValue=strUnFormat;
			}
			catch(System.Exception e)
			{			
				ErrorProcessor.sfWriteErrorLog(e,"");
			}
			return reValue;
		}

		/// <summary>
		/// 把Xml格式化内容恢复为普通字符串格式
		/// </summary>
		public static string ExecFormatXmlToString(string strUnFormat)
		{
			string reValue="";
			try
			{
				strUnFormat=strUnFormat.Replace("&lt;","<");
				strUnFormat=strUnFormat.Replace("&gt;",">");
				strUnFormat=strUnFormat.Replace("&apos;","'");
				strUnFormat=strUnFormat.Replace("&quot;","\"");
				// &amp; is decoded last so that "&amp;lt;" becomes the text "&lt;" and not "<".
				strUnFormat=strUnFormat.Replace("&amp;","&");
				strUnFormat=Regex.Replace(strUnFormat,"[\\x00-\\x1F]","");
				reValue=strUnFormat;
			}
			catch(System.Exception e)
			{
				ErrorProcessor.sfWriteErrorLog(e,"");
			}
			return reValue;
		}
		#endregion

		#region 数据存取XML文件操作

		public static string ExecReadXmlFromDatabase(string FileName)
		{
			string rString="";
			try
			{
				string strSQL="SELECT * From XmlFile WHERE FileName="+StrHelper.sfGetSqlString(FileName);
				System.Data.SqlClient.SqlDataReader rd=SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"],System.Data.CommandType.Text,strSQL);
				if(rd.Read())
				{
					// A NULL Content converts to an empty string, the same result as a missing
					// row.
					rString=rd["Content"].ToString();
				}
				rd.Close();
			}
			catch(System.Exception e)
			{
				ErrorProcessor.sfWriteErrorLog(e,"");
			}
			return rString;
		}

		/// <summary>
		/// 获取XML修改时间
		/// </summary>
		public static System.DateTime ExecGetXmlModifiedTime(string FileName)
		{
			System.Data.SqlClient.SqlDataReader rd = null;
			try
			{
				string strSQL="SELECT * From XmlFile WHERE FileName="+StrHelper.sfGetSqlString(FileName);
				rd=SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"],System.Data.CommandType.Text,strSQL);
				// A missing row or an error gives the current time, so an absent file looks as if
				// it was just modified.
				System.DateTime rTime=System.DateTime.Now;
				if(rd.Read())
				{
					rTime=(System.DateTime)rd["Modified"];
				}
				rd.Close();
				return rTime;
			}
			catch(System.Exception e)
			{
				if (rd != null) rd.Close();
				ErrorProcessor.sfWriteErrorLog(e,"");
				return System.DateTime.Now;
			}
		}

		public static bool ExecWriteXmlToDatabase(string FileName,string strXml)
		{
			bool result=false;
			try
			{
				string strSQL=null;
				string strXmlTemp=XmlProcessor.ExecReadXmlFromDatabase(FileName);
				// Empty content is not a missing row: insert only when no row has the name.
				if(strXmlTemp=="" && SqlHelper.ExecuteDataset(AppConfig.UdfConfig["ConnectionString"],System.Data.CommandType.Text,
					"SELECT FileName FROM XmlFile WHERE FileName=@FileName",new System.Data.SqlClient.SqlParameter("@FileName",FileName)).Tables[0].Rows.Count==0)
				{
					strSQL="INSERT INTO XmlFile(FileName) VALUES("+StrHelper.sfGetSqlString(FileName)+")";
					SqlHelper.ExecuteNonQuery(AppConfig.UdfConfig["ConnectionString"],System.Data.CommandType.Text,strSQL);
				}
				
				strSQL="SELECT * FROM XmlFile WHERE FileName="+StrHelper.sfGetSqlString(FileName);
				System.Data.SqlClient.SqlDataAdapter da=new System.Data.SqlClient.SqlDataAdapter(strSQL,AppConfig.UdfConfig["ConnectionString"]);
				System.Data.SqlClient.SqlCommandBuilder cb=new System.Data.SqlClient.SqlCommandBuilder(da);
				// Bracket quoting makes the UPDATE generated by the builder quote column names
				// such as FileName.
				cb.QuotePrefix="[";
				cb.QuoteSuffix="]";
				System.Data.DataSet ds=new System.Data.DataSet();
				da.Fill(ds,"XmlFile");
				System.Data.DataTable dt=ds.Tables["XmlFile"];
				// Rows[0] exists only if the insert above or an earlier one created the row;
				// otherwise it throws and the method returns false.
				dt.Rows[0]["Content"]=strXml;
				dt.Rows[0]["Modified"]=System.DateTime.Now;
				da.Update(ds,"XmlFile");
				result=true;
			}
			catch(System.Exception e)
			{
				ErrorProcessor.sfWriteErrorLog(e,"");
			}
			return result;
		}

		/// <summary>
		/// 从数据库中删除XML文件
		/// </summary>
		public static bool ExecDeleteXmlFromDatabase(string FileName)
		{
			bool result=false;
			try
			{
				string strSQL=null;
				
				strSQL="DELETE FROM XmlFile WHERE FileName="+StrHelper.sfGetSqlString(FileName);
				SqlHelper.ExecuteNonQuery(AppConfig.UdfConfig["ConnectionString"],System.Data.CommandType.Text,strSQL);
				
				// True even when no row had this name.
				result=true;
			}
			catch(System.Exception e)
			{
				ErrorProcessor.sfWriteErrorLog(e,"");
			}
			return result;
		}

		#endregion
	}

}
