/*
 * Static lookups over role data. List builders query every ID of privilege groups, institutions or
 * staff and construct one object per ID; existence checks construct a single object and test one
 * identifying field; a recursive builder turns the Department table into a nested XML tree. The
 * list builders return a Microsoft.VisualBasic.Collection keyed by a per-type string, so items can
 * be fetched by that key. Every method catches exceptions, logs them through
 * ErrorProcessor.sfWriteErrorLog and returns null or false.
 */
using System;
using System.Xml;
using System.Data.SqlClient;
using Microsoft.VisualBasic;
using CalvaZa;
using CalvaZa.Common;


namespace CalvaZa.Role
{
    /// <summary>
    /// RolesManager 角色管理类
    /// </summary>
    public sealed class RolesManager
    {

        public static Collection GetPrivilegeGroups()
        {
            Collection _ObjValue = null;
            SqlDataReader _objReader = null;
            try
            {
                // Keyed by the group ID as text, e.g. group 5 under "5"; the collection becomes
                // the return value only after the loop, so any failure returns null rather than a
                // partial list.
                Collection _Group = new Collection();
                string _strSql = "SELECT ID From Role_PrivilegeGroup";
                _objReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], System.Data.CommandType.Text, _strSql);
                while (_objReader.Read())
                {
                    PrivilegeGroup Group = new PrivilegeGroup((int)_objReader["ID"]);
                    // Groups whose loaded ID is 0 are left out; the other list builders instead
                    // require an ID above 0.
                    if (Group.ID != 0)
                    {
                        _Group.Add(Group, Group.ID.ToString());
                    }
                }
                _objReader.Close();
                _ObjValue = _Group;
            }
            catch (Exception ex)
            {
                if (_objReader != null) _objReader.Close();
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }

