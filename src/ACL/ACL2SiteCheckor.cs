/*
 * Each check turns an IP string into a number, asks the configured database whether any row of a
 * range table covers it, and returns true if at least one row exists; any exception is logged and
 * returned as false.
 */
using CalvaZa.Common;
using System;

namespace CalvaZa.ACL
{
	/// <summary>
	/// ACL2SiteCheckor。公開服務Checkor。
	/// </summary>
	public sealed class ACL2SiteCheckor
	{

		/// <summary>
		/// 檢查客戶端IP是否在黑名單內。
		/// </summary>
		public static bool CheckCustomerInBlackIp(string IPAddress)
		{
			try
			{
				long numIPAddress=StrHelper.sfConvertIpIntoIntegerFormat(IPAddress);
				// Only entries whose UnlockTime is still later than the server's current time
				// count; the second OR branch matches ranges stored in reverse order, e.g. Header
				// 20 and Tail 10 match 15.
				string sql = "SELECT * FROM Acl_BlackList WHERE UnlockTime>GETDATE() "
					+"AND ((HeaderIpNum<="+numIPAddress
					+" AND TailIpNum>="+numIPAddress+") OR (HeaderIpNum>="+numIPAddress
					+" AND TailIpNum<="+numIPAddress+"))";
				System.Data.SqlClient.SqlDataReader rs
					= SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"],System.Data.CommandType.Text,sql);
				bool result = rs.Read();
				rs.Close();
				return result;//如果客戶端IP在Acl_BlackList中,返回true
			}
			catch(Exception ex)
			{
				ErrorProcessor.sfWriteErrorLog(ex,"");
				// A failed lookup reports the IP as not blacklisted.
				return false;
			}

		}

		/// <summary>
		/// 檢查客戶端IP是否在紅名單內。
		/// </summary>
		public static bool CheckLibrarianInRedIp(string IpAddress)
		{
			try
			{
				long numIPAddress=StrHelper.sfConvertIpIntoIntegerFormat(IpAddress);
				// Same two-way range test as the blacklist, but with no expiry condition.
				string sql = "SELECT * FROM Acl_RedList WHERE (HeaderIpNum<="+numIPAddress
					+" AND TailIpNum>="+numIPAddress+") OR (HeaderIpNum>="+numIPAddress
					+" AND TailIpNum<="+numIPAddress+")";
				System.Data.SqlClient.SqlDataReader rs
					= SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"],System.Data.CommandType.Text,sql);
				bool result = rs.Read();
				rs.Close();
				return result;//如果客戶端IP在Acl_RedList中,返回true
			}
			catch(Exception ex)
			{
				ErrorProcessor.sfWriteErrorLog(ex,"");
				return false;
			}
		}

	}
}
