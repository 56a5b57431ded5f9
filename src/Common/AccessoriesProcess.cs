/*
 * Stores file attachments in the Common_Accessories table, and each row is tied to a host by the
 * pair HostID and HostType. Adding an attachment takes two steps. ExecAddAccessories inserts the
 * metadata and reads back the new ItemID. ExecSaveAccessoriesFile then writes the bytes into
 * FileContent on that row, and the row is deleted again if this second step fails. Rows can later
 * be rebound to another host, listed per host as Accessories objects that each reload their own
 * row, or deleted one at a time or per host. Every method logs exceptions through ErrorProcessor
 * and reports failure through its return value instead of throwing.
 */
using System.Data;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.VisualBasic;


namespace CalvaZa.Common
{
	public sealed class AccessoriesProcessor
	{
		/// <summary>
		/// 获取某主体对应的附件
		/// </summary>
		/// <param name="intHostID">主体ID</param>
		/// <param name="strHostType">主体类型</param>
		/// <param name="sqlConnectionString">数据连接</param>
		/// <returns>Collection</returns>
		public static Collection ExecGetCollectionOfAccessories(string strHostType,int intHostID,string sqlConnectionString)
		{
			// Stays null if anything fails, so callers must tell a null result apart from an empty
			// collection, which means the host has no attachments.
			Collection reValue=null;
			try
			{
				Collection TempCollection=new Collection();
				// Descending ItemID puts the newest attachment first.
				string strSQL="SELECT ItemID FROM [Common_Accessories] WHERE HostType="+StrHelper.sfGetSqlString(strHostType);
				strSQL=strSQL+" AND HostID="+intHostID.ToString()+" ORDER BY ItemID DESC";

				System.Data.SqlClient.SqlDataReader oSqlDataReader=SqlHelper.ExecuteReader(sqlConnectionString,CommandType.Text,strSQL);
				while(oSqlDataReader.Read())
				{
					// Each Accessories constructor runs its own query for the full row,
					// FileContent included, so a host with n attachments costs n+1 queries. Add
					// with three nulls appends the item without a key.
					TempCollection.Add(new Accessories((int)oSqlDataReader[0],sqlConnectionString),null,null,null);
				}
				oSqlDataReader.Close();
				reValue=TempCollection;
			}
			catch(System.Exception e)
			{
				ErrorProcessor.sfWriteErrorLog(e,"");
			}
			return reValue;
		}

		/// <summary>
		/// 将附件和对应主体绑定起来
		/// </summary>
		/// <param name="intHostID">主体ID</param>
		/// <param name="strHostType">主体类型</param>
		/// <param name="strItemIDs">附件ID列表</param>
		/// <param name="sqlConnectionString">数据连接</param>
		public static bool ExecBindAccessoriesAndHost(int intHostID,string strHostType,string strItemIDs,string sqlConnectionString)
		{
			try
			{
				// Accepts only a comma-separated list of integers, each optionally negative and
				// with spaces allowed around the commas, such as " 12, -3,7 ". Null, an empty
				// string, a trailing comma or any other character returns false before any SQL is
				// built, so the list can be placed into IN (...) as it stands.
				if(strItemIDs==null || !Regex.IsMatch(strItemIDs,@"^\s*-?\d+(\s*,\s*-?\d+)*\s*$"))
				{
					return false;
				}
				string strSQL="UPDATE [Common_Accessories] SET HostID="+intHostID+",";
				strSQL=strSQL+"HostType="+StrHelper.sfGetSqlString(strHostType)+" WHERE ";
				strSQL=strSQL+"ItemID IN ("+strItemIDs+")";
				SqlHelper.ExecuteNonQuery(sqlConnectionString,CommandType.Text,strSQL);
				// True once the UPDATE runs, even when none of the IDs matched a row.
				return true;
			}
			catch(System.Exception e)
			{
				ErrorProcessor.sfWriteErrorLog(e,"");
				return false;
			}
		}