            return _ObjValue;
        }

        public static Collection GetInstitutions()
        {
            Collection _ObjValue = null;
            SqlDataReader _objReader = null;
            try
            {
                Collection _Institutions = new Collection();
                string _strSql = "SELECT [ID] From Role_Institution";
                _objReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], System.Data.CommandType.Text, _strSql);
                while (_objReader.Read())
                {
                    Institution objInstitution = new Institution((int)_objReader["ID"], "");
                    if (objInstitution.ID > 0)
                    {
                        // Keyed by Title; Collection.Add throws on a duplicate key, so two
                        // institutions with the same title stop the loop and make the method
                        // return null.
                        _Institutions.Add(objInstitution, objInstitution.Title);
                    }
                }
                _objReader.Close();
                _ObjValue = _Institutions;
            }
            catch (Exception ex)
            {
                if (_objReader != null) _objReader.Close();
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }

            return _ObjValue;
        }

        public static Collection GetStaffs()
        {
            Collection _ObjValue = null;
            SqlDataReader _objReader = null;
            try
            {
                Collection _Staffs = new Collection();
                string _strSql = "SELECT ID From Role_Staff";
                _objReader = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], System.Data.CommandType.Text, _strSql);
                while (_objReader.Read())
                {
                    Staff objStaff = new Staff((int)_objReader["ID"], "");
                    if (objStaff.ID > 0)
                    {
                        // Keyed by StaffName, so a repeated staff name likewise makes the whole
                        // call return null.
                        _Staffs.Add(objStaff, objStaff.StaffName);
                    }
                }
                _objReader.Close();
                _ObjValue = _Staffs;
            }
            catch (Exception ex)
            {
                if (_objReader != null) _objReader.Close();
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }

            return _ObjValue;
        }


        public static bool HasPrivilegeGroup(int ID)
        {
            try
            {
                PrivilegeGroup objGroup = new PrivilegeGroup(ID);

                // The group exists when the constructed object reports an ID above 0; an exception
                // also yields false.
                if (objGroup.ID > 0)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                ErrorProcessor.sfWriteErrorLog(ex, "");
                return false;
            }
        }

        public static bool HasInstitution(int ID)
        {
            bool _ObjValue = false;
            try
            {
                Institution objInstitution = new Institution(ID, "");

                if (objInstitution.ID > 0)
                {
                    _ObjValue = true;
                }

            }
            catch (Exception ex)
            {
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }

            return _ObjValue;
        }

        public static bool HasStaff(int ID)
        {
            bool _ObjValue = false;
            try
            {
                Staff objStaff = new Staff(ID, "");

                if (objStaff.ID > 0)
                {
                    _ObjValue = true;
                }

            }
            catch (Exception ex)
            {
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }

            return _ObjValue;
        }

        public static bool HasUser(string Account)
        {
            //'功能：根据某电子邮箱帐号判断是否存在某用户
            //'输入：Account：用户电子邮箱地址 user@host
            //'输出：True：存在用户；False：不存在用户
            //'参数：无
            bool _ObjValue = false;
            try
            {
                User objUser = new User(Account, true, "");
                // An account counts as existing when the user loaded for it has an AliasName other
                // than the empty string.
                if (objUser.AliasName != "")
                {
                    _ObjValue = true;
                }

            }
            catch (Exception ex)
            {
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }

            return _ObjValue;
        }

        public static bool HasReader(string ReaderID)
        {
            try
            {
                Reader objReader = new Reader(ReaderID);

                // True unless Reader left ReaderID empty: no single row matched, the ID was empty,
                // or loading failed before the field was set.
                if (objReader.ReaderID != "")
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                ErrorProcessor.sfWriteErrorLog(ex, "");
                return false;
            }
        }

        public static XmlDocument GetDepartmentTreeInXml()
        {

            XmlDocument _ObjValue = null;
            try
            {
                XmlDocument objXmlDocument = new XmlDocument();
                // The root Departments element receives the top-level departments, those with
                // ParentID 0.
                objXmlDocument.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Departments/>");
                XmlElement RootNode = objXmlDocument.DocumentElement;
                // The tree is built from ParentID 0 downward, so a department whose parent chain
                // never reaches 0 does not appear.
                ExecAddChildDepartment(ref objXmlDocument, RootNode, 0);
                _ObjValue = objXmlDocument;
            }
            catch (Exception ex)
            {
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }

            return _ObjValue;
        }

        private static void ExecAddChildDepartment(ref XmlDocument xmlDocument, XmlNode xmlNode, int ParentID)
        {
            try
            {
                // ParentID is an int, so the text added to the query holds only an optional minus
                // sign and digits.
                string _strSql = "SELECT * FROM Department WHERE ParentID=" + ParentID.ToString();
                SqlDataReader objResult = SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"], System.Data.CommandType.Text, _strSql);
                // Each Department element gets ID, ParentID, Name and Memo attributes; a NULL
                // column becomes an empty attribute, since DBNull.ToString() returns the empty
                // string.
                while (objResult.Read())
                {
                    XmlNode objDepartment = xmlDocument.CreateElement("Department");
                    XmlAttribute objAttr = xmlDocument.CreateAttribute("ID");
                    objAttr.InnerText = objResult["ID"].ToString();
                    objDepartment.Attributes.Append(objAttr);
                    objAttr = xmlDocument.CreateAttribute("ParentID");
                    objAttr.InnerText = objResult["ParentID"].ToString();
                    objDepartment.Attributes.Append(objAttr);

                    objAttr = xmlDocument.CreateAttribute("Name");
                    objAttr.InnerText = objResult["Name"].ToString();
                    objDepartment.Attributes.Append(objAttr);
                    objAttr = xmlDocument.CreateAttribute("Memo");
                    objAttr.InnerText = objResult["Memo"].ToString();
                    objDepartment.Attributes.Append(objAttr);

                    // Children are queried while this level's reader is still open, and each
                    // element is attached to its parent only after its own subtree is complete.
                    ExecAddChildDepartment(ref xmlDocument, objDepartment, (int)(objResult["ID"]));
                    xmlNode.AppendChild(objDepartment);
                }

                objResult.Close();

            }
            catch (Exception ex)
            {
                // A failure is logged and ends only the level where it occurred; departments
                // already appended stay, so the returned XML can be partial.
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }

        }
    }
}
