/*
 * Encrypts strings with TripleDES under a key and IV taken from configuration, and hashes strings
 * or bytes with MD5. It also maps a security characteristic string to a level code and name
 * through the Parameter_SecurityCode table. Ciphertext is Base64 over UTF-16 text, and every
 * method logs errors and returns a default instead of throwing.
 */
using System;
using System.Data;
using System.Security.Cryptography;

namespace CalvaZa.Common
{
	public sealed class mySecurity
	{
		#region 加密
		// The key and IV come from the UdfConfig section (EncryptKey, EncryptIV, in Base64).
		private static byte[] Key{get{return Convert.FromBase64String(AppConfig.UdfConfig["EncryptKey"]);}}
		/// <summary>
		/// Each access decodes the configured Base64 again; TripleDES expects a 16- or 24-byte key
		/// and an 8-byte IV.
		/// </summary>
		private static byte[] IV{get{return Convert.FromBase64String(AppConfig.UdfConfig["EncryptIV"]);}}
		
		public static string EncryptData(string originalStr)
		{
			string sReturn="";
			try
			{
				byte[] inputByteArray=System.Text.Encoding.Unicode.GetBytes(originalStr);
				byte[] ciphertextword;
				System.IO.MemoryStream ms = new System.IO.MemoryStream(inputByteArray.Length);	
				
				//TripleDES加密
				TripleDESCryptoServiceProvider des=new TripleDESCryptoServiceProvider();
				ICryptoTransform ic = des.CreateEncryptor(Key,IV);	
				CryptoStream cs = new CryptoStream(ms, ic, CryptoStreamMode.Write);

				cs.Write(inputByteArray,0,inputByteArray.Length);
				// FlushFinalBlock writes the padded last block; without it the ciphertext would be
				// cut short.
				cs.FlushFinalBlock();

				ciphertextword = ms.ToArray();

				string encryptedStr=Convert.ToBase64String(ciphertextword);
				sReturn=encryptedStr;

			}
			catch(System.Exception e)
			{			
				ErrorProcessor.sfWriteErrorLog(e,"");
			}
			return sReturn;
		}

		public static string DecryptData(string encryptedStr)
		{
			string sReturn="";
			try
			{				
				byte[] inputByteArray =Convert.FromBase64String(encryptedStr); 
				// The plaintext is shorter than the padded ciphertext, so a buffer of ciphertext
				// length plus one holds it.
				byte[] ciphertextword=new byte[inputByteArray.Length+1];

				TripleDESCryptoServiceProvider des=new TripleDESCryptoServiceProvider();
				System.IO.MemoryStream ms = new System.IO.MemoryStream(inputByteArray);

				ICryptoTransform ic = des.CreateDecryptor(Key,IV);
				CryptoStream cs = new CryptoStream(ms, ic, CryptoStreamMode.Read);
				int readCount=cs.Read(ciphertextword,0,ciphertextword.Length);
				
				string originalStr=System.Text.Encoding.Unicode.GetString(ciphertextword,0,readCount);
				sReturn=originalStr;

			}
			catch(System.Exception e)
			{
				ErrorProcessor.sfWriteErrorLog(e,"");
			}
			return sReturn;
		}
	
		//MD5加密
		public static string CalcMd5(string original)
		{			
			System.Text.UnicodeEncoding converter = new System.Text.UnicodeEncoding();
			// UnicodeEncoding gives UTF-16 little-endian bytes, so the hash of a string differs
			// from a hash computed over its UTF-8 bytes.
			return CalcMd5(converter.GetBytes(original));
		}

		public static string CalcMd5(byte[] objByte)
		{
			string sReturn="";
			try 
			{
				MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
				
				byte[] hashValue = md5.ComputeHash(objByte);
				
				System.Text.StringBuilder returnValue = new System.Text.StringBuilder();
				for (int i = 0; i <= hashValue.Length - 1; i++)
				{
					// Each byte becomes two lowercase hex digits, giving a 32-character string for
					// the 16-byte hash.
					returnValue.Append(hashValue[i].ToString("x2"));
				}
				sReturn= returnValue.ToString();
			}			
			catch(System.Exception e)
			{
				ErrorProcessor.sfWriteErrorLog(e,"");
			}
			return sReturn;
		}

		#endregion

		#region 密级相关
		/// <summary>
		/// 通过密级特征值获取密级代码 
		/// </summary>
		public static int GetSecurityLevelCode(string securityInfo)
		{
			int intReturn=0;
			try
			{
				string strSQL="SELECT Code FROM Parameter_SecurityCode WHERE Characters LIKE ";
				// The Characters column holds tokens wrapped in #, so the info "abc" matches a row
				// whose Characters contain "#abc#". The Code of the first row returned is used.
				strSQL=strSQL+StrHelper.sfGetSqlString("%#"+securityInfo+"#%");

				System.Data.SqlClient.SqlDataReader rd=SqlHelper.ExecuteReader(AppConfig.UdfConfig["ConnectionString"],CommandType.Text,strSQL);
				if(rd.Read())
				{
					// When no row matches, the result stays 0, which GetSecurityLevelName reports
					// as "公开"; only an exception gives -1.
					intReturn=(int)rd[0];
				}
				rd.Close();

			}
			catch(System.Exception e)
			{
				// A failed lookup gives no level, which GetSecurityLevelName reads as "未知".
				intReturn=-1;
				ErrorProcessor.sfWriteErrorLog(e,"");
			}
			return intReturn;
		}

		/// <summary>
		/// 通过密级特征值获取密级名称
		/// </summary>
		public static string GetSecurityLevelName(string securityInfo)
		{
			string sReturn="未知";
			try
			{
				int securityCode=GetSecurityLevelCode(securityInfo);
				// Codes 0 to 4 each map to one name, and any other code, including -1, gives "未知".
				switch(securityCode)
				{
					case 0:
						return "公开";
					case 1:
						return "内部";
					case 2:
						return "秘密";
					case 3:
						return "机密";
					case 4:
						return "绝密";
					default:
						return "未知";
				}
			}
			catch(System.Exception e)
			{
				ErrorProcessor.sfWriteErrorLog(e,"");
			}
			return sReturn;
		}
		#endregion
	}
}
