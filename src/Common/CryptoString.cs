/*
 * Encrypts and decrypts strings with Rijndael, using a key and IV held on the instance. The first
 * Encypt call generates a 256-bit key and an IV if none was set and keeps them, so later calls
 * reuse them. Decrypt works only with that same pair, set through Key and IV or through their
 * Base64 forms.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace CalvaZa.Common
{
	public class CryptoString
	{
		// Fields
		private byte[] savedKey;
		private byte[] savedIV;

		public CryptoString()
		{

		}

		// Propertys
		public byte[] Key
		{
			get {return savedKey;}
			set {savedKey=value;}
		}
		public byte[] IV
		{
			get {return savedIV;}
			set {savedIV=value;}
		}
		public string IVStr
		{
			// Reading IVStr or KeyStr before a value exists throws, since Convert.ToBase64String
			// rejects null.
			get {return Convert.ToBase64String(savedIV);}
			set {savedIV=Convert.FromBase64String(value);}
		}
		public string KeyStr
		{
			get {return Convert.ToBase64String(savedKey);}
			set {savedKey=Convert.FromBase64String(value);}
		}
		
		private void RdGenerateSecretKey(RijndaelManaged rdProvider)
		{
			if (savedKey == null)
			{
				// KeySize must be set before GenerateKey so that the generated key is 256 bits.
				rdProvider.KeySize=256;
				rdProvider.GenerateKey();
				savedKey=rdProvider.Key;
			}
		}
		
		private void RdGenerateSecretIV(RijndaelManaged rdProvider)
		{
			if (savedIV == null)
			{
				rdProvider.GenerateIV();
				savedIV=rdProvider.IV;
			}
		}

		public string Encypt(string originalStr)
		{
			string sReturn="";
			try
			{
				// Text is encoded as UTF-16, so Decrypt must decode with the same encoding.
				byte[] inputByteArray=System.Text.Encoding.Unicode.GetBytes(originalStr);
				byte[] ciphertextword;
				System.IO.MemoryStream ms = new System.IO.MemoryStream(inputByteArray.Length);	
				
				RijndaelManaged rdProvider=new RijndaelManaged();
				
				RdGenerateSecretKey(rdProvider);
				RdGenerateSecretIV(rdProvider);

				if(savedIV!=null && savedKey!=null)
				{
					ICryptoTransform ic = rdProvider.CreateEncryptor(savedKey,savedIV);	
					CryptoStream cs = new CryptoStream(ms, ic, CryptoStreamMode.Write);

					cs.Write(inputByteArray,0,inputByteArray.Length);
					cs.FlushFinalBlock();

					ciphertextword = ms.ToArray();

					string encryptedStr=Convert.ToBase64String(ciphertextword);
					sReturn=encryptedStr;
				}
			}
			catch(System.Exception e)
			{			
				ErrorProcessor.sfWriteErrorLog(e,"");
			}
			return sReturn;
		}

		public string Decrypt(string encryptedStr)
		{
			string sReturn="";
			try
			{				
				byte[] inputByteArray =Convert.FromBase64String(encryptedStr); 
				// Padding makes the plaintext shorter than the ciphertext, so this buffer is large
				// enough to hold it.
				byte[] ciphertextword=new byte[inputByteArray.Length+1];

				RijndaelManaged rdProvider=new RijndaelManaged();

				MemoryStream ms = new MemoryStream(inputByteArray);
				
				// Decrypt never generates a key or IV; without both it returns an empty string.
				if(savedIV!=null && savedKey!=null)
				{
					ICryptoTransform ic = rdProvider.CreateDecryptor(savedKey,savedIV);
					CryptoStream cs = new CryptoStream(ms, ic, CryptoStreamMode.Read);
					int readCount=cs.Read(ciphertextword,0,ciphertextword.Length);
				
					string originalStr=System.Text.Encoding.Unicode.GetString(ciphertextword,0,readCount);
					sReturn=originalStr;
				}
			}
			catch(System.Exception e)
			{
				ErrorProcessor.sfWriteErrorLog(e,"");
			}
			return sReturn;
		}
	}
}
