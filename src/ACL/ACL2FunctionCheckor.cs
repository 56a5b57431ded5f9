/*本程序用于检查用户对某功能是否有权限的判断
 */
using System;
using System.Data.SqlClient;

using CalvaZa.Common;
using CalvaZa.Globals;
using CalvaZa.Role;

namespace CalvaZa.ACL
{
    /// <summary>
    /// ACL2FunctionCheckor 用于检查用户对某功能是否有权限的判断
    /// </summary>
    public sealed class ACL2FunctionCheckor
    {
        /// <summary>
        /// 判断当前用户是否有权限使用某功能
        /// </summary>
        public static bool CheckPrivilegeForOperation(User objUser, string OperationCode)
        {
            try
            {
                // Privilege group 1 skips the ACL lookup and is granted every operation.
                if (objUser.PrivilegeGroup == 1)
                {
                    return true;
                }
                // The user's FunctionACL string is searched for the MD5 of the operation code; a
                // null user, librarian or ACL string throws and ends in the catch below.
                int pos = objUser.Librarian.FunctionACL.IndexOf(CalvaZa.Common.mySecurity.CalcMd5(OperationCode));

                // A match counts only at an offset that is a multiple of 32, so the ACL is read as
                // consecutive 32-character entries: a match at 40 is refused, one at 64 accepted.
                if (pos >= 0 && pos % 32 == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
                
            }
            catch (Exception err)
            {
                // Any failure is logged and treated as no permission.
                ErrorProcessor.sfWriteErrorLog(err, "");
                return false;
            }
        }

    }
}
