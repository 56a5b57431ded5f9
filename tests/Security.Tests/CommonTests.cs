/*
 * Tests the shared helpers: configuration defaults, the two encryption helpers, MD5, XML attribute
 * reading and escaping, SQL quoting, list and IP parsing, and file path handling. Only the
 * settings and encryption tests need Site.Start. The XML, string and file tests work on in-memory
 * documents, literal strings and a temporary directory.
 */
using System;
using System.IO;
using System.Xml;
using CalvaZa.Common;
using Microsoft.VisualBasic;
using Xunit;

namespace Security.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void SectionValuesWinAndMissingKeysTakeTheDefaults()
		{
			Site.Start();
			Assert.Contains("Initial Catalog=Security", AppConfig.UdfConfig["ConnectionString"]);
			Assert.Contains("127.0.0.1", AppConfig.UdfConfig["Jx001ConnectionString"]);
			// The key list and default list are '#'-separated and line up by position. A key
			// absent from the configuration section must take the default at the same index.
			string[] keys = ApplicationConfiguration.AppConfigKeyList.Split('#');
			string[] defaults = ApplicationConfiguration.AppConfigDefaultValueList.Split('#');
			Assert.Equal(defaults[Array.IndexOf(keys, "Jx001LoginPage")], AppConfig.UdfConfig["Jx001LoginPage"]);
			Assert.Equal(defaults[Array.IndexOf(keys, "IimsConnectionString")], AppConfig.UdfConfig["IimsConnectionString"]);
		}
	}

	public class EncryptionTests
	{
		[Fact]
		public void TripleDesRoundTripsAndMd5IsHexOfUnicodeBytes()
		{
			Site.Start();
			string secret = mySecurity.EncryptData("密码abc");
			Assert.NotEqual("密码abc", secret);
			Assert.Equal("密码abc", mySecurity.DecryptData(secret));
			// MD5 of "a" in UTF-16LE (bytes 61 00).
			Assert.Equal("4144e195f46de78a3623da7364d04f11", mySecurity.CalcMd5("a"));
			// A site's own key gives other ciphertext, which it decrypts.
			Site.WithSetting("EncryptKey", "ZGDwF8uunwkdsJ8ntWWxd1M6drz0rDhb", () =>
			{
				string own = mySecurity.EncryptData("密码abc");
				Assert.NotEqual(secret, own);
				Assert.Equal("密码abc", mySecurity.DecryptData(own));
			});
		}

		[Fact]
		public void CryptoStringMakesItsKeyAndDecryptsWithTheSameKey()
		{
			// A new CryptoString makes its own key and IV. A second instance decrypts only after
			// it is given both values.
			CryptoString crypto = new CryptoString();
			string secret = crypto.Encypt("hello 世界");
			Assert.NotEqual("", secret);
			CryptoString other = new CryptoString { KeyStr = crypto.KeyStr, IVStr = crypto.IVStr };
			Assert.Equal("hello 世界", other.Decrypt(secret));
			// A fresh instance has a different key, and the failed decryption comes back as an
			// empty string, not an exception.
			Assert.Equal("", new CryptoString().Decrypt(secret));
		}
	}

	public class XmlHelperTests
	{
		[Fact]
		public void AttributesSubNodesAndEscaping()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<r a=\"1\"><s>text</s></r>");
			XmlNode root = doc.DocumentElement;
			Assert.Equal("1", XmlProcessor.sfGetNodeAttribute(root, "a"));
			Assert.Equal("", XmlProcessor.sfGetNodeAttribute(root, "b"));
			// A missing attribute reads as "0" from the integer form and as "" from the plain
			// form.
			Assert.Equal("0", XmlProcessor.sfXMLValueInt(root.Attributes["b"]));
			Assert.Equal("", XmlProcessor.sfXMLValue(root.Attributes["b"]));
			Assert.Equal("text", XmlProcessor.ExecGetSubNodeValue(root, "s"));
			Assert.Equal("", XmlProcessor.ExecGetSubNodeValue(root, "t"));
			string escaped = XmlProcessor.ExecFormatStringForXml("a<b>&'\"\u0001c");
			Assert.Equal("a&lt;b&gt;&amp;&apos;&quot;c", escaped);
			Assert.Equal("a<b>&'\"c", XmlProcessor.ExecFormatXmlToString(escaped));
			// Text that already contains "&lt;" comes back unchanged after escaping and
			// unescaping, so the ampersand is escaped on the way in and restored on the way out.
			Assert.Equal("写作 &lt; 表示小于号", XmlProcessor.ExecFormatXmlToString(XmlProcessor.ExecFormatStringForXml("写作 &lt; 表示小于号")));
		}

		[Fact]
		public void StringXmlSetsAndFindsAttributes()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<r/>");
			XmlNode root = doc.DocumentElement;
			Assert.False(StringXML.sfGetXMLNodeAttribute(root, "k"));
			Assert.True(StringXML.sfSetXMLNodeAttribute(root, "k", "v1"));
			// Setting an attribute that exists overwrites it, so the later read gives v2.
			Assert.True(StringXML.sfSetXMLNodeAttribute(root, "k", "v2"));
			Assert.True(StringXML.sfGetXMLNodeAttribute(root, "k"));
			Assert.Equal("v2", StringXML.sfXMLValue(root.Attributes["k"]));
			Assert.Equal("0", StringXML.sfXMLValueInt(null));
			// A null node makes the setter return false instead of throwing.
			Assert.False(StringXML.sfSetXMLNodeAttribute(null, "k", "v"));
		}
	}

	public class StrHelperTests
	{
		[Fact]
		public void SqlQuotingOrderByAndShortTime()
		{
			Assert.Equal("'O''Brien'", StrHelper.sfGetSqlString("O'Brien"));
			// A non-string argument is turned into text and then quoted like any other value.
			Assert.Equal("'12'", StrHelper.sfGetSqlString((object)12));
			Assert.Equal("O''Brien", StrHelper.sfGetShortSqlString("O'Brien"));
			Assert.Equal("SELECT * FROM T", StrHelper.sfClearOrderBy("SELECT * FROM T ORDER BY ID"));
			Assert.Equal("SELECT * FROM T", StrHelper.sfClearOrderBy("SELECT * FROM T"));
			Assert.Equal(5, StrHelper.sfGetFullShortTime(new DateTime(2020, 1, 1, 9, 5, 0)).Length);
		}

		[Fact]
		public void ListItemsIpNumbersArrayItemsAndControlCharacters()
		{
			// Removes whole items from a comma-separated list. "ab" is kept because it only
			// contains "b", and removing the only item leaves "".
			Assert.Equal("a,c", StrHelper.sfReplace("a,b,c", "b", ","));
			Assert.Equal("", StrHelper.sfReplace("b", "b", ","));
			Assert.Equal("ab,c", StrHelper.sfReplace("ab,c", "b", ","));
			Assert.Equal(167772161L, StrHelper.sfConvertIpIntoIntegerFormat("10.0.0.1"));
			// Input that does not parse as an address gives 0.
			Assert.Equal(0L, StrHelper.sfConvertIpIntoIntegerFormat("not an ip"));
			Assert.Equal("b", StrHelper.sfGetStringArrayValue(new[] { "a", "b" }, 1));
			// An index past the end gives "" instead of throwing.
			Assert.Equal("", StrHelper.sfGetStringArrayValue(new[] { "a" }, 3));
			Assert.Equal("a\nb\rc", StrHelper.sfRegex2Xml("a\u0001\nb\t\rc"));
			Assert.Equal("x", StrHelper.sfGetFieldValue((object)" x "));
			// Field values are trimmed, and DBNull becomes "".
			Assert.Equal("", StrHelper.sfGetFieldValue(DBNull.Value));
		}
	}

	public class FileHelperTests
	{
		[Fact]
		public void FilesOfATreeExtensionsSplitAndPaths()
		{
			string dir = Path.Combine(Path.GetTempPath(), Site.Unique("files"));
			Directory.CreateDirectory(Path.Combine(dir, "sub"));
			File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
			File.WriteAllText(Path.Combine(dir, "sub", "b.pdf"), "b");
			// The listing includes subdirectories. The result is a VB Collection, so its indexes
			// start at 1, and the top-level file comes before the file in sub.
			Collection files = FileProcessor.sfGetFilesFromSingleDirectory(dir);
			Assert.Equal(2, files.Count);
			Assert.EndsWith("a.txt", (string)files[1]);
			Assert.EndsWith("b.pdf", (string)files[2]);
			Assert.Equal(0, FileProcessor.sfGetFilesFromSingleDirectory(Path.Combine(dir, "none")).Count);

			// The extension keeps its dot and is upper-cased. SplitFilename, by contrast, keeps
			// the original case and returns the directory without a trailing separator.
			Assert.Equal(".TXT", FileProcessor.GetFileExtension("x/a.txt"));
			string path = "", name = "", ext = "";
			Assert.True(FileProcessor.SplitFilename(Path.Combine(dir, "a.txt"), ref path, ref name, ref ext));
			Assert.Equal(dir, path);
			Assert.Equal("a.txt", name);
			Assert.Equal(".txt", ext);
			// A trailing backslash is added only when missing, so calling it twice gives the same
			// path.
			Assert.Equal(@"D:\a\", FileProcessor.FormatPath(@"D:\a"));
			Assert.Equal(@"D:\a\", FileProcessor.FormatPath(@"D:\a\"));
			Assert.Equal(FileProcessor.FormatPath(dir) + "a.pdf", FileProcessor.ReplaceFileExt(Path.Combine(dir, "a.txt"), "pdf"));
		}
	}
}
