/*
 * Loads, saves, deletes and reorders one row of the Role_Institution table, where rows form a tree
 * through ParentID and siblings are ordered by a 1-based NodeIndex. The constructor reads the row
 * and counts its direct children, and Update, Delete, MoveUp and MoveDown then work from these
 * cached values, so the object should be fresh before those calls. Each method takes a connection
 * string and uses the ConnectionString entry of AppConfig.UdfConfig when that string is empty.
 * Most failures are not thrown: they are written to ErrorProcessor's log, the message is kept in
 * ErrorInfo, and methods that return bool report false.
 */
using System;
using System.Data.SqlClient;
using Microsoft.VisualBasic;
using CalvaZa.Common;

namespace CalvaZa.Role
{
	/// <summary>
	/// 管理机构信息
	/// </summary>
	public class Institution
	{
		/// <summary>
		/// Stays 0 until a row is loaded or inserted; Update uses 0 to decide to insert.
		/// </summary>
		private int l_ID;
		private int l_ParentID;
		private int l_ManagerID;
		private int l_NodeIndex;
		private string l_Title;
		private string l_Principal;
		private string l_PrincipalContact;
		private string l_Intro;
		private int l_ChildItems;//下级节点数
		private string l_ErrorInfo;

		#region 机构信息属性
		/// <summary>
		/// 机构编号
		/// </summary>
		public int ID{get{return l_ID;}}
		/// <summary>
		/// 父机构
		/// </summary>
		public int ParentID{get{return l_ParentID;}set{l_ParentID=value;}}
		public int NodeIndex{get{return l_NodeIndex;}set{l_NodeIndex=value;}}
		public int ManagerID{get{return l_ManagerID;}set{l_ManagerID=value;}}
		/// <summary>
		/// Builds a new User from ManagerID on every read, passing an empty connection string.
		/// </summary>
		public User Manager
		{
			get
			{
				return new User(l_ManagerID,"");
			}
		}
		public string Title{get{return l_Title;}set{l_Title=value;}}
		/// <summary>
		/// 机构负责人
		/// </summary>
		public string Principal{get{return l_Principal;}set{l_Principal=value;}}
		/// <summary>
		/// 机构联络方式
		/// </summary>
		public string PrincipalContact{get{return l_PrincipalContact;}set{l_PrincipalContact=value;}}
		/// <summary>
		/// 机构简介
		/// </summary>
		public string Intro{get{return l_Intro;}set{l_Intro=value;}}
		/// <summary>
		/// 机构的下级节点
		/// </summary>
		public int ChildItems{get{return l_ChildItems;}set{l_ChildItems=value;}}
		public string ErrorInfo{get{return l_ErrorInfo;}}
		#endregion

		#region 构造函数
		/// <summary>
		/// 构造函数
		/// </summary>
		public Institution(int pID,string connectionString)
		{
			try
			{
				//为属性设置默认值
				if(connectionString==""){connectionString=AppConfig.UdfConfig["ConnectionString"];}
	
				l_ErrorInfo="";
				l_ID=0;
				l_ParentID=0;
				l_NodeIndex=0;
				// A new institution defaults to manager 1 unless a stored row overrides it.
				l_ManagerID=1;
				l_Title="";
				l_Principal="";
				l_PrincipalContact="";
				l_Intro="";
				string SQLStr;
				
				//为单位信息赋值
				if(pID>0)
				{
					SQLStr="SELECT * FROM Role_Institution WHERE ID="+pID;
					System.Data.SqlClient.SqlDataReader objReader=SqlHelper.ExecuteReader(connectionString,System.Data.CommandType.Text,SQLStr);
					// When no row has this ID, ID stays 0, and Teacher.Save uses that to reject
					// the institution.
					if(objReader.Read())
					{
						l_ID=pID;
						l_ParentID=(int)objReader["ParentID"];
						l_NodeIndex=(int)objReader["NodeIndex"];
						l_ManagerID=(int)objReader["ManagerID"];
						l_Title=objReader["Title"].ToString();
						l_Principal=objReader["Principal"].ToString();
						l_PrincipalContact=objReader["PrincipalContact"].ToString();
						l_Intro=objReader["Intro"].ToString();
					}
					objReader.Close();
				}
				//统计该机构的下级节点数目
				SQLStr="SELECT COUNT(ID) FROM Role_Institution WHERE ParentID="+pID;
				System.Data.SqlClient.SqlDataReader objSubReader=SqlHelper.ExecuteReader(connectionString,System.Data.CommandType.Text,SQLStr);
				objSubReader.Read();
				l_ChildItems=(int)objSubReader[0];
				objSubReader.Close();
			}
			catch(Exception e)
			{
				l_ErrorInfo=e.Message;
				ErrorProcessor.sfWriteErrorLog(e,"");
			}

		}
		#endregion

