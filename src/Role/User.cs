/*
 * Represents a site account stored in the Role_User table. The constructors load a row by ID or by
 * account name into the private fields, the properties read and edit those fields, and Save writes
 * them all back, inserting a new row first while the ID is still 0. LogIn, Register,
 * AttachReaderID and ResetPassword check their input against a freshly loaded temporary User, then
 * either call Save or copy that user's fields into this instance. Most methods do not throw: they
 * store a message in ErrorInfo, write an error log and return false, null or an empty value, so
 * callers check the result first and then ErrorInfo. ExtreInfo round-trips through an XML fragment
 * column, and super-certified users are tracked in a separate online table between
 * ArriveInOnlineTable and LevelFromOnlineTable.
 */
namespace CalvaZa.Role
{

	using System;
	using System.Data;
	using System.Web;
	using System.IO;
	using System.Data.SqlClient;
	using System.Xml;
	using CalvaZa.Common;
	using CalvaZa.Globals;
	using Microsoft.VisualBasic;
	
	/// <summary>
	/// Throughout the class an ID of 0 means an anonymous or not-yet-saved user: Save inserts when
	/// it sees 0, and the ID constructor skips the query for 0.
	/// </summary>
	public class User
	{
		/// <summary>
		/// This is the ID of a Log_VisitSite row. On a successful login that row's UserID is set to
		/// this user, and the Guest property wraps the value. No reset path clears it.
		/// </summary>
		private decimal l_GuestID;
		private int l_ID;
		private string l_Account;
		private string l_Password;
		/// <summary>
		/// Every reset path (anonymous construction, unknown account, LogOut) assigns 4.
		/// </summary>
		private int l_PrivilegeGroup;
		private string l_Name;
		private string l_E_Mail;
		private string l_Blog;
		private string l_JobTitle;
		private string l_JobDepartment;
		private string l_Degree;
		/// <summary>
		/// Extra name/value pairs kept in the ExtreInfo column as sibling XML elements. The field
		/// can be null after the account constructor finds no row, which is why ReadExtreInfoItem
		/// and WriteExtreInfoItem test for null.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, string> l_ExtreInfo;
		private string l_ReaderID;
		private int l_StudentID;
		private int l_TeacherID;
		private int l_LibrarianID;
		private int l_DemeritPoint;
		private int l_Contribute;
		private DateTime l_RegisterTime;
		private string l_RegistIp;
		private string l_TipQuestion;
		private string l_TipAnswer;
		/// <summary>
		/// None of the four flags below are read from or written to Role_User. LogIn sets
		/// l_IsCertified, the IsSuperCertified setter can set both certification flags, and LogOut
		/// clears them all.
		/// </summary>
		private bool l_IsLocked;
		private bool l_IsCertified;
		private bool l_IsDeniedIP;
		private bool l_IsSuperCertified;
		/// <summary>
		/// ArriveInOnlineTable and LevelFromOnlineTable dereference this whenever
		/// l_IsSuperCertified is true, so it must be assigned before the super flag is used there.
		/// </summary>
		private UserImported l_ImportedUser;
		/// <summary>
		/// Holds the last failure message. Only the ID constructor resets it to "", so after other
		/// calls it can still hold an earlier message even when the call succeeded.
		/// </summary>
		private string l_ErrorInfo;
		
		/// <summary>
		/// Same backing field as ID; either property reads and writes l_ID.
		/// </summary>
		public int UserID
		{
			get
			{
				return l_ID;
			}
			set
			{
				l_ID = value;
			}
		}
		/// <summary>
		/// Falls back to the account when the display name is empty; for example, Name "" and
		/// Account "bob" give "bob".
		/// </summary>
		public string AliasName
		{
			get
			{
				if (l_Name == "")
				{
					return l_Account;
				}
				else
				{
					return l_Name;
				}
			}
		}
		
		public decimal GuestID
		{
			get
			{
				return l_GuestID;
			}
			set
			{
				l_GuestID = value;
			}
		}
		/// <summary>
		/// Creates a new Guest from the stored guest ID on every read, so changes made to the
		/// returned object are not kept here.
		/// </summary>
		public Guest Guest
		{
			get
			{
				return new Guest(l_GuestID, "");
			}
		}