		/// <summary>
		/// 添加一个附件到数据库
		/// </summary>
		/// <param name="oFileUpload">附件</param>
		/// <param name="sqlConnectionString">数据连接</param>
		/// <returns>itemID</returns>
		public static int ExecAddAccessories(ref System.Web.UI.WebControls.FileUpload oFileUpload,string sqlConnectionString,int intHostID,string strHostType,int intUserID)
		{
			int reValue=0;
			try
			{
				// Return codes are -1 when the host ID is -1, -4 when no file was posted, -3 when
				// the bytes could not be stored, 0 when an exception was logged, and otherwise the
				// new ItemID.
				if(intHostID==-1)
				{
					reValue=-1;
				}
				else if(oFileUpload.HasFile)
				{
					// FileInfo keeps only the last path segment of the client's file name and its
					// extension with the dot, so "C:\docs\a.pdf" gives "a.pdf" and ".pdf".
					FileInfo TempFileInfo=new FileInfo(oFileUpload.PostedFile.FileName);
					string fileName=TempFileInfo.Name;
					string extension=TempFileInfo.Extension;
					string mime=oFileUpload.PostedFile.ContentType;
					int fileSize=oFileUpload.PostedFile.ContentLength;
					string strSQL="INSERT INTO [Common_Accessories](FileName,FileSize,Extension,MIME,UserID,HostID,HostType) Values(";
					strSQL=strSQL+StrHelper.sfGetSqlString(fileName)+",";
					strSQL=strSQL+fileSize.ToString()+",";
					strSQL=strSQL+StrHelper.sfGetSqlString(extension)+",";
					strSQL=strSQL+StrHelper.sfGetSqlString(mime)+",";
					strSQL=strSQL+intUserID+",";
					strSQL=strSQL+intHostID.ToString()+",";
					strSQL=strSQL+StrHelper.sfGetSqlString(strHostType)+");";
					
					// The INSERT and the identity SELECT run in one batch, so the first table of
					// the dataset holds a single row with the new ItemID.
					strSQL=strSQL+"SELECT CAST(@@IDENTITY AS int) AS 'Identity'";
					
					System.Data.DataSet dsReturn=SqlHelper.ExecuteDataset(sqlConnectionString,CommandType.Text,strSQL);
					int intItemID=Convert.ToInt32(dsReturn.Tables[0].Rows[0][0]);

					// The row must exist before the bytes are saved, because
					// ExecSaveAccessoriesFile loads it by ItemID and updates it in place.
					if(!ExecSaveAccessoriesFile(oFileUpload,intItemID,sqlConnectionString))
					{
						//如果附件未保存成功，将该纪录删除
						strSQL="DELETE FROM Common_Accessories WHERE ItemID="+intItemID.ToString();
						SqlHelper.ExecuteNonQuery(sqlConnectionString,CommandType.Text,strSQL);
						reValue=-3;
					}
					else
					{
						reValue=intItemID;
					}
				}
				else
				{
					reValue=-4;
				}
			}
			catch(System.Exception e)
			{			
				ErrorProcessor.sfWriteErrorLog(e,"");
			}
			return reValue;
		}

		/// <summary>
		/// 添加一个附件到数据库
		/// </summary>
		/// <param name="oFileUpload">附件</param>
		/// <param name="sqlConnectionString">数据连接</param>
		/// <returns>itemID</returns>
		public static int ExecAddAccessories(ref System.Web.HttpPostedFile oFileUpload,string sqlConnectionString,int intHostID,string strHostType,int intUserID)
		{
			int reValue=0;
			try
			{
				// Unlike the FileUpload overload, this one has no HasFile check, so an empty
				// posted file is stored and -4 is never returned; the other codes are the same.
				if(intHostID==-1)
				{
					reValue=-1;
				}
				else
				{
					FileInfo TempFileInfo=new FileInfo(oFileUpload.FileName);
					string fileName=TempFileInfo.Name;
					string extension=TempFileInfo.Extension;
					string mime=oFileUpload.ContentType;
					int fileSize=oFileUpload.ContentLength;
					string strSQL="INSERT INTO [Common_Accessories](FileName,FileSize,Extension,MIME,UserID,HostID,HostType) Values(";
					strSQL=strSQL+StrHelper.sfGetSqlString(fileName)+",";
					strSQL=strSQL+fileSize.ToString()+",";
					strSQL=strSQL+StrHelper.sfGetSqlString(extension)+",";
					strSQL=strSQL+StrHelper.sfGetSqlString(mime)+",";
					strSQL=strSQL+intUserID+",";
					strSQL=strSQL+intHostID.ToString()+",";
					strSQL=strSQL+StrHelper.sfGetSqlString(strHostType)+");";
					
					strSQL=strSQL+"SELECT CAST(@@IDENTITY AS int) AS 'Identity'";
					
					System.Data.DataSet dsReturn=SqlHelper.ExecuteDataset(sqlConnectionString,CommandType.Text,strSQL);
					int intItemID=Convert.ToInt32(dsReturn.Tables[0].Rows[0][0]);

					// The HttpPostedFile overload of ExecSaveAccessoriesFile returns false only on
					// an exception, so -3 here means an exception was logged while saving.
					if(!ExecSaveAccessoriesFile(oFileUpload,intItemID,sqlConnectionString))
					{
						//如果附件未保存成功，将该纪录删除
						strSQL="DELETE FROM Common_Accessories WHERE ItemID="+intItemID.ToString();
						SqlHelper.ExecuteNonQuery(sqlConnectionString,CommandType.Text,strSQL);
						reValue=-3;
					}
					else
					{
						reValue=intItemID;
					}
				}
			}
			catch(System.Exception e)
			{			
				ErrorProcessor.sfWriteErrorLog(e,"");
			}
			return reValue;
		}