		#region 保存单位
		/// <summary>
		/// 保存单位信息
		/// </summary>
		public bool Update(string connectionString)
		{
			try{
				
				if(connectionString==""){connectionString=AppConfig.UdfConfig["ConnectionString"];}

				string SQLStr;
				// A new object is inserted with only Title and ParentID so that its identity value
				// can be read back; the full set of fields is written by the shared update below.
				if(l_ID==0)
				{//插入记录
					SQLStr="INSERT INTO Role_Institution(Title,ParentID) VALUES("
						+StrHelper.sfGetSqlString(l_Title)+","
						+l_ParentID+"); SELECT CAST(@@IDENTITY AS int)";
					System.Data.SqlClient.SqlDataReader objReader=SqlHelper.ExecuteReader(connectionString,System.Data.CommandType.Text,SQLStr);
					objReader.Read();
					l_ID=(int)objReader[0];
					objReader.Close();
				}
				
				//加载单位信息
				SQLStr="SELECT * FROM Role_Institution WHERE ID="+l_ID;
				System.Data.SqlClient.SqlDataAdapter myDataAdapter=new System.Data.SqlClient.SqlDataAdapter(SQLStr,connectionString);
				// The command builder derives the UPDATE statement from the SELECT, and bracket
				// quoting keeps the column names intact; if no row matches l_ID, Rows[0] throws
				// and the method returns false.
				System.Data.SqlClient.SqlCommandBuilder myCommandBuilder=new System.Data.SqlClient.SqlCommandBuilder(myDataAdapter);
				myCommandBuilder.QuotePrefix="[";
				myCommandBuilder.QuoteSuffix="]";
				System.Data.DataSet myDataSet=new System.Data.DataSet();
				myDataAdapter.Fill(myDataSet);
				System.Data.DataTable myTable=myDataSet.Tables[0];
			
				myTable.Rows[0]["ParentID"]=l_ParentID;
				myTable.Rows[0]["NodeIndex"]=l_NodeIndex;
				myTable.Rows[0]["ManagerID"]=l_ManagerID;
				myTable.Rows[0]["Title"]=l_Title;
				myTable.Rows[0]["Principal"]=l_Principal;
				myTable.Rows[0]["PrincipalContact"]=l_PrincipalContact;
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

		#region 删除单位及其子项
		/// <summary>
		/// 递归删除单位及其子项
		/// </summary>
		public bool Delete(string connectionString)
		{
			try
			{
				if(connectionString==""){connectionString=AppConfig.UdfConfig["ConnectionString"];}

				//先删除下级所有节点
				string SQLStr;
				// Uses the child count cached at construction. Each child is loaded as a new
				// Institution, which counts its own children, and deletes its subtree first, so
				// removal runs depth-first from the leaves up.
				if(l_ChildItems>0)
				{
					SQLStr="SELECT ID FROM Role_Institution WHERE ParentID="+l_ID;
					System.Data.SqlClient.SqlDataReader objReader=SqlHelper.ExecuteReader(connectionString,System.Data.CommandType.Text,SQLStr);
					while(objReader.Read())
					{
						Institution insSub=new Institution((int)objReader["ID"],"");
						insSub.Delete("");
					}
					objReader.Close();
				}

				//删除本单位
				SQLStr="DELETE FROM Role_Institution WHERE ID="+l_ID;
				//后续同级单位顺序数前移一位（仅当本单位确实被删除）
				if(SqlHelper.ExecuteNonQuery(connectionString,System.Data.CommandType.Text,SQLStr)>0)
				{
					// Closes the gap in the sibling order: with siblings at 1 to 4, deleting index
					// 2 moves 3 and 4 to 2 and 3. This is skipped when the DELETE matched no row.
					SQLStr="UPDATE Role_Institution SET NodeIndex=NodeIndex-1 WHERE ParentID=@ParentID AND NodeIndex>@NodeIndex";
					SqlHelper.ExecuteNonQuery(connectionString,System.Data.CommandType.Text,SQLStr,new SqlParameter("@ParentID",l_ParentID),new SqlParameter("@NodeIndex",l_NodeIndex));
				}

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

		#region 上移节点
		/// <summary>
		/// 上移节点
		/// </summary>
		public bool MoveUp(string connectionString)
		{
			bool blnRet=false;
			if(connectionString==""){connectionString=AppConfig.UdfConfig["ConnectionString"];}
			// Index 1 is already first, so the call changes nothing and reports success.
			if(l_NodeIndex>1)
			{
				//开启本地事务
				SqlConnection conn=new SqlConnection(connectionString);
				// Opening the connection and starting the transaction happen outside the try, so
				// their exceptions reach the caller instead of ErrorInfo.
				conn.Open();
				SqlCommand myCommand=conn.CreateCommand();
				SqlTransaction myTrans=conn.BeginTransaction();
				myCommand.Connection=conn;
				myCommand.Transaction=myTrans;
				try
				{
					//先更新上级节点的对应下级节点的顺序数
					string SQLStr="UPDATE Role_Institution SET NodeIndex=NodeIndex+1 WHERE ParentID="+l_ParentID;
					// The previous sibling is moved first, matched by NodeIndex n-1; if this row
					// were shifted first, it would also sit at n-1 and be caught by that
					// statement. For n=3, the sibling at 2 goes to 3, then this row goes from 3 to
					// 2.
					SQLStr+=" AND NodeIndex="+(l_NodeIndex-1);
					myCommand.CommandText=SQLStr;
					myCommand.ExecuteNonQuery();
					//再更新本节点的顺序数
					SQLStr="UPDATE Role_Institution SET NodeIndex=NodeIndex-1 WHERE ID="+l_ID;
					myCommand.CommandText=SQLStr;
					myCommand.ExecuteNonQuery();
					myTrans.Commit();

					// The cached index changes only after the commit; on rollback it keeps its old
					// value.
					l_NodeIndex--;
					blnRet=true;
				}
				catch(Exception e)
				{
					myTrans.Rollback();
					l_ErrorInfo=e.Message;
					ErrorProcessor.sfWriteErrorLog(e,"");
				}
				finally
				{
					conn.Close();
				}
			}
			else
			{
				blnRet=true;
			}
			return blnRet;
		}
		#endregion 

		#region 下移节点
		/// <summary>
		/// 下移节点
		/// </summary>
		public bool MoveDown(string connectionString)
		{
			bool blnRet=false;
			if(connectionString==""){connectionString=AppConfig.UdfConfig["ConnectionString"];}
			// Loads the parent to get its child count, which is the last index; for a top-level
			// row, ParentID 0 counts all top-level rows.
			Institution insParent=new Institution(l_ParentID,"");
			if(l_NodeIndex<insParent.ChildItems)
			{
				//开启本地事务
				SqlConnection conn=new SqlConnection(connectionString);
				conn.Open();
				SqlCommand myCommand=conn.CreateCommand();
				SqlTransaction myTrans=conn.BeginTransaction();
				myCommand.Connection=conn;
				myCommand.Transaction=myTrans;
				try
				{
					//移动下级数值
					string SQLStr="UPDATE Role_Institution SET NodeIndex=NodeIndex-1 WHERE ParentID="+l_ParentID;
					// Mirrors MoveUp: with 3 siblings and this row at 2, the sibling at 3 moves to
					// 2 first, then this row moves from 2 to 3, all inside one transaction.
					SQLStr+=" AND NodeIndex="+(l_NodeIndex+1);
					myCommand.CommandText=SQLStr;
					myCommand.ExecuteNonQuery();
					//移动本数值
					SQLStr="UPDATE Role_Institution SET NodeIndex=NodeIndex+1 WHERE ID="+l_ID;
					myCommand.CommandText=SQLStr;
					myCommand.ExecuteNonQuery();
					myTrans.Commit();

					l_NodeIndex++;
					blnRet=true;
				}
				catch(Exception e)
				{
					myTrans.Rollback();
					l_ErrorInfo=e.Message;
					ErrorProcessor.sfWriteErrorLog(e,"");
				}
				finally
				{
					conn.Close();
				}
			}
			else
			{
				// The row is already last, so nothing changes and the call reports success.
				blnRet=true;
			}
			return blnRet;
		}
		#endregion
	}
}