		public int ID
		{
			get
			{
				return l_ID;
			}
			set
			{
				l_ID = value;
			}
		}
		public string Account
		{
			get
			{
				return l_Account;
			}
			set
			{
				l_Account = value;
			}
		}
		public string Password
		{
			get
			{
				return l_Password;
			}
			set
			{
				l_Password = value;
			}
		}
		public int PrivilegeGroup
		{
			get
			{
				return l_PrivilegeGroup;
			}
			set
			{
				l_PrivilegeGroup = value;
			}
		}
		public string Name
		{
			get
			{
				return l_Name;
			}
			set
			{
				l_Name = value;
			}
		}
		public string E_Mail
		{
			get
			{
				return l_E_Mail;
			}
			set
			{
				l_E_Mail = value;
			}
		}
		public string Blog
		{
			get
			{
				return l_Blog;
			}
			set
			{
				l_Blog = value;
			}
		}
		public string JobTitle
		{
			get
			{
				return l_JobTitle;
			}
			set
			{
				l_JobTitle = value;
			}
		}
		public string JobDepartment
		{
			get
			{
				return l_JobDepartment;
			}
			set
			{
				l_JobDepartment = value;
			}
		}
		public string Degree
		{
			get
			{
				return l_Degree;
			}
			set
			{
				l_Degree = value;
			}
		}
		public System.Collections.Generic.Dictionary<string, string> ExtreInfo
		{
			get
			{
				return l_ExtreInfo;
			}
			set
			{
				l_ExtreInfo = value;
			}
		}
		public string ReaderID
		{
			get
			{
				return l_ReaderID;
			}
			set
			{
				l_ReaderID = value;
			}
		}
		public int StudentID
		{
			get
			{
				return l_StudentID;
			}
			set
			{
				l_StudentID = value;
			}
		}
		public int TeacherID
		{
			get
			{
				return l_TeacherID;
			}
			set
			{
				l_TeacherID = value;
			}
		}
		public int LibrarianID
		{
			get
			{
				return l_LibrarianID;
			}
			set
			{
				l_LibrarianID = value;
			}
		}
		/// <summary>
		/// Each of these role properties creates a new instance from the stored ID on every access.
		/// The returned object is not cached or tracked by this User.
		/// </summary>
		public Reader Reader
		{
			get
			{
				return new Reader(l_ReaderID);
			}
		}
		public Librarian Librarian
		{
			get
			{
				return new Librarian(l_LibrarianID, "");
			}
		}
		public Student Student
		{
			get
			{
				return new Student(l_StudentID, "");
			}
		}
		public Teacher Teacher
		{
			get
			{
				return new Teacher(l_TeacherID, "");
			}
		}
		public int Contribute
		{
			get
			{
				return l_Contribute;
			}
			set
			{
				l_Contribute = value;
			}
		}
		public int DemeritPoint
		{
			get
			{
				return l_DemeritPoint;
			}
			set
			{
				l_DemeritPoint = value;
			}
		}
		/// <summary>
		/// Read-only from outside. It is set only by the constructors, LogIn and Register, and Save
		/// writes it back.
		/// </summary>
		public DateTime RegisterTime
		{
			get
			{
				return l_RegisterTime;
			}
		}
		public string RegistIP
		{
			get
			{
				return l_RegistIp;
			}
		}
		public string TipQuestion
		{
			get
			{
				return l_TipQuestion;
			}
			set
			{
				l_TipQuestion = value;
			}
		}
		public string TipAnswer
		{
			get
			{
				return l_TipAnswer;
			}
			set
			{
				l_TipAnswer = value;
			}
		}
		public bool IsLocked
		{
			get
			{
				return l_IsLocked;
			}
			set
			{
				l_IsLocked = value;
			}
		}
		/// <summary>
		/// A super-certified user always counts as certified, even when l_IsCertified was never
		/// set.
		/// </summary>
		public bool IsCertified
		{
			get
			{
				return l_IsCertified || l_IsSuperCertified;
			}
		}
		public bool IsDeniedIP
		{
			get
			{
				return l_IsDeniedIP;
			}
		}
		/// <summary>
		/// Setting true also sets l_IsCertified. Setting false leaves l_IsCertified as it was, so a
		/// user certified by LogIn stays certified.
		/// </summary>
		public bool IsSuperCertified
		{
			get
			{
				return l_IsSuperCertified;
			}
			set
			{
				l_IsSuperCertified = value;
				if (value) {
					l_IsCertified = value;
				}
			}
		}
		public UserImported ImportedUser
		{
			get
			{
				return l_ImportedUser;
			}
			set
			{
				l_ImportedUser = value;
			}
		}
		public string ErrorInfo
		{
			get
			{
				return l_ErrorInfo;
			}
		}
	
		/// <summary>
		/// Counts this user's rows in Log_VisitSite. As in every method here, an empty connection
		/// string falls back to the configured ConnectionString. There is no try block, so database
		/// errors reach the caller.
		/// </summary>
		public int VisitTimes(string connectionString)
		{
			if (connectionString == "") {
				connectionString = AppConfig.UdfConfig["ConnectionString"];
			}
			int returnValue;
			string sqlClause = "SELECT COUNT(ID) FROM Log_VisitSite WHERE UserID=" + l_ID;
			SqlDataReader tmpDataReader = SqlHelper.ExecuteReader(connectionString, CommandType.Text, sqlClause);
			// COUNT always yields exactly one row, so the result of Read is not tested.
			tmpDataReader.Read();
			returnValue = Convert.ToInt32(tmpDataReader[0]);
			tmpDataReader.Close();
			return returnValue;
		}
		/// <summary>
		/// Totals ServiceTime over this user's visit rows. There is no try block, so a sum outside
		/// the Int32 range makes Convert.ToInt32 throw to the caller.
		/// </summary>
		public int ServiceTime(string connectionString)
		{
			if (connectionString == "") {
				connectionString = AppConfig.UdfConfig["ConnectionString"];
			}
			int returnValue;
			string sqlClause = "SELECT SUM(ServiceTime) FROM Log_VisitSite WHERE UserID=" + l_ID;
			SqlDataReader tmpDataReader = SqlHelper.ExecuteReader(connectionString, CommandType.Text, sqlClause);
			tmpDataReader.Read();
			// SUM over no visits is NULL: no time served.
			returnValue = Information.IsDBNull(tmpDataReader[0]) ? 0 : Convert.ToInt32(tmpDataReader[0]);
			tmpDataReader.Close();
			return returnValue;
		}
	