		/// <summary>
		/// 保存附件内容
		/// </summary>
		public static bool ExecSaveAccessoriesFile(System.Web.UI.WebControls.FileUpload oFileUpload,int intItemID,string sqlConnectionString)
		{
			try
			{
				if(oFileUpload.HasFile)
				{
					// The whole upload is read into one array sized from the stream length, so
					// memory use equals the file size.
					byte[] fileContent=new byte[oFileUpload.PostedFile.InputStream.Length];										
					
					oFileUpload.PostedFile.InputStream.Read(fileContent,0,(int)oFileUpload.PostedFile.InputStream.Length);

					string strSQL="SELECT * FROM Common_Accessories WHERE ItemID="+intItemID;
					System.Data.SqlClient.SqlConnection myConnection=new System.Data.SqlClient.SqlConnection(sqlConnectionString);
					myConnection.Open();
					System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(strSQL, myConnection);
					System.Data.SqlClient.SqlDataAdapter myDataAdapter=new System.Data.SqlClient.SqlDataAdapter(myCommand);
					// myCommandBuilder is never read, but constructing it attaches it to the
					// adapter, which lets Update generate the UPDATE statement from the SELECT.
					System.Data.SqlClient.SqlCommandBuilder myCommandBuilder=new System.Data.SqlClient.SqlCommandBuilder(myDataAdapter);
				
					DataSet TempDataSet=new DataSet();
					myDataAdapter.Fill(TempDataSet,"Common_Accessories");

					DataTable TempTable=TempDataSet.Tables[0];
					// When no row has this ItemID nothing is written, yet the method still returns
					// true.
					if(TempTable.Rows.Count>0)
					{
						DataRow TempDataRow=TempTable.Rows[0];
						TempDataRow["FileContent"] = fileContent;	
						myDataAdapter.Update(TempDataSet,"Common_Accessories");
					}
					myConnection.Close();
					return true;
				}
				// False when the control holds no file.
				return false;
			}
			catch(System.Exception e)
			{			
				ErrorProcessor.sfWriteErrorLog(e,"");
				return false;
			}
		}

		/// <summary>
		/// 保存附件内容
		/// </summary>
		public static bool ExecSaveAccessoriesFile(System.Web.HttpPostedFile oFileUpload,int intItemID,string sqlConnectionString)
		{
			try
			{
				byte[] fileContent=new byte[oFileUpload.InputStream.Length];
				oFileUpload.InputStream.Read(fileContent,0,(int)oFileUpload.InputStream.Length);					

				string strSQL="SELECT * FROM Common_Accessories WHERE ItemID="+intItemID;
				System.Data.SqlClient.SqlConnection myConnection=new System.Data.SqlClient.SqlConnection(sqlConnectionString);
				myConnection.Open();
				System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(strSQL, myConnection);
				System.Data.SqlClient.SqlDataAdapter myDataAdapter=new System.Data.SqlClient.SqlDataAdapter(myCommand);
				System.Data.SqlClient.SqlCommandBuilder myCommandBuilder=new System.Data.SqlClient.SqlCommandBuilder(myDataAdapter);
				
				DataSet TempDataSet=new DataSet();
				myDataAdapter.Fill(TempDataSet,"Common_Accessories");

				DataTable TempTable=TempDataSet.Tables[0];
				if(TempTable.Rows.Count>0)
				{
					DataRow TempDataRow=TempTable.Rows[0];
					TempDataRow["FileContent"] = fileContent;	
					myDataAdapter.Update(TempDataSet,"Common_Accessories");
				}
				myConnection.Close();
				return true;
			}
			catch(System.Exception e)
			{			
				ErrorProcessor.sfWriteErrorLog(e,"");
				return false;
			}
		}

