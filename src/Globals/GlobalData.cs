/*
 * Holds in-memory lookup tables that are built once, when an instance is constructed: a
 * privilege-group/project ACL map read from Role_PrivilegeGroup_Acl, an online-user map that
 * starts empty, and three element maps (tag, table name, caption) keyed by element ID. The
 * constructor builds them in a fixed order; the ACL build catches its own errors, so only the
 * element build can throw out of the constructor. The online-user map is keyed by Guest.ID and
 * changed through AddUser, SetUser and RemoveUser, which report success or a caught exception as a
 * bool.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using CalvaZa.ACL;
using CalvaZa.Common;
using CalvaZa.Role;

namespace CalvaZa.Globals
{
    /// <summary>
    /// GlobalData 全局数据类
    /// </summary>
    public class GlobalData
    {

        /// <summary>
        /// Keyed by Guest.ID; values are OnlineUser structs, so changing an entry means storing a
        /// whole new struct under the key.
        /// </summary>
        private Dictionary<decimal, GlobalData.OnlineUser> _OnlineUsersDictionary;
        /// <summary>
        /// Keys have the form PrivilegeGroupID-ProjectID, e.g. group 3 and project 12 give "3-12";
        /// each value wraps that ACL row's ID.
        /// </summary>
        private Dictionary<string, ProjectAclItem> _PrivilegeGroupResourceAclDictionary;
        /// <summary>
        /// The three element maps share their keys: ExecBuildElementDictionary adds each ID to all
        /// three.
        /// </summary>
        private Dictionary<int, string> _Element_Tag;
        private Dictionary<int, string> _Element_Table;
        private Dictionary<int, string> _Element_Caption;

        public GlobalData()
        {
            // The ACL build logs its own failures and keeps whatever it loaded before the error.
            ExecBuildPrivilegeGroupResourceAclDictionary();
            ExecBuildOnlineUserDictionary();
            ExecBuildElementDictionary();
        }

        public Dictionary<decimal, GlobalData.OnlineUser> OnlineUsers
        {
            get
            {
                return _OnlineUsersDictionary;
            }
            set
            {
                _OnlineUsersDictionary = value;
            }
        }

        public Dictionary<string, ProjectAclItem> PrivilegeGroupResourceAclDictionary
        {
            get
            {
                return _PrivilegeGroupResourceAclDictionary;
            }
            set
            {
                _PrivilegeGroupResourceAclDictionary = value;
            }
        }

        private void ExecBuildPrivilegeGroupResourceAclDictionary()
        {
            try
            {
                _PrivilegeGroupResourceAclDictionary = new Dictionary<string, ProjectAclItem>();
                // Rows come in ID order and only the first row per group/project pair is kept, so
                // a duplicate pair keeps its lowest ID.
                string _strSql = "SELECT ID,PrivilegeGroupID,ProjectID FROM Role_PrivilegeGroup_Acl ORDER BY ID";
                SqlDataReader _objReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], System.Data.CommandType.Text, _strSql);
                while (_objReader.Read())
                {
                    string _Key = _objReader["PrivilegeGroupID"] + "-" + _objReader["ProjectID"];
                    if (!this.PrivilegeGroupResourceAclDictionary.ContainsKey(_Key))
                    {
                        // The (int) cast unboxes column 0, so it requires an int column; any other
                        // type throws, and the catch logs it, leaving the map with the rows read
                        // so far.
                        _PrivilegeGroupResourceAclDictionary.Add(_Key, new ProjectAclItem((int)_objReader[0]));
                    }
                }
                _objReader.Close();

            }
            catch (Exception ex)
            {
                ErrorProcessor.sfWriteErrorLog(ex,"");
            }

        }

        private void ExecBuildOnlineUserDictionary()
        {
            // Starts empty; entries are added only by AddUser and SetUser.
            _OnlineUsersDictionary = new Dictionary<decimal, GlobalData.OnlineUser>();
        }

        /// <summary>
        /// Snapshot of one visitor: ID is the logged-in user's ID, or 0 for an anonymous visitor,
        /// whose Account and Name then hold "访客#" followed by the guest ID.
        /// </summary>
        public struct OnlineUser
        {
            public int ID;
            public String Account;
            public String Name;
            public DateTime ArriveTime;
        }

        #region "增加与删除在线用户记录"
        //' /// <summary>
        //' /// 根据每一个客户的访问情况，把访客ID添加到在线用户集合中
        //' /// </summary>
        public bool AddUser(Guest objGuest)
        {
            GlobalData.OnlineUser _ovalue;

            try
            {
                // An existing entry is left as it is, so calling AddUser twice for one guest keeps
                // the first arrival time and still returns true.
                if (!_OnlineUsersDictionary.ContainsKey(objGuest.ID))
                {
                    _ovalue = new GlobalData.OnlineUser();
                    // AddUser always stores an anonymous entry; SetUser is the method that can
                    // replace it with a user's details.
                    _ovalue.ID = 0;
                    _ovalue.Account = "访客#" + objGuest.ID;
                    _ovalue.Name = "访客#" + objGuest.ID;
                    _ovalue.ArriveTime = objGuest.ArriveTime;
                    _OnlineUsersDictionary.Add(objGuest.ID, _ovalue);
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorProcessor.sfWriteErrorLog(ex,"");
                return false;
            }
        }


        //' /// <summary>
        //' /// 根据每一个在线用户的活动情况，从在线用户集合中删除对应的访客ID
        //' /// 功能描述：当一个在线用户退出系统或离开系统时调用
        //' /// </summary>

        public bool RemoveUser(Guest objGuest)
        {
            try
            {
                // Removing an absent guest still returns true; false comes only from an exception,
                // such as a null objGuest.
                if (_OnlineUsersDictionary.ContainsKey(objGuest.ID))
                {
                    _OnlineUsersDictionary.Remove(objGuest.ID);
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorProcessor.sfWriteErrorLog(ex, "");
                return false;
            }
        }

        public bool SetUser(Guest objGuest)
        {
            try
            {
                // A known guest is replaced only when logged in (UserID non-zero), so a known
                // anonymous guest keeps its entry; an unknown guest is added either way.
                if (_OnlineUsersDictionary.ContainsKey(objGuest.ID))
                {
                    if (objGuest.UserID != 0)
                    {
                        // ID, name and account come from a User built from the guest's UserID, and
                        // ArriveTime is reset to now instead of taken from the guest.
                        User objUser = new User(objGuest.UserID, "");
                        GlobalData.OnlineUser _ovalue;
                        _ovalue = new GlobalData.OnlineUser();
                        _ovalue.ID = objUser.UserID;
                        _ovalue.Name = objUser.Name;
                        _ovalue.Account = objUser.Account;
                        _ovalue.ArriveTime = DateTime.Now;
                        _OnlineUsersDictionary[objGuest.ID] = _ovalue;
                    }
                }
                else
                {
                    GlobalData.OnlineUser _ovalue;
                    _ovalue = new GlobalData.OnlineUser();
                    if (objGuest.UserID == 0)
                    {
                        _ovalue.ID = 0;
                        _ovalue.Account = "访客#" + objGuest.ID;
                        _ovalue.Name = "访客#" + objGuest.ID;
                        // Unlike AddUser, this path stamps the current time rather than
                        // objGuest.ArriveTime.
                        _ovalue.ArriveTime = DateTime.Now;
                    }else{
                        User objUser = new User(objGuest.UserID, "");
                        _ovalue.ID = objUser.UserID;
                        _ovalue.Name = objUser.Name;
                        _ovalue.Account = objUser.Account;
                        _ovalue.ArriveTime = DateTime.Now;
                    }
                    _OnlineUsersDictionary.Add(objGuest.ID, _ovalue);
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorProcessor.sfWriteErrorLog(ex,"");
                return false;
            }
        }

        #endregion

        public Dictionary<int, string> Element_Tag
        {
            get
            {
                return _Element_Tag;
            }
            set
            {
                _Element_Tag = value;
            }
        }

        public Dictionary<int, string> Element_Table
        {
            get
            {
                return _Element_Table;
            }
            set
            {
                _Element_Table = value;
            }
        }

        public Dictionary<int, string> Element_Caption
        {
            get
            {
                return _Element_Caption;
            }
            set
            {
                _Element_Caption = value;
            }
        }

        private void ExecBuildElementDictionary()
        {
            _Element_Tag = new Dictionary<int, string>();
            _Element_Table = new Dictionary<int, string>();
            _Element_Caption = new Dictionary<int, string>();
            // Built-in element types from SysInfos are copied into the new maps before the
            // user-defined rows are added.
            foreach (KeyValuePair<int, string> objPair in SysInfos.Para_SiteResource_TypeTag)
            {
                _Element_Tag.Add(objPair.Key, objPair.Value);
            }
            foreach (KeyValuePair<int, string> objPair in SysInfos.Para_SiteResource_Table)
            {
                _Element_Table.Add(objPair.Key, objPair.Value);
            }
            foreach (KeyValuePair<int, string> objPair in SysInfos.Para_SiteResource_Caption)
            {
                _Element_Caption.Add(objPair.Key, objPair.Value);
            }
            //'获取数据源项
            string _strSql = "SELECT ID,Title FROM Element ORDER BY ID";
            // ExecuteReader runs outside the try, so a failed query throws straight out of the
            // constructor.
            SqlDataReader _objReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], System.Data.CommandType.Text, _strSql);
            try
            {
                // For each Element row, tag and table names are SysInfos prefixes followed by the
                // ID, e.g. ID 7 gives Key_Udf_Element_Prefix followed by "7"; the caption is the
                // Title column.
                while (_objReader.Read())
                {
                    // Add throws if an Element ID equals a built-in key. Nothing here catches it, so
                    // it reaches the GlobalData constructor, after the reader is closed.
                    _Element_Tag.Add((int)_objReader[0], SysInfos.Key_Udf_Element_Prefix + _objReader[0].ToString());
                    _Element_Table.Add((int)_objReader[0], SysInfos.Key_Udf_Element_Table_Prefix + _objReader[0].ToString());
                    _Element_Caption.Add((int)_objReader[0], _objReader[1].ToString());
                }
            }
            finally
            {
                _objReader.Close();
            }
        }
    }
}