		/// <summary>
		/// Wraps the stored fragment in an XML declaration and a Record root so that a bare run of
		/// sibling elements becomes one well-formed document. For example,
		/// "&lt;Phone&gt;123&lt;/Phone&gt;&lt;Room&gt;4&lt;/Room&gt;" yields {Phone:"123",
		/// Room:"4"}. An empty string yields an empty dictionary, and any parse error is logged,
		/// recorded in ErrorInfo and also yields an empty dictionary, never null.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, string> execParseExtreInfo(string _extreInfo)
		{
			try {
				if (_extreInfo.Length > 0) {
					string strHead = "<?xml version=\"1.0\" encoding=\"gb2312\"?><Record>";
					string strTail = "</Record>";
					XmlDocument objDoc = new XmlDocument();
					objDoc.LoadXml(strHead + _extreInfo + strTail);
					XmlElement rootNode = objDoc.DocumentElement;
					System.Collections.Generic.Dictionary<string, string> tmpExtreInfo = new System.Collections.Generic.Dictionary<string, string>();
					// Every child of Record must be an element. The foreach casts each node to
					// XmlElement, and any other node type throws into the catch, which discards
					// all pairs. For duplicate element names only the first value is kept.
					foreach (XmlElement tmpNode in rootNode.ChildNodes) {
						if (!tmpExtreInfo.ContainsKey(tmpNode.Name)) {
							tmpExtreInfo.Add(tmpNode.Name, tmpNode.InnerText);
						}
					}
					return tmpExtreInfo;
				} else {
					return new System.Collections.Generic.Dictionary<string, string>();
				}
			} catch (Exception Ex) {
				l_ErrorInfo = Ex.Message;
				ErrorProcessor.sfWriteErrorLog(Ex, "");
				return new System.Collections.Generic.Dictionary<string, string>();
			}
		}
		/// <summary>
		/// Inverse of execParseExtreInfo. It appends one child element per pair under the root of
		/// SysInfos.Empty_Xml_Record and returns only the root's inner XML, so the stored text has
		/// no declaration or wrapper. Null or empty input yields "". A key that is not a valid XML
		/// element name makes CreateElement throw, and the whole result falls back to "" after
		/// logging.
		/// </summary>
		private string execAssembleExtreInfo(System.Collections.Generic.Dictionary<string, string> _extreInfo)
		{
			string returnValue = "";
			try {
				if (!(_extreInfo == null) && _extreInfo.Count > 0) {
					XmlDocument objDoc = new XmlDocument();
					objDoc.LoadXml(SysInfos.Empty_Xml_Record);
					XmlElement rootNode = objDoc.DocumentElement;
					foreach (System.Collections.Generic.KeyValuePair<string, string> tmpItem in _extreInfo) {
						XmlElement tmpNode = objDoc.CreateElement(tmpItem.Key);
						tmpNode.InnerText = tmpItem.Value;
						rootNode.AppendChild(tmpNode);
					}
					// InnerXml escapes markup characters in values, so text such as "a<b" survives
					// the round trip through InnerText when parsed back.
					returnValue = rootNode.InnerXml;
				}
			} catch (Exception Ex) {
				l_ErrorInfo = Ex.Message;
				ErrorProcessor.sfWriteErrorLog(Ex, "");
			}
			return returnValue;
		}
		// UserID:用户ID 为0时 初始化用户信息为匿名用户
		public User(int _UserID, string connectionString)
		{
			// All fields get anonymous defaults before any query, so a 0 ID, a missing row or a
			// failed query still leaves a usable anonymous user. Only a row found by ID overwrites
			// them. On an exception the reader is closed and the error is logged and stored, and
			// the fields keep whatever was assigned before the failure.
			SqlDataReader tmpDataReader = null;
			try {
				l_ErrorInfo = "";
				if (connectionString == "") {
					connectionString = AppConfig.UdfConfig["ConnectionString"];
				}
				l_GuestID = 0;
				l_ID = 0;
				l_Account = "";
				l_Password = "";
				l_PrivilegeGroup = 4;
				l_Name = "";
				l_E_Mail = "";
				l_Blog = "";
				l_JobTitle = "";
				l_JobDepartment = "";
				l_Degree = "";
				l_ExtreInfo = new System.Collections.Generic.Dictionary<string, string>();
				l_ReaderID = "";
				l_StudentID = 0;
				l_TeacherID = 0;
				l_LibrarianID = 0;
				l_DemeritPoint = 0;
				l_Contribute = 0;
				l_RegisterTime = DateTime.Now;
				l_RegistIp = "";
				l_TipQuestion = "";
				l_TipAnswer = "";
				l_IsLocked = false;
				l_IsCertified = false;
				l_IsDeniedIP = false;
				l_IsSuperCertified = false;
				l_ImportedUser = null;
				if (_UserID != 0) {
					string sqlClause = "SELECT * FROM Role_User WHERE ID=" + _UserID;
					tmpDataReader = SqlHelper.ExecuteReader(connectionString, CommandType.Text, sqlClause);
					if (tmpDataReader.Read()) {
						// The direct casts need non-null values of exactly these types. A DBNull
						// in any int, DateTime or bool column throws, leaving a mix of loaded and
						// default fields. String columns go through ToString, which turns DBNull
						// into "".
						l_ID = (int) (tmpDataReader["ID"]);
						l_Account = tmpDataReader["Account"].ToString();
						l_Password = tmpDataReader["Password"].ToString();
						l_PrivilegeGroup = (int) (tmpDataReader["PrivilegeGroup"]);
						l_Name = tmpDataReader["Name"].ToString();
						l_E_Mail = tmpDataReader["E_Mail"].ToString();
						l_Blog = tmpDataReader["Blog"].ToString();
						l_JobTitle = tmpDataReader["JobTitle"].ToString();
						l_JobDepartment = tmpDataReader["JobDepartment"].ToString();
						l_Degree = tmpDataReader["Degree"].ToString();
						l_ExtreInfo = this.execParseExtreInfo(tmpDataReader["ExtreInfo"].ToString());
						l_ReaderID = tmpDataReader["ReaderID"].ToString();
						l_StudentID = (int) (tmpDataReader["StudentID"]);
						l_TeacherID = (int) (tmpDataReader["TeacherID"]);
						l_LibrarianID = (int) (tmpDataReader["LibrarianID"]);
						l_DemeritPoint = (int) (tmpDataReader["DemeritPoint"]);
						l_Contribute = (int) (tmpDataReader["Contribute"]);
						l_RegisterTime = (DateTime) (tmpDataReader["RegisterTime"]);
						l_RegistIp = tmpDataReader["RegistIp"].ToString();
						l_TipQuestion = tmpDataReader["TipQuestion"].ToString();
						l_TipAnswer = tmpDataReader["TipAnswer"].ToString();
						l_IsLocked = (bool) (tmpDataReader["IsLocked"]);
					}
					tmpDataReader.Close();
				}
			} catch (Exception Ex) {
				if (tmpDataReader != null) tmpDataReader.Close();
				l_ErrorInfo = Ex.Message;
				ErrorProcessor.sfWriteErrorLog(Ex, "");
			}
		}
		// pAccount:账户名
		public User(string pAccount, bool blnNewByAccount, string connectionString)
		{
			// blnNewByAccount is never read; only the account string selects the row. Unlike the
			// ID constructor, defaults are assigned only when no row matches, and l_ErrorInfo
			// stays null unless an error occurs.
			SqlDataReader tmpDataReader = null;
			try {
				if (connectionString == "") {
					connectionString = AppConfig.UdfConfig["ConnectionString"];
				}

				// The account is matched exactly. If several rows share it, only the first one
				// returned is read.
				string sqlClause = "SELECT * FROM Role_User WHERE Account=" + StrHelper.sfGetSqlString(pAccount);
				tmpDataReader = SqlHelper.ExecuteReader(connectionString, CommandType.Text, sqlClause);
				if (tmpDataReader.Read()) {
					l_ID = (int) (tmpDataReader["ID"]);
					l_Account = tmpDataReader["Account"].ToString();
					l_Password = tmpDataReader["Password"].ToString();
					l_PrivilegeGroup = (int) (tmpDataReader["PrivilegeGroup"]);
					l_Name = tmpDataReader["Name"].ToString();
					l_E_Mail = tmpDataReader["E_Mail"].ToString();
					l_Blog = tmpDataReader["Blog"].ToString();
					l_JobTitle = tmpDataReader["JobTitle"].ToString();
					l_JobDepartment = tmpDataReader["JobDepartment"].ToString();
					l_Degree = tmpDataReader["Degree"].ToString();
					l_ExtreInfo = this.execParseExtreInfo(tmpDataReader["ExtreInfo"].ToString());
					l_ReaderID = tmpDataReader["ReaderID"].ToString();
					l_StudentID = (int) (tmpDataReader["StudentID"]);
					l_TeacherID = (int) (tmpDataReader["TeacherID"]);
					l_LibrarianID = (int) (tmpDataReader["LibrarianID"]);
					l_DemeritPoint = (int) (tmpDataReader["DemeritPoint"]);
					l_Contribute = (int) (tmpDataReader["Contribute"]);
					l_RegisterTime = (DateTime) (tmpDataReader["RegisterTime"]);
					l_RegistIp = tmpDataReader["RegistIp"].ToString();
					l_TipQuestion = tmpDataReader["TipQuestion"].ToString();
					l_TipAnswer = tmpDataReader["TipAnswer"].ToString();
					l_IsLocked = (bool) (tmpDataReader["IsLocked"]);
				} else {
					l_GuestID = 0;
					l_ID = 0;
					l_Account = "";
					l_Password = "";
					l_PrivilegeGroup = 4;
					l_Name = "";
					l_E_Mail = "";
					l_Blog = "";
					l_JobTitle = "";
					l_JobDepartment = "";
					l_Degree = "";
					// ExtreInfo is left null here, unlike the other reset paths. ReadExtreInfoItem
					// and WriteExtreInfoItem allow for this, and Save stores a null dictionary as
					// "".
					l_ExtreInfo = null;
					l_ReaderID = "";
					l_StudentID = 0;
					l_TeacherID = 0;
					l_LibrarianID = 0;
					l_DemeritPoint = 0;
					l_Contribute = 0;
					l_RegisterTime = DateTime.Now;
					l_RegistIp = "";
					l_TipQuestion = "";
					l_TipAnswer = "";
					l_IsLocked = false;
				}
				tmpDataReader.Close();
				// These four fields are reset whether or not a row was found, because none of them
				// come from Role_User. A failure before this point leaves them at their type
				// defaults.
				l_IsCertified = false;
				l_IsDeniedIP = false;
				l_IsSuperCertified = false;
				l_ImportedUser = null;
			} catch (Exception Ex) {
				if (tmpDataReader != null) tmpDataReader.Close();
				l_ErrorInfo = Ex.Message;
				ErrorProcessor.sfWriteErrorLog(Ex, "");
			}
		}
		/// <summary>
		/// For a new user (ID 0) it first rejects an account that already exists, then inserts a
		/// row holding only the account and takes the generated ID. From then on the user is
		/// treated as existing. It next loads that single row into a DataSet and lets
		/// SqlCommandBuilder generate the UPDATE, with bracket quoting around column names. If the
		/// insert succeeds but the update fails, the new row and l_ID remain, and false is returned
		/// with ErrorInfo set.
		/// </summary>
		public bool Save(string connectionString)
		{
			try {
				if (connectionString == "") {
					connectionString = AppConfig.UdfConfig["ConnectionString"];
				}
				string sqlClause;
				if (l_ID == 0) {
					User tmpUser = new User(l_Account, true, connectionString);
					if (tmpUser.UserID != 0) {
						l_ErrorInfo = SysInfos.Error_User_AccountHasExist;
						return false;
					}
					// The second statement in the batch returns the new identity value as the
					// single row the reader reads next.
					sqlClause = "INSERT INTO Role_User(Account) VALUES(" + StrHelper.sfGetSqlString(l_Account) + "); SELECT CAST(@@IDENTITY AS int)";
					SqlDataReader tmpDataReader = SqlHelper.ExecuteReader(connectionString, CommandType.Text, sqlClause);
					tmpDataReader.Read();
					l_ID = Convert.ToInt32(tmpDataReader[0]);
					tmpDataReader.Close();
					
				}
				sqlClause = "SELECT * FROM Role_User WHERE ID=" + l_ID;
				SqlDataAdapter tmpDataAdapter = new SqlDataAdapter(sqlClause, connectionString);
				SqlCommandBuilder tmpCommandBuilder = new SqlCommandBuilder(tmpDataAdapter);
				tmpCommandBuilder.QuotePrefix = "[";
				tmpCommandBuilder.QuoteSuffix = "]";
				DataSet Ds = new DataSet();
				tmpDataAdapter.Fill(Ds, "Role_User");
				DataTable Dt = Ds.Tables["Role_User"];
				// Rows[0] assumes the row still exists. If it does not, the index throws and Save
				// returns false.
				Dt.Rows[0]["Account"] = l_Account;
				Dt.Rows[0]["Password"] = l_Password;
				Dt.Rows[0]["PrivilegeGroup"] = l_PrivilegeGroup;
				Dt.Rows[0]["Name"] = l_Name;
				Dt.Rows[0]["E_Mail"] = l_E_Mail;
				Dt.Rows[0]["Blog"] = l_Blog;
				Dt.Rows[0]["JobTitle"] = l_JobTitle;
				Dt.Rows[0]["JobDepartment"] = l_JobDepartment;
				Dt.Rows[0]["Degree"] = l_Degree;
				// The dictionary is flattened back into the XML fragment; null or empty becomes
				// "".
				Dt.Rows[0]["ExtreInfo"] = this.execAssembleExtreInfo(l_ExtreInfo);
				Dt.Rows[0]["ReaderID"] = l_ReaderID;
				Dt.Rows[0]["StudentID"] = l_StudentID;
				Dt.Rows[0]["TeacherID"] = l_TeacherID;
				Dt.Rows[0]["LibrarianID"] = l_LibrarianID;
				Dt.Rows[0]["DemeritPoint"] = l_DemeritPoint;
				Dt.Rows[0]["Contribute"] = l_Contribute;
				Dt.Rows[0]["RegisterTime"] = l_RegisterTime;
				Dt.Rows[0]["RegistIp"] = l_RegistIp;
				Dt.Rows[0]["TipQuestion"] = l_TipQuestion;
				Dt.Rows[0]["TipAnswer"] = l_TipAnswer;
				Dt.Rows[0]["IsLocked"] = l_IsLocked;
				tmpDataAdapter.Update(Ds, "Role_User");
				return true;
			} catch (Exception Ex) {
				l_ErrorInfo = Ex.Message;
				ErrorProcessor.sfWriteErrorLog(Ex, "");
				return false;
			}
		}
	