		/// <summary>
		/// 通过ItemID删除附件
		/// </summary>
		public static bool ExecDeleteFileByItemID(int intItemID,string sqlConnectionString)
		{
			try
			{
				// True even when no row had this ItemID.
				string strSQL="DELETE FROM [Common_Accessories] WHERE ItemID="+intItemID;
				SqlHelper.ExecuteNonQuery(sqlConnectionString,CommandType.Text,strSQL);
				return true;
			}
			catch(System.Exception e)
			{
				ErrorProcessor.sfWriteErrorLog(e,"");
				return false;
			}
		}
		/// <summary>
		/// 通过主体ID删除附件
		/// </summary>
		public static bool ExecDeleteAccessoriesByHostID(int intHostID,string strHostType,string sqlConnectionString)
		{
			try
			{
				// The IDs are read first and each one is deleted through ExecDeleteFileByItemID,
				// which logs and swallows its own errors. A failed delete therefore neither stops
				// the loop nor changes the true result.
				string strSQL="SELECT ItemID FROM [Common_Accessories] WHERE HostID="+intHostID+" AND HostType="+StrHelper.sfGetSqlString(strHostType);
				System.Data.SqlClient.SqlDataReader rd=SqlHelper.ExecuteReader(sqlConnectionString,CommandType.Text,strSQL);
				while(rd.Read())
				{
					ExecDeleteFileByItemID((int)rd["ItemID"],sqlConnectionString);
				}
				rd.Close();
				return true;
			}
			catch(System.Exception e)
			{
				ErrorProcessor.sfWriteErrorLog(e,"");
				return false;
			}
		}
	}


	/// <summary>
	/// 附件结构
	/// </summary>
	public class Accessories
	{		
		public int ItemID;
		public string FileName;
		public int FileSize;
		public string Extension;
		public string MIME;
		public int UserID;
		public DateTime UploadTime;
		public int HostID;
		public string HostType;		
		public byte[] FileContent;	

		public string FileLink;
		public int FileLocationTag;

		public Accessories(int intID,string sqlConnectionString)
		{
			try
			{
				// Defaults are set first, so when no row has the ID, ItemID stays 0 and UploadTime
				// holds the current time; callers can test ItemID for 0.
				ItemID=0;
				FileName="";
				FileSize=0;
				Extension="";
				MIME="";
				UserID=0;
				UploadTime=System.DateTime.Now;
				HostID=0;
				HostType="";
				FileLocationTag=0;
				FileLink="";
				FileContent=null;

				string strSQL="SELECT * FROM [Common_Accessories] WHERE ItemID="+intID;

				System.Data.SqlClient.SqlDataReader oSqlDataReader=SqlHelper.ExecuteReader(sqlConnectionString,CommandType.Text,strSQL);
				if(oSqlDataReader.Read())
				{
					ItemID=Int32.Parse(StrHelper.sfGetFieldValue(oSqlDataReader,"ItemID"));
					FileName=StrHelper.sfGetFieldValue(oSqlDataReader,"FileName");
					FileSize=Int32.Parse(StrHelper.sfGetFieldValue(oSqlDataReader,"FileSize"));
					Extension=StrHelper.sfGetFieldValue(oSqlDataReader,"Extension");
					MIME=StrHelper.sfGetFieldValue(oSqlDataReader,"MIME");
					// UserID and FileLocationTag are cast directly, so a NULL in either one throws
					// into the catch and leaves every field after it at its default.
					UserID=(int)oSqlDataReader["UserID"];
					UploadTime=System.DateTime.Parse(StrHelper.sfGetFieldValue(oSqlDataReader,"UploadTime"));
					HostID=Int32.Parse(StrHelper.sfGetFieldValue(oSqlDataReader,"HostID"));
					HostType=StrHelper.sfGetFieldValue(oSqlDataReader,"HostType");
					FileLocationTag=(int)oSqlDataReader["FileLocationTag"];
					FileLink=oSqlDataReader["FileLink"].ToString();
					// Ordinal 10 is the eleventh column of SELECT *, which this check takes to be
					// FileContent; when that column is NULL, FileContent stays null.
					if(!oSqlDataReader.IsDBNull(10))
					{
						FileContent=(byte[])oSqlDataReader["FileContent"];
					}
				}
				oSqlDataReader.Close();
			}
			catch(System.Exception e)
			{
				ErrorProcessor.sfWriteErrorLog(e,"");
			}
		}
	}

}
