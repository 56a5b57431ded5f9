/*
 * Holds one Role_PrivilegeGroup row in memory. The constructor loads it by ID or keeps defaults
 * for a new group, and Save writes every field back. Delete removes the row and moves its members
 * to groups 1, 2 or 3 in one transaction. AddUser and RemoveUser change a User's group and persist
 * it through User.Save. Failures are logged and, except in Save, their message is kept in
 * ErrorInfo, which callers read after a false or null return.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Microsoft.VisualBasic;

using CalvaZa.Common;

namespace CalvaZa.Role
{
	/// <summary>
	/// 用户组。
	/// </summary>
	public class PrivilegeGroup
	{
		/// <summary>
		/// A value of 0 means the group has no database row yet; Save inserts one and stores the
		/// new identity here.
		/// </summary>
		private int l_ID;

		private string l_Title;

		private int l_FileboxSize;

		private bool l_BuiltIn;

		private string l_Description;

		private string l_ServiceACL;

		private string l_ResourceACL;

		/// <summary>
		/// The constructor resets this to empty. Later methods only overwrite it on failure and
		/// never clear it on success.
		/// </summary>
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
		/// 获取或者设置 名称。
		/// </summary>
		public string Title
		{
			get
			{
				string ret=l_Title; 
				return ret;
			}
			set
			{
				l_Title=value;
			}
		}
		/// <summary>
		/// 获取或者设置 文件柜大小。
		/// </summary>
		public int FileboxSize
		{
			get
			{
				return l_FileboxSize;
			}
			set
			{
				l_FileboxSize=value;
			}
		}
		/// <summary>
		/// 获取或者设置 是否系统内建。
		/// </summary>
		public bool BuiltIn
		{
			get
			{
				bool ret=l_BuiltIn; 
				return ret;
			}
			set
			{
				l_BuiltIn=value;
			}
		}
		/// <summary>
		/// 获取或者设置 描述。
		/// </summary>
		public string Description
		{
			get
			{
				string ret=l_Description; 
				return ret;
			}
			set
			{
				l_Description=value;
			}
		}
		/// <summary>
		/// 获取或者设置 服务授权信息。
		/// </summary>
		public string ServiceACL
		{
			get
			{
				string ret=l_ServiceACL; 
				return ret;
			}
			set
			{
				l_ServiceACL=value;
			}
		}
		/// <summary>
		/// 获取或者设置 资源授权信息。
		/// </summary>
		public string ResourceACL
		{
			get
			{
				string ret=l_ResourceACL; 
				return ret;
			}
			set
			{
				l_ResourceACL=value;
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
		/// 按指定用户标识符读取用户组数据。

		/// </summary>
		/// <param name="ID">用户组标识符，为0表示新建用户组。</param>		
		public PrivilegeGroup(int ID)
		{
			// Declared outside the try so the catch can close a reader left open by an exception.
			SqlDataReader dr = null;
			try 
			{
				l_ErrorInfo="";

				// Defaults go first, so an ID of 0 or less, or a missing row, leaves an empty
				// group with l_ID 0 that Save will insert as new.
				l_ID=0;
				l_Title="";
				l_FileboxSize=0;
				l_BuiltIn=false;
				l_Description="";
				l_ServiceACL="";
				l_ResourceACL="";

				if (ID > 0)
				{
				
					string sqlText="SELECT * FROM Role_PrivilegeGroup WHERE ID="+ID;

					dr=SqlHelper.ExecuteReader(
						AppConfig.UdfConfig["ConnectionString"],CommandType.Text,sqlText);
					
					// A missing row sets ErrorInfo without throwing, and l_ID stays 0, so a later
					// Save inserts a new group instead of updating this ID.
					if ( dr.Read() )
					{
						l_ID=ID;
						l_Title=dr["Title"].ToString();
						// Direct casts throw if FileboxSize or BuiltIn is NULL, and the catch
						// handles it after l_ID is already set. Text columns use ToString, so NULL
						// becomes "".
						l_FileboxSize=(int)dr["FileboxSize"];
						l_BuiltIn=(bool)dr["BuiltIn"];
						l_Description=dr["Description"].ToString();
						l_ServiceACL=dr["ServiceACL"].ToString();
						l_ResourceACL=dr["ResourceACL"].ToString();
					}
					else
					{
						l_ErrorInfo=SysInfos.Error_PrivilegeGroup_NotExist;
					}
					dr.Close();
				}
			}
			catch(Exception ex)
			{
				if (dr != null) dr.Close();
				l_ErrorInfo=ex.Message;
				
				ErrorProcessor.sfWriteErrorLog(ex, "");
			}
		}

		/// <summary>
		/// 保存用户组数据。保存后，可从属性ID获取新增的标识符。
		/// </summary>
		/// <returns>成功返回true，否则返回false。</returns>
		public bool Save()
		{
			bool Result=false;

			try 
			{
				string sqlText;

				SqlDataReader dr;
				
				// A new group first gets a row with only Title to obtain its identity, and then
				// follows the same path as an existing one. For example, l_ID 0 becomes, say, 15,
				// and the select below reads ID=15.
				if ( l_ID == 0 )
				{
					sqlText = "INSERT INTO Role_PrivilegeGroup(Title) VALUES("
						+ StrHelper.sfGetSqlString(l_Title) + "); SELECT CAST(@@IDENTITY AS int)";
					dr	= SqlHelper.ExecuteReader(
						AppConfig.UdfConfig["ConnectionString"],CommandType.Text,sqlText);
					dr.Read();
					l_ID=(int)dr[0];
					dr.Close();
				}

				//获取待操作的用户记录的数据集

				sqlText="SELECT * FROM Role_PrivilegeGroup WHERE ID="+l_ID;

				SqlDataAdapter da=new SqlDataAdapter(sqlText,
					AppConfig.UdfConfig["ConnectionString"]);

				SqlCommandBuilder cb=new SqlCommandBuilder(da);

				cb.QuotePrefix="[";

				cb.QuoteSuffix="]";

				DataSet ds=new DataSet();
				
				da.Fill(ds,"Role_PrivilegeGroup");

				DataTable myTable=ds.Tables["Role_PrivilegeGroup"];
				
				// Rows[0] throws if no row has this ID, for example after a delete; the catch then
				// makes Save return false.
				myTable.Rows[0]["Title"]=l_Title;

				myTable.Rows[0]["Description"]=l_Description;

				myTable.Rows[0]["FileboxSize"]=l_FileboxSize;

				myTable.Rows[0]["ResourceACL"]=l_ResourceACL;

				myTable.Rows[0]["ServiceACL"]=l_ServiceACL;

				myTable.Rows[0]["BuiltIn"]=l_BuiltIn;

				// The command builder derives the UPDATE from the select, which needs the table to
				// expose a key column.
				da.Update(ds,"Role_PrivilegeGroup");

				Result = true;

			}
			catch(Exception ex)
			{
				// Unlike the other methods, Save logs but leaves ErrorInfo unchanged.
				ErrorProcessor.sfWriteErrorLog(ex, "");
			}			

			return Result;
		}

		/// <summary>
		/// 删除用户组。
		/// </summary>
		/// <returns>成功返回true，否则返回false。</returns>
		public bool Delete()
		{
			bool Result=false;

			try 
			{
				// Built-in groups are refused with a message and the database is not touched, so
				// the method returns false.
				if ( l_BuiltIn )
				{
					l_ErrorInfo = SysInfos.Error_PrivilegeGroup_DeteleBuiltInGroup;
				}
				else
				{
					SqlConnection conn=new SqlConnection(AppConfig.UdfConfig["ConnectionString"]);
					conn.Open();
				
					SqlCommand cmd=conn.CreateCommand();
					// All five statements share one transaction, so the deleted row and the
					// members' new groups commit together or not at all.
					SqlTransaction tran=conn.BeginTransaction();
				
					cmd.Connection=conn;
					cmd.Transaction=tran;
				
					try
					{
						//删除用户组操作

						string sqlText="DELETE FROM Role_PrivilegeGroup WHERE " 
							+ " ID="+l_ID;
						cmd.CommandText=sqlText;
						cmd.ExecuteNonQuery();

						//将被删除的用户组内的已登记的馆员账户重新放到“登记的馆员”用户组中

						sqlText = "UPDATE Role_User SET PrivilegeGroup=1"
							+ " WHERE LibrarianID>0 AND PrivilegeGroup="+l_ID;
						cmd.CommandText=sqlText;
						cmd.ExecuteNonQuery();

						//将被删除的用户组内的未登记的用户账户

						sqlText = "UPDATE Role_User SET PrivilegeGroup=3"
							+ " WHERE LibrarianID=0 AND  ReaderID='' AND PrivilegeGroup="+l_ID;
						cmd.CommandText=sqlText;
						cmd.ExecuteNonQuery();

						//将被删除的用户组内已登记的读者账户重新放到“登记的读者”用户组中

						sqlText = "UPDATE Role_User SET PrivilegeGroup=2"
							+ " WHERE ReaderID<>'' AND PrivilegeGroup="+l_ID;
						cmd.CommandText=sqlText;
						cmd.ExecuteNonQuery();

						//将被删除的用户组内的已导入的用户账户重新分配到“未登记的用户”用户组中

						sqlText = "UPDATE Role_User_Imported SET PrivilegeGroup=3"
							+ " WHERE PrivilegeGroup="+l_ID;
						cmd.CommandText=sqlText;
						cmd.ExecuteNonQuery();
			
						tran.Commit();

						Result = true;

					}
					catch (Exception ex)
					{
						// Rollback undoes every statement already run, so the group and its
						// members stay as they were.
						tran.Rollback();

						l_ErrorInfo=ex.Message;
				
						ErrorProcessor.sfWriteErrorLog(ex, "");
					}
				
					// Reached after both commit and rollback. The outer catch handles failures of
					// Open or BeginTransaction.
					conn.Close();
				}
			}
			catch(Exception ex)
			{
				l_ErrorInfo=ex.Message;
				
				ErrorProcessor.sfWriteErrorLog(ex, "");
			}			

			return Result;
		}

		/// <summary>
		/// 添加用户到用户组。
		/// </summary>
		/// <param name="objUser">用户实例。</param>
		/// <returns>成功返回true，否则返回false。</returns>
		public bool AddUser(User objUser)
		{
			bool Result=false;

			try 
			{
				// The group is set on the User object before saving, and it keeps this value even
				// when Save fails.
				objUser.PrivilegeGroup=l_ID;
				if ( objUser.Save("") )
				{
					Result = true;
				}
				else
				{
					l_ErrorInfo = objUser.ErrorInfo;
				}
			}
			catch(Exception ex)
			{
				l_ErrorInfo=ex.Message;
				
				ErrorProcessor.sfWriteErrorLog(ex, "");
			}			

			return Result;
		}

		/// <summary>
		/// 从用户组中移除用户。
		/// </summary>
		/// <param name="objUser">用户实例。</param>
		/// <returns>成功返回true，否则返回false。</returns>
		public bool RemoveUser(User objUser)
		{
			bool Result=false;

			try 
			{
				// A librarian goes back to group 1, a user with an empty ReaderID to group 3 and
				// any other user to group 2, the same defaults Delete uses.
				if ( objUser.LibrarianID > 0 )
				{
					objUser.PrivilegeGroup=1;
				}
				else if ( objUser.ReaderID == "" )
				{
					objUser.PrivilegeGroup=3;
				}
				else
				{
					objUser.PrivilegeGroup=2;
				}

				// On failure, the User's own ErrorInfo is copied here so the caller sees why.
				if ( objUser.Save("") )
				{
					Result = true;
				}
				else
				{
					l_ErrorInfo = objUser.ErrorInfo;
				}
			}
			catch(Exception ex)
			{
				l_ErrorInfo=ex.Message;
				
				ErrorProcessor.sfWriteErrorLog(ex, "");
			}			

			return Result;
		}

		/// <summary>
		/// 获取从属于指定用户组的用户数据表。
		/// </summary>
		/// <returns>成功返回用户数据表，否则返回null。</returns>
		public DataTable GetUsersTable()
		{
			DataTable dtbl=null;

			try 
			{
				// For a group never saved (l_ID 0) this selects users whose PrivilegeGroup is 0.
				string sqlText = "SELECT * FROM Role_User WHERE PrivilegeGroup=" + l_ID;
				DataSet ds=SqlHelper.ExecuteDataset(AppConfig.UdfConfig["ConnectionString"],
					CommandType.Text,sqlText);

				// Returns the single result table; on an exception dtbl stays null and ErrorInfo
				// holds the message.
				dtbl = ds.Tables[0];
			}
			catch(Exception ex)
			{
				l_ErrorInfo=ex.Message;
				
				ErrorProcessor.sfWriteErrorLog(ex, "");
			}			

			return dtbl;
		}

		/// <summary>
		/// 获取从属于指定用户组的已导入用户数据表。
		/// </summary>
		/// <returns>成功返回用户数据表，否则返回null。</returns>
		public DataTable GetImportedUsersTable()
		{
			DataTable dtbl=null;

			try 
			{
				// Same query as GetUsersTable, run against the imported-user table.
				string sqlText = "SELECT * FROM Role_User_Imported WHERE PrivilegeGroup=" + l_ID;
				DataSet ds=SqlHelper.ExecuteDataset(AppConfig.UdfConfig["ConnectionString"],
					CommandType.Text,sqlText);

				dtbl = ds.Tables[0];
			}
			catch(Exception ex)
			{
				l_ErrorInfo=ex.Message;
				
				ErrorProcessor.sfWriteErrorLog(ex, "");
			}			

			return dtbl;
		}
	}
}