		/// <summary>
		/// A missing dictionary and a missing key both give "", so callers cannot tell an absent
		/// key from an empty stored value. A null key throws from ContainsKey, and nothing catches
		/// it here.
		/// </summary>
		public string ReadExtreInfoItem(string key)
		{
			if (l_ExtreInfo == null) {
				return "";
			}
			if (l_ExtreInfo.ContainsKey(key)) {
				return l_ExtreInfo[key];
			} else {
				return "";
			}
		}
		/// <summary>
		/// Creates the dictionary on demand and overwrites existing keys. Changes stay in memory
		/// until Save. A null key throws inside the try and ends up logged and in ErrorInfo.
		/// </summary>
		public void WriteExtreInfoItem(string key, string value)
		{
			try {
				if (l_ExtreInfo == null) {
					l_ExtreInfo = new System.Collections.Generic.Dictionary<string, string>();
				}
				if (l_ExtreInfo.ContainsKey(key)) {
					l_ExtreInfo[key] = value;
				} else {
					l_ExtreInfo.Add(key, value);
				}
			} catch (Exception Ex) {
				l_ErrorInfo = Ex.Message;
				ErrorProcessor.sfWriteErrorLog(Ex, "");
			}
		}
		/// <summary>
		/// Scales the image to the requested height, keeping the aspect ratio with integer math.
		/// For example, a 400x300 source at height 150 gives a width of 400*150/300 = 200, rounded
		/// down. The result is encoded as JPEG and stored in this user's Photo column through the
		/// same adapter pattern as Save. A source height of 0, or a missing row at Rows[0], lands
		/// in the catch and returns false.
		/// </summary>
		public bool WritePhoto(System.Drawing.Bitmap objImage, int imageHeight, string connectionString)
		{
			try {
				int newHeight = imageHeight;
				int newWidth = objImage.Width * newHeight / objImage.Height;
				System.Drawing.Bitmap pic = new System.Drawing.Bitmap(objImage, newWidth, newHeight);
				MemoryStream stream = new MemoryStream();
				pic.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
				byte[] image = new byte[stream.Length];
				// The stream is rewound before copying, because Bitmap.Save leaves the position at
				// the end.
				stream.Position = 0;
				stream.Read(image, 0, (int) stream.Length);
				pic.Dispose();
				stream.Close();
				if (connectionString == "") {
					connectionString = AppConfig.UdfConfig["ConnectionString"];
				}
				string sqlClause = "SELECT * FROM Role_User WHERE ID=" + l_ID;
				SqlDataAdapter tmpDataAdapter = new SqlDataAdapter(sqlClause, connectionString);
				SqlCommandBuilder tmpCommandBuilder = new SqlCommandBuilder(tmpDataAdapter);
				tmpCommandBuilder.QuotePrefix = "[";
				tmpCommandBuilder.QuoteSuffix = "]";
				DataSet Ds = new DataSet();
				tmpDataAdapter.Fill(Ds, "Role_User");
				DataTable Dt = Ds.Tables["Role_User"];
				Dt.Rows[0]["Photo"] = image;
				tmpDataAdapter.Update(Ds, "Role_User");
				return true;
			} catch (Exception Ex) {
				l_ErrorInfo = Ex.Message;
				ErrorProcessor.sfWriteErrorLog(Ex, "");
				return false;
			}
		}
		/// <summary>
		/// Reads from SiteInfo.dbConnection, not from a connection string argument. Returns null
		/// when the row is missing, when Photo is NULL, or on any error.
		/// </summary>
		public byte[] ReadPhoto()
		{
			try {
				string sqlClause = "SELECT Photo FROM Role_User WHERE ID=" + l_ID;
				SqlDataReader tmpDataReader = SqlHelper.ExecuteReader(SiteInfo.dbConnection, CommandType.Text, sqlClause);
				byte[] returnValue = null;
				if (tmpDataReader.Read()) {
					if (!tmpDataReader.IsDBNull(0)) {
						returnValue = (byte[]) (tmpDataReader[0]);
					}
				}
				tmpDataReader.Close();
				return returnValue;
			} catch (Exception Ex) {
				l_ErrorInfo = Ex.Message;
				ErrorProcessor.sfWriteErrorLog(Ex, "");
				return null;
			}
		}
	
