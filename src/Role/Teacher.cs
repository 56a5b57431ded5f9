/*
 * Loads, creates and deletes one row of the Role_Teacher table, and keeps its values in fields
 * until Save writes them back. Save first checks that the referenced user and institution exist.
 * It then inserts a row with a random PIN when ID is 0, and finally writes all editable fields
 * through a data adapter. Errors are logged through ErrorProcessor and kept in ErrorInfo rather
 * than thrown.
 */
using System;
using CalvaZa.Common;

namespace CalvaZa.Role
{
	/// <summary>
	/// 管理老师信息
	/// </summary>
	public class Teacher
	{
		private int l_ID;
		private string l_Name;
		private int l_UserID;
		private string l_TechTitle;
		private int l_InstitutionID;
		private string l_Phone;
		private string l_RtxID;
		private string l_Intro;
		/// <summary>
		/// Set only when a row is loaded or inserted; Save never changes the PIN of an existing
		/// teacher.
		/// </summary>
		private string l_PIN;
		private string l_ErrorInfo;

		public int ID{get{return l_ID;}}
		public string Name{get{return l_Name;}set{l_Name=value;}}
		public int UserID{get{return l_UserID;}set{l_UserID=value;}}
		public int InstitutionID{get{return l_InstitutionID;}set{l_InstitutionID=value;}}//所属机构
		public string TechTitle{get{return l_TechTitle;}set{l_TechTitle=value;}}
		public string Phone{get{return l_Phone;}set{l_Phone=value;}}
		public string RtxID{get{return l_RtxID;}set{l_RtxID=value;}}
		public string Intro{get{return l_Intro;}set{l_Intro=value;}}
		public string PIN{get{return l_PIN;}}
		public string ErrorInfo{get{return l_ErrorInfo;}}

		#region 构造函数
		/// <summary>
		/// 构造函数
		/// </summary>
		public Teacher(int pID,string connectionString)
		{
			try
			{
				if(connectionString==""){connectionString=AppConfig.UdfConfig["ConnectionString"];}
	
				l_ID=0;
				l_Name="";
				l_UserID=0;
				l_InstitutionID=0;
				l_TechTitle="";
				l_Phone="";
				l_RtxID="";
				l_Intro="";
				l_PIN="";
				l_ErrorInfo="";

				if(pID>0)
				{
					string SQLStr="SELECT * FROM Role_Teacher WHERE ID="+pID;
					System.Data.SqlClient.SqlDataReader objReader=SqlHelper.ExecuteReader(connectionString,System.Data.CommandType.Text,SQLStr);

					// If no row matches, ID stays 0 and Save will insert a new row instead of
					// updating one.
					if(objReader.Read())
					{
						l_ID=pID;
						l_Name=objReader["Name"].ToString();
						l_UserID=(int)objReader["UserID"];
						l_InstitutionID=(int)objReader["InstitutionID"];
						l_TechTitle=objReader["TechTitle"].ToString();
						l_Phone=objReader["Phone"].ToString();
						l_RtxID=objReader["RtxID"].ToString();
						l_Intro=objReader["Intro"].ToString();
						l_PIN=objReader["PIN"].ToString();
					}
					objReader.Close();
				}
			}
			catch(Exception e)
			{
				l_ErrorInfo=e.Message;
				ErrorProcessor.sfWriteErrorLog(e,"");
			}

		}
		#endregion

