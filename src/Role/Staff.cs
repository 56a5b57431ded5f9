/*
 * Holds one Role_Staff row, a department, in memory: the constructor loads it by ID, Save writes
 * it back and Delete removes it. Each takes a connection string, and an empty one falls back to
 * the configured ConnectionString. Save inserts a row first when l_ID is 0 and then updates the
 * full row. Delete also sets StaffID to 0 for the department's librarians, in one transaction.
 * Failures are logged and kept in ErrorInfo, and Save and Delete then return false.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Microsoft.VisualBasic;

using CalvaZa.Common;

namespace CalvaZa.Role
{
	/// <summary>
	/// 部门/院系类对象。
	/// </summary>
	public class Staff
	{
		/// <summary>
		/// A value of 0 means the department has no database row yet; Save inserts one and stores
		/// the new identity here.
		/// </summary>
		private int l_ID;

		private string l_StaffName;

		private string l_Service;

		private string l_Principal;

		private string l_ContactInfo;

		private string l_ErrorInfo;
		
		/// <summary>
		/// 获取或者设置 标识符。
		/// </summary>
		public int ID
		{
			get
			{
				int ret=l_ID; 
				return ret;
			}
			set
			{
				l_ID=value;
			}
		}
		/// <summary>
		/// 获取或者设置 部门名称。
		/// </summary>
		public string StaffName
		{
			get
			{
				string ret=l_StaffName; 
				return ret;
			}
			set
			{
				l_StaffName=value;
			}
		}
		/// <summary>
		/// 获取或者设置 服务台代码。即：days3scan初始化参数sect中的部门代码。
		/// </summary>
		public string Service
		{
			get
			{
				string ret=l_Service; 
				return ret;
			}
			set
			{
				l_Service=value;
			}
		}
		/// <summary>
		/// 获取或者设置 院系负责人。
		/// </summary>
		public string Principal
		{
			get
			{
				string ret=l_Principal; 
				return ret;
			}
			set
			{
				l_Principal=value;
			}
		}
		/// <summary>
		/// 获取或者设置 联系信息。
		/// </summary>
		public string ContactInfo
		{
			get
			{
				string ret=l_ContactInfo; 
				return ret;
			}
			set
			{
				l_ContactInfo=value;
			}
		}
		/// <summary>
		/// 获取错误信息（故障诊断用）。
		/// </summary>
		public string ErrorInfo
		{
			get
			{
				string ret=l_ErrorInfo; 
				return ret;
			}
		}
		/// <summary>
		/// 按指定部门标识符读取部门数据，

		/// </summary>
		/// <param name="ID">部门标识符，为0表示新建部门</param>		
		/// <param name="connectionString">连接字符串。</param>
		public Staff(int ID, string connectionString)
		{
			try 
			{
				l_ErrorInfo="";

				// Only the empty string selects the configured connection; null is passed on
				// unchanged.
				if ( connectionString == "" )
				{
					connectionString = AppConfig.UdfConfig["ConnectionString"];
				}

				l_ID=0;
				// This default name stays when ID is 0 or less or the row is missing, so StaffID 0
				// loads as an unnamed department.
				l_StaffName="未设定部门";
				l_Service="";
				l_Principal="";
				l_ContactInfo="";

				if (ID > 0)
				{
				
					string sqlText="SELECT * FROM Role_Staff WHERE ID="+ID;

					SqlDataReader dr=SqlHelper.ExecuteReader(connectionString,CommandType.Text,sqlText);
					
					// A missing row sets ErrorInfo without throwing, and l_ID stays 0, so a later
					// Save inserts a new department.
					if ( dr.Read() )
					{
						l_ID=ID;
						l_StaffName=dr["StaffName"].ToString();
						l_Service=dr["Service"].ToString();
						l_Principal=dr["Principal"].ToString();
						l_ContactInfo=dr["ContactInfo"].ToString();
					}
					else
					{
						l_ErrorInfo=SysInfos.Error_Staff_NotExist;
					}
					dr.Close();
				}
			}
			catch(Exception ex)
			{
				// ErrorInfo takes ex.Message, and the exception is logged instead of rethrown.
				l_ErrorInfo=ex.Message;
				
				ErrorProcessor.sfWriteErrorLog(ex, "");
			}
		}
		
		/// <summary>
		/// 保存部门数据。保存后，可从属性ID获取新增的标识符。
		/// </summary>
		/// <param name="connectionString">连接字符串。</param>	
		/// <returns>成功返回true，否则返回false。</returns>
		public bool Save(string connectionString)
		{
			try 
			{
				if ( connectionString == "" )
				{
					connectionString = AppConfig.UdfConfig["ConnectionString"];
				}
				
				string sqlText;
				SqlDataReader dr;
				
				// A new department first gets a row with only StaffName to obtain its identity.
				// For example, l_ID 0 becomes the new value, say 8, and the update below then
				// fills in the other fields for ID=8.
				if ( l_ID == 0 )
				{
					sqlText = "INSERT INTO Role_Staff(StaffName) VALUES("
						+ StrHelper.sfGetSqlString(l_StaffName) + "); SELECT CAST(@@IDENTITY AS int)";
					dr	= SqlHelper.ExecuteReader(connectionString,CommandType.Text,sqlText);
					dr.Read();
					l_ID=(int)dr[0];
					dr.Close();
				}

				//获取待操作的部门记录的数据集

				sqlText="SELECT * FROM Role_Staff WHERE ID="+l_ID;

				SqlDataAdapter da=new SqlDataAdapter(sqlText,connectionString);

				SqlCommandBuilder cb=new SqlCommandBuilder(da);

				cb.QuotePrefix="[";

				cb.QuoteSuffix="]";

				DataSet ds=new DataSet();
				
				da.Fill(ds,"Role_Staff");

				DataTable myTable=ds.Tables["Role_Staff"];
				
				// Rows[0] throws if no row has this ID, and the catch then returns false.
				myTable.Rows[0]["StaffName"]=l_StaffName;

				myTable.Rows[0]["ContactInfo"]=l_ContactInfo;

				myTable.Rows[0]["Principal"]=l_Principal;

				myTable.Rows[0]["Service"]=l_Service;
				
				da.Update(ds,"Role_Staff");
				
				return true;
			}
			catch(Exception ex)
			{
				l_ErrorInfo=ex.Message;
				
				ErrorProcessor.sfWriteErrorLog(ex, "");

				return false;
			}	
		}
		
		/// <summary>
		/// 删除部门。
		/// </summary>
		/// <param name="connectionString">连接字符串。</param>	
		/// <returns>成功返回true，否则返回false。</returns>
		public bool Delete(string connectionString)
		{
			try 
			{
				if ( connectionString == "" )
				{
					connectionString = AppConfig.UdfConfig["ConnectionString"];
				}
				
				SqlConnection conn=new SqlConnection(connectionString);
				conn.Open();
				
				SqlCommand cmd=conn.CreateCommand();
				// One transaction covers the delete and the librarian reset, so neither is kept
				// without the other.
				SqlTransaction tran=conn.BeginTransaction();
				
				cmd.Connection=conn;
				cmd.Transaction=tran;
				
				try
				{
					//删除部门操作

					string sqlText="DELETE FROM Role_Staff WHERE ID="+l_ID;
					cmd.CommandText=sqlText;
					cmd.ExecuteNonQuery();

					//同时将属于该部门的馆员的所属部门设置为无。

					sqlText="UPDATE Role_Librarian SET StaffID=0 WHERE StaffID="+l_ID;
					cmd.CommandText=sqlText;
					cmd.ExecuteNonQuery();
			
					tran.Commit();

				}
				catch (Exception ex)
				{
					// The transaction is rolled back and the connection closed before returning
					// false, because the outer catch does neither.
					tran.Rollback();
					conn.Close();

					l_ErrorInfo=ex.Message;
				
					ErrorProcessor.sfWriteErrorLog(ex, "");

					return false;
				}
				
				conn.Close();

				return true;
			}
			catch(Exception ex)
			{
				l_ErrorInfo=ex.Message;
				
				ErrorProcessor.sfWriteErrorLog(ex, "");

				return false;
			}	
		}
	}
}