		/// <summary>
		/// Checks the IP blacklist first, then loads the account into a temporary User and compares
		/// its stored password with EncryptData of the given password. On a match it copies every
		/// stored field into this instance, sets l_IsCertified, and reassigns the visit row
		/// identified by l_GuestID to this user. On failure this object's account fields are
		/// unchanged and ErrorInfo names the reason.
		/// </summary>
		public bool LogIn(string pAccount, string pPassword, string pIp, string connectionString)
		{
			bool blnSuccess = false;
			try {
				if (connectionString == "") {
					connectionString = AppConfig.UdfConfig["ConnectionString"];
				}
				
				//检查用户IP是否被列入黑名单
				l_IsDeniedIP = ACL.ACL2SiteCheckor.CheckCustomerInBlackIp(pIp);
				if (l_IsDeniedIP) {
					l_ErrorInfo = SysInfos.Error_User_IpInBlackList;
				} else {
					// The lookup passes "" and so always reads from the configured database,
					// whatever connectionString was given.
					User tmpUser = new User(pAccount, true, "");
					// An unknown account leaves the temporary user's Account as "", which is how a
					// missing row is detected here.
					if (tmpUser.Account == "") {
						l_ErrorInfo = SysInfos.Error_User_InvalidAccount;
					} else {
						if (tmpUser.Password == mySecurity.EncryptData(pPassword)) {
							l_ID = tmpUser.ID;
							l_Account = tmpUser.Account;
							l_Password = tmpUser.Password;
							l_PrivilegeGroup = tmpUser.PrivilegeGroup;
							l_Name = tmpUser.Name;
							l_E_Mail = tmpUser.E_Mail;
							l_Blog = tmpUser.Blog;
							l_JobTitle = tmpUser.JobTitle;
							l_JobDepartment = tmpUser.JobDepartment;
							l_Degree = tmpUser.Degree;
							// The dictionary reference is taken over from the temporary user
							// rather than rebuilt.
							l_ExtreInfo = tmpUser.ExtreInfo;
							l_ReaderID = tmpUser.ReaderID;
							l_StudentID = tmpUser.StudentID;
							l_TeacherID = tmpUser.TeacherID;
							l_LibrarianID = tmpUser.LibrarianID;
							l_DemeritPoint = tmpUser.DemeritPoint;
							l_Contribute = tmpUser.Contribute;
							l_RegisterTime = tmpUser.RegisterTime;
							l_RegistIp = tmpUser.RegistIP;
							l_TipQuestion = tmpUser.TipQuestion;
							l_TipAnswer = tmpUser.TipAnswer;
							l_IsLocked = tmpUser.IsLocked;
							l_IsCertified = true;
							// The visit row is matched by l_GuestID. If that is still 0, only a
							// row whose ID is 0 would change.
							string sqlClause = "UPDATE Log_VisitSite SET UserID=" + l_ID + " WHERE ID=" + l_GuestID;
							SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, sqlClause);
							blnSuccess = true;
						} else {
							l_ErrorInfo = SysInfos.Error_User_ErrorPassword;
						}
					}
				}
			} catch (Exception Ex) {
				l_ErrorInfo = Ex.Message;
				ErrorProcessor.sfWriteErrorLog(Ex, "");
			}
			return blnSuccess;
		}
		public void LogOut(string connectionString)
		{
			try {
				if (connectionString == "") {
					connectionString = AppConfig.UdfConfig["ConnectionString"];
				}
				// The online-table row is removed before the reset below, because
				// LevelFromOnlineTable reads l_IsSuperCertified and l_ImportedUser, which the
				// reset wipes. l_GuestID is deliberately not in the reset list.
				if (l_IsSuperCertified) {
					LevelFromOnlineTable(connectionString);
				}
				l_ID = 0;
				l_Account = "";
				l_Password = "";
				l_PrivilegeGroup = 4;
				l_Name = "";
				l_E_Mail = "";
				l_Blog = "";
				l_JobTitle = "";
				l_JobDepartment = "";
				l_Degree = "";
				l_ExtreInfo = new System.Collections.Generic.Dictionary<string, string>();
				l_ReaderID = "";
				l_StudentID = 0;
				l_TeacherID = 0;
				l_LibrarianID = 0;
				l_DemeritPoint = 0;
				l_Contribute = 0;
				l_RegisterTime = DateTime.Now;
				l_RegistIp = "";
				l_TipQuestion = "";
				l_TipAnswer = "";
				l_IsLocked = false;
				l_IsCertified = false;
				l_IsDeniedIP = false;
				l_IsSuperCertified = false;
				l_ImportedUser = null;
			} catch (Exception Ex) {
				l_ErrorInfo = Ex.Message;
				ErrorProcessor.sfWriteErrorLog(Ex, "");
			}
		}
		/// <summary>
		/// Rejects an existing account, then sets the account, encrypted password, name,
		/// registration time and IP on this instance and relies on Save to insert while ID is 0. If
		/// this object already has a nonzero ID, Save updates that row instead and overwrites its
		/// account. The duplicate check always uses the configured database. Exceptions here are
		/// logged but do not set ErrorInfo.
		/// </summary>
		public bool Register(string pAccount, string pPassword, string pName, string pRegisterIp, string connectionString)
		{
			bool blnSuccess = false;
			try {
				if (connectionString == "") {
					connectionString = AppConfig.UdfConfig["ConnectionString"];
				}
				User tmpUser = new User(pAccount, true, "");
				if (tmpUser.UserID == 0) {
					l_Account = pAccount;
					l_Password = mySecurity.EncryptData(pPassword);
					l_Name = pName;
					l_RegisterTime = DateTime.Now;
					l_RegistIp = pRegisterIp;
					if (this.Save(connectionString)) {
						blnSuccess = true;
					} else {
						// Prefixes Save's own message with a line break so both the general and
						// the specific reason reach the caller.
						l_ErrorInfo = SysInfos.Error_User_FailToSave + "\r\n" + l_ErrorInfo;
					}
				} else {
					l_ErrorInfo = SysInfos.Error_User_AccountHasExist;
				}
			} catch (Exception Ex) {
				ErrorProcessor.sfWriteErrorLog(Ex, "");
			}
			return blnSuccess;
		}
		/// <summary>
		/// Deletes this user's Role_User row inside a transaction on its own connection, and rolls
		/// back if the delete throws. The in-memory fields are left untouched, so the object still
		/// reports the old ID afterwards.
		/// </summary>
		public bool UnRegister(string connectionString)
		{
			bool blnSuccess = false;
			try {
				if (connectionString == "") {
					connectionString = AppConfig.UdfConfig["ConnectionString"];
				}
				SqlConnection tmpConnection = new SqlConnection(connectionString);
				tmpConnection.Open();
				SqlCommand tmpCommand = tmpConnection.CreateCommand();
				SqlTransaction tmpSqlTransaction = tmpConnection.BeginTransaction();
				tmpCommand.Connection = tmpConnection;
				tmpCommand.Transaction = tmpSqlTransaction;
				try {
					string sqlClause = "DELETE FROM Role_User WHERE ID=" + StrHelper.sfGetSqlString(l_ID.ToString());
					tmpCommand.CommandText = sqlClause;
					tmpCommand.ExecuteNonQuery();
					tmpSqlTransaction.Commit();
					blnSuccess = true;
				} catch (Exception Ex) {
					tmpSqlTransaction.Rollback();
					l_ErrorInfo = Ex.Message;
					ErrorProcessor.sfWriteErrorLog(Ex, "");
				}
				tmpConnection.Close();
			} catch (Exception Ex) {
				l_ErrorInfo = Ex.Message;
				ErrorProcessor.sfWriteErrorLog(Ex, "");
			}
			return blnSuccess;
		}
		/// <summary>
		/// Links a reader card to this account after three checks: no other user already holds the
		/// ReaderID, the Reader lookup finds it, and either the check code or the reader's name
		/// matches, depending on SiteInfo.blnVerifyReaderByCheckCode. On success the ReaderID and
		/// the given name are persisted through Save. If Save fails, false is returned with Save's
		/// message in ErrorInfo.
		/// </summary>
		public bool AttachReaderID(string pReaderID, string pName, string pCheckCode, string connectionString)
		{
			bool blnSuccess = false;
			try {
				if (connectionString == "") {
					connectionString = AppConfig.UdfConfig["ConnectionString"];
				}
				// ID<> excludes this user, so re-attaching a card already linked to this account
				// passes the uniqueness check.
				string sqlClause = "SELECT ReaderID FROM Role_User WHERE ID<>" + l_ID + " AND ReaderID=" + StrHelper.sfGetSqlString(pReaderID);
				SqlDataReader tmpDataReader = SqlHelper.ExecuteReader(connectionString, CommandType.Text, sqlClause);
				bool blnFound = tmpDataReader.Read();
				tmpDataReader.Close();
				if (blnFound) {
					l_ErrorInfo = SysInfos.Error_User_FailToUpgradeForUsedReaderID;
				} else {
					Reader tmpReader = new Reader(pReaderID);
					// An empty ReaderID on the looked-up Reader marks an unknown card.
					if (tmpReader.ReaderID == "") {
						l_ErrorInfo = SysInfos.Error_User_UnvalidReaderID;
					} else {
						if (CalvaZa.Globals.SiteInfo.blnVerifyReaderByCheckCode) {
							if (tmpReader.CheckCode == pCheckCode) {
								l_ReaderID = pReaderID;
								l_Name = pName;
								if (this.Save(connectionString))
									blnSuccess = true;
							} else {
								l_ErrorInfo = SysInfos.Error_User_FailToUpgradeForErrorCheckCode;
							}
						} else {
							if (tmpReader.Name == pName) {
								l_ReaderID = pReaderID;
								l_Name = pName;
								if (this.Save(connectionString))
									blnSuccess = true;
							} else {
								l_ErrorInfo = SysInfos.Error_User_FailToUpgradeForUsedReaderName;
							}
						}
					}
				}
			} catch (Exception Ex) {
				ErrorProcessor.sfWriteErrorLog(Ex, "");
			}
			return blnSuccess;
		}
		/// <summary>
		/// Compares the trimmed stored question with the given question exactly, and the stored
		/// answer with EncryptData of the given answer. On a match the password becomes EncryptData
		/// of a fixed literal and is saved. The given question is not trimmed, so spaces around it
		/// make the match fail.
		/// </summary>
		public bool ResetPassword(string pTipQuestion, string pTipAnswer, string connectionString)
		{
			bool blnSuccess = false;
			try {
				if (connectionString == "") {
					connectionString = AppConfig.UdfConfig["ConnectionString"];
				}
				if (l_TipQuestion.Trim() == pTipQuestion && l_TipAnswer == mySecurity.EncryptData(pTipAnswer)) {
					l_Password = mySecurity.EncryptData("abcd");
					if (this.Save(connectionString)) {
						blnSuccess = true;
					} else {
						l_ErrorInfo = SysInfos.Error_User_FailToResetPwdForUnableSave;
					}
				} else {
					l_ErrorInfo = SysInfos.Error_User_FailToResetPwdForErrorTipAnswer;
				}
			} catch (Exception Ex) {
				l_ErrorInfo = Ex.Message;
				ErrorProcessor.sfWriteErrorLog(Ex, "");
			}
			return blnSuccess;
		}
	