		#region 保存
		/// <summary>
		/// 保存老师信息
		/// </summary>
		public bool Save(string connectionString)
		{
			try{
				
				if(connectionString==""){connectionString=AppConfig.UdfConfig["ConnectionString"];}

				//验证是否是合法的用户ID
				User tmpUser=new User(l_UserID,connectionString);
				// A user that cannot be loaded has ID 0. This check and the institution check
				// below set ErrorInfo and return false without writing to the error log.
				if(tmpUser.ID==0)
				{
					l_ErrorInfo=SysInfos.Error_Techer_InvalidUserID;
					return false;
				}
	
				//验证是否是合法的机构ID
				Institution tmpInstitution=new Institution(l_InstitutionID,connectionString);
				if(tmpInstitution.ID==0)
				{
					l_ErrorInfo=SysInfos.Error_Teacher_InvalidInstitutionID;
					return false;
				}

				//保存老师信息
				string SQLStr="";
				System.Data.SqlClient.SqlDataReader objReader;
				if(l_ID==0)
				{
					/*生成PIN*/
					byte[] pinBytes=new byte[3];
					// Three random bytes become six lowercase hex digits: bytes 0A, FF, 3C give
					// "0A-FF-3C", and then "0aff3c".
					using(System.Security.Cryptography.RNGCryptoServiceProvider rng=new System.Security.Cryptography.RNGCryptoServiceProvider())
					{
						rng.GetBytes(pinBytes);
					}
					String PIN=BitConverter.ToString(pinBytes).Replace("-","").ToLower();
					// Only UserID, InstitutionID and PIN go into the insert; the identity value
					// read back gives the row ID used by the update below.
					SQLStr="INSERT INTO Role_Teacher(UserID,InstitutionID,PIN) VALUES("
						+l_UserID+","
						+l_InstitutionID+","
						+StrHelper.sfGetSqlString(PIN)+"); SELECT CAST(@@IDENTITY AS int)";
					objReader=SqlHelper.ExecuteReader(connectionString,System.Data.CommandType.Text,SQLStr);
					objReader.Read();
					l_ID=(int)objReader[0];
					l_PIN=PIN;
					objReader.Close();
				}
			
				SQLStr="SELECT * FROM Role_Teacher WHERE ID="+l_ID;
				System.Data.SqlClient.SqlDataAdapter myDataAdapter=new System.Data.SqlClient.SqlDataAdapter(SQLStr,connectionString);
				System.Data.SqlClient.SqlCommandBuilder myCommandBuilder=new System.Data.SqlClient.SqlCommandBuilder(myDataAdapter);
				myCommandBuilder.QuotePrefix="[";
				myCommandBuilder.QuoteSuffix="]";
				System.Data.DataSet myDataSet=new System.Data.DataSet();
				myDataAdapter.Fill(myDataSet);
				System.Data.DataTable myTable=myDataSet.Tables[0];
			
				// PIN is not among the written columns, so the value set at insert stays.
				myTable.Rows[0]["Name"]=l_Name;
				myTable.Rows[0]["UserID"]=l_UserID;
				myTable.Rows[0]["InstitutionID"]=l_InstitutionID;
				myTable.Rows[0]["TechTitle"]=l_TechTitle;
				myTable.Rows[0]["Phone"]=l_Phone;
				myTable.Rows[0]["RtxID"]=l_RtxID;
				myTable.Rows[0]["Intro"]=l_Intro;
				myDataAdapter.Update(myDataSet);

				return true;
			}
			catch(Exception e)
			{
				l_ErrorInfo=e.Message;
				ErrorProcessor.sfWriteErrorLog(e,"");
				return false;
			}
		}
		#endregion

		#region 删除老师帐户
		/// <summary>
		/// 删除老师帐户
		/// </summary>
		public bool Delete(string connectionString)
		{
			try
			{
				if(connectionString==""){connectionString=AppConfig.UdfConfig["ConnectionString"];}

				//删除老师
				string SQLStr="DELETE FROM Role_Teacher WHERE ID="+l_ID;
				// Returns true even when no row matched, for example when ID is still 0.
				SqlHelper.ExecuteNonQuery(connectionString,System.Data.CommandType.Text,SQLStr);

				return true;
			}
			catch(Exception e)
			{
				l_ErrorInfo=e.Message;
				ErrorProcessor.sfWriteErrorLog(e,"");
				return false;
			}
		}
		#endregion

	}
}