		/// <summary>
		/// When this user is super-certified, inserts the imported user's details plus the arrival
		/// time into Role_User_Imported_Online. Otherwise it does nothing and still returns true.
		/// </summary>
		public bool ArriveInOnlineTable(string connectionString)
		{
			bool blnSuccess = false;
			try {
				if (connectionString == "") {
					connectionString = AppConfig.UdfConfig["ConnectionString"];
				}
				if (l_IsSuperCertified) {
					SqlConnection tmpConnection = new SqlConnection(connectionString);
					tmpConnection.Open();
					try {
						// The always-false filter fetches only the schema, which the adapter and
						// command builder need to generate the INSERT for the new row.
						string sqlClause = "SELECT * FROM Role_User_Imported_Online WHERE 1<>1";
						SqlCommand tmpSqlCommand = new SqlCommand(sqlClause, tmpConnection);
						SqlDataAdapter tmpDataAdapter = new SqlDataAdapter(tmpSqlCommand);
						SqlCommandBuilder tmpCommandBuilder = new SqlCommandBuilder(tmpDataAdapter);
						DataTable tmpTable = new DataTable();
						tmpDataAdapter.Fill(tmpTable);
						DataRow tmpRow = tmpTable.NewRow();
						tmpRow["userID"] = l_ImportedUser.userID;
						tmpRow["userName"] = l_ImportedUser.userName;
						tmpRow["trueName"] = l_ImportedUser.trueName;
						tmpRow["idNumber"] = l_ImportedUser.idNumber;
						tmpRow["myDuty"] = l_ImportedUser.myDuty;
						tmpRow["regIP"] = l_ImportedUser.regIP;
						tmpRow["regTime"] = l_ImportedUser.regTime;
						tmpRow["arriveTime"] = DateTime.Now;
						tmpTable.Rows.Add(tmpRow);
						tmpDataAdapter.Update(tmpTable);
					} catch (Exception Ex) {
						// On an insert failure the connection is closed and false is returned.
						// This method never sets ErrorInfo.
						ErrorProcessor.sfWriteErrorLog(Ex, "");
						tmpConnection.Close();
						return blnSuccess;
					}
					tmpConnection.Close();
				}
				blnSuccess = true;
			} catch (Exception Ex) {
				ErrorProcessor.sfWriteErrorLog(Ex, "");
			}
			return blnSuccess;
		}
		/// <summary>
		/// Deletes the online-table rows whose userID matches the imported user, but only when
		/// super-certified. Returns true when not super-certified or when the delete ran, and false
		/// only on an exception, which includes l_ImportedUser being null.
		/// </summary>
		public bool LevelFromOnlineTable(string connectionString)
		{
			bool blnSuccess = false;
			try {
				if (connectionString == "") {
					connectionString = AppConfig.UdfConfig["ConnectionString"];
				}
				if (l_IsSuperCertified) {
					string sqlClause = "DELETE FROM Role_User_Imported_Online WHERE userID=" + l_ImportedUser.userID;
					SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, sqlClause);
				}
				blnSuccess = true;
			} catch (Exception Ex) {
				ErrorProcessor.sfWriteErrorLog(Ex, "");
			}
			return blnSuccess;
		}
	}
}
