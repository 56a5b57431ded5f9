/*
 * Holds the program's shared constants. They cover relative names of XML settings files and empty
 * XML document templates. They also cover numeric and string codes for site-resource kinds,
 * data-source kinds and field types, and captions for match, filter and service modes. The rest
 * are operation and progress labels, application and session key names, and user-facing error
 * messages. Most members are const, so their values are copied into each assembly that uses them
 * when that assembly is compiled, and changing one means recompiling its callers. The static
 * dictionaries and Title_ arrays are instead read at run time and shared by every caller in the
 * process. The nested Enum class pairs each enum with an array indexed by the enum's integer
 * value, and the nested dict class holds one code-to-caption table.
 */
using System;
using System.Web;
using System.Collections.Generic;
using Microsoft.VisualBasic;

namespace CalvaZa.Common
{
    /// <summary>
    ///  系统变量及系统枚举变量定义
    /// </summary>
    public sealed class SysInfos
    {
        #region 作业相关路径名、文件名（相对路径）参数
        /// <summary>
        /// These file names carry no folder, so a caller has to join each to a base directory
        /// before opening it. Comparing one with == is ordinal and case-sensitive, so
        /// DataSource.xml would not equal the constant.
        /// </summary>
        public const string Para_Xml_DataSource = "datasource.xml";
        public const string Para_Xml_UnionSearch = "unionsearch.xml";

        //网站收录资源...
        public const string Para_Xml_SysMetaXsd = "sysmeta.xsd";
        public const string Para_Xml_SysMapXml = "sysmap.xml";

        //页面与菜单系统参数
        public const string Para_Xml_uMainMenu = "umainmenu.xml";
        public const string Para_Xml_uHomePage = "upage.xml";

        //资源类型到资源栏目的映射（tag to table）
        public static Dictionary<int, string> Para_SiteResource_Table = new Dictionary<int, string>
        {
            {Para_SiteResource_Page, "Sitemap_Page"},
            {Para_SiteResource_Note, "Element_Note"},
            {Para_SiteResource_Tag, "Element_Tag"},
            {Para_SiteResource_TaxonSpace, "Element_TaxonSpace"},
            {Para_SiteResource_Taxon, "Element_Taxon"},
            {Para_SiteResource_WebFile, "Office_WebFolderFile"},
            {Para_SiteResource_FAQ, "Element_FAQ"}
        };
        
        //资源类型到文字款识的映射（tag to caption）
        public static Dictionary<int, string> Para_SiteResource_Caption = new Dictionary<int, string>
        {
            {Para_SiteResource_Page, "网页"},
            {Para_SiteResource_Note, "评论"},
            {Para_SiteResource_Tag, "标签"},
            {Para_SiteResource_TaxonSpace, "分类体系"},
            {Para_SiteResource_Taxon, "分类"},
            {Para_SiteResource_WebFile, "网络文件"},
            {Para_SiteResource_FAQ, "常见问答"}
        };

        //从XML文档分析得出的系统预设分类代码
        public const string Para_Key_Journal_Taxon = "TaxonForJournal";
        /// <summary>
        /// Like the journal key just above, each taxon key is a plain identifier matched against
        /// text parsed from XML. The spelling and case must match the document exactly: TaxonForFaq
        /// and TaxonForFAQ are different keys.
        /// </summary>
        public const string Para_Key_Database_Taxon = "TaxonForDatabase";
        public const string Para_Key_Document_Taxon = "TaxonForDocument";
        public const string Para_Key_WebSite_Taxon = "TaxonForWebSite";
        public const string Para_Key_Faq_Taxon = "TaxonForFaq";
        public const string Para_Key_Software_Taxon = "TaxonForSoftware";
        public const string Para_Key_News_Taxon = "TaxonForNews";

        //链接助手的显示范围
        public const int Para_LinkAssistant_All = 0;
        /// <summary>
        /// The three display scopes are 0, 1 and 2. All includes every resource kind, AllButPage
        /// leaves pages out and OnlyPage keeps only pages. Any other integer equals none of these
        /// constants.
        /// </summary>
        public const int Para_LinkAssistant_AllButPage = 1;
        public const int Para_LinkAssistant_OnlyPage = 2;

        //空XML文档模板
        public const string Empty_Xml_uHomePage = "<?xml version=\"1.0\" encoding=\"gb2312\"?><uHomePage></uHomePage>";
        /// <summary>
        /// Each template is a whole document with a single empty root element, so loading it gives
        /// a root with no children to which new nodes can be appended. XmlDocument.LoadXml does not
        /// use the gb2312 in the declaration for a string already in memory, but XmlDocument.Save
        /// writes the file in the encoding the declaration names.
        /// </summary>
        public const string Empty_Xml_Thesis = "<?xml version=\"1.0\" encoding=\"gb2312\"?><ThesisInfo></ThesisInfo>";
        /// <summary>
        /// The root names differ per template (uHomePage, ThesisInfo, Record, DSS, DataSources). A
        /// template must therefore match the element names that code reading the document looks
        /// for, or its queries find nothing.
        /// </summary>
        public const string Empty_Xml_Record = "<?xml version=\"1.0\" encoding=\"gb2312\"?><Record></Record>";
        public const string Empty_Xml_UnionSearch = "<?xml version=\"1.0\" encoding=\"gb2312\"?><DSS></DSS>";
        public const string Empty_Xml_DataSource = "<?xml version=\"1.0\" encoding=\"gb2312\"?><DataSources></DataSources>";
        #endregion

        #region 资源前缀标识，或资源类型标识符的定义
        //站点资源类型标识符（叶面，笔记，资源，分类，分类体系，网络文件）
        public const int Para_SiteResource_Page = -1;
        /// <summary>
        /// Resource kinds use the negative numbers -1 down to -8, which keeps them apart from zero
        /// and every positive value. All eight are distinct, so each can serve as a case label in
        /// one switch.
        /// </summary>
        public const int Para_SiteResource_Note = -2;
        public const int Para_SiteResource_Tag = -3;
        public const int Para_SiteResource_Taxon = -4;
        public const int Para_SiteResource_TaxonSpace = -5;
        public const int Para_SiteResource_WebFile = -6;
        public const int Para_SiteResource_FAQ = -7;
        /// <summary>
        /// The table, caption and type-tag dictionaries cover only -1 to -7 and have no entry for
        /// -8. An indexer lookup with this code throws KeyNotFoundException, while TryGetValue
        /// returns false.
        /// </summary>
        public const int Para_SiteResource_MadlLiterature = -8;

        /// <summary>
        /// The table-name, caption and type-tag dictionaries all use the same seven keys, so one
        /// code gives a row in each. For example, Para_SiteResource_Taxon (-4) maps to table
        /// Element_Taxon, caption 分类 and tag Taxon. Table names do not share one prefix: Page maps
        /// to Sitemap_Page and WebFile to Office_WebFolderFile. The keys can be used before their
        /// declarations because they are const, so static field order does not matter. These
        /// dictionaries are public, static and mutable, so a change made by one caller is seen by
        /// every other.
        /// </summary>
        public static Dictionary<int, string> Para_SiteResource_TypeTag = new Dictionary<int, string>
        {
            {Para_SiteResource_Page, "Page"},
            {Para_SiteResource_Note, "Note"},
            {Para_SiteResource_Tag, "Tag"},
            {Para_SiteResource_Taxon, "Taxon"},
            {Para_SiteResource_TaxonSpace, "TaxonSpace"},
            {Para_SiteResource_WebFile, "WebFile"},
            {Para_SiteResource_FAQ, "FAQ"}
        };
        #endregion

        #region 元数据定义参数（数据源连接类型）
        /// <summary>
        /// Data-source type codes are upper-case strings. == and Dictionary lookups with the
        /// default comparer are case-sensitive, so a value read as mssql matches none of them.
        /// </summary>
        public const string Para_DataSource_SQL = "MSSQL";
        public const string Para_DataSource_Oracle = "ORACLE";
        public const string Para_DataSource_MDLS = "MDLS";
        public const string Para_DataSource_CGRS = "CGRS";
        public const string Para_DataSource_ODBC = "ODBC";
        public const string Para_DataSource_TRS = "TRS";
        public const string Para_DataSource_Notes = "NOTES";
        #endregion

        #region 元数据定义参数（分类表中的微结构）
        //单位开放状态
        public const string Para_ServiceState_Open = "正常开放";
        /// <summary>
        /// Service states are stored as whole Chinese captions rather than codes, so matching rests
        /// on the exact text. Extra spaces or one changed character make a value equal none of
        /// these constants.
        /// </summary>
        public const string Para_ServiceState_Suspend = "暂停使用";
        public const string Para_ServiceState_Stop = "停止使用";
        public const string Para_ServiceState_Evaluation = "评估试用中";
        public const string Para_ServiceState_Maintan = "系统维护中";
        public const string Para_ServiceState_UpdateData = "数据更新中";

        //书刊服务状态
        public const string Para_ServiceState_AvailableInReadingRoom = "可在阅览室获取";
        public const string Para_ServiceState_AvailableInDepository = "可在书库获取";
        #endregion
       
        #region 元数据定义参数（数据源--叙词表）
        //主词间关系定义参数
        public const string Para_ThesaurusLink_USE = "USE";
        /// <summary>
        /// There are six relation codes: USE has three letters and the other five have two.
        /// Matching is exact and case-sensitive, so bt equals none of them.
        /// </summary>
        public const string Para_ThesaurusLink_UsedFor = "UF";
        public const string Para_ThesaurusLink_BroadTerm = "BT";
        public const string Para_ThesaurusLink_NarrowTerm = "NT";
        public const string Para_ThesaurusLink_TopTerm = "TT";
        public const string Para_ThesaurusLink_RelatedTerm = "RT";
        #endregion

        #region 元数据定义参数（过滤器设置）
        //过滤器类型定义
        public const string Para_FilterType_SQL = "SQL查询过滤";
        /// <summary>
        /// Filter types are stored as Chinese captions. The two navigation (导航) variants are
        /// separate values from plain single-field and multi-field filtering, giving six distinct
        /// strings; any other text matches none.
        /// </summary>
        public const string Para_FilterType_SingleField = "单字段过滤";
        public const string Para_FilterType_CombinatedField = "多字段过滤";
        public const string Para_FilterType_AllField = "全字段过滤";
        public const string Para_FilterType_HiberarchySingleField = "单字段导航过滤";
        public const string Para_FilterType_HiberarchyCombinatedField = "多字段导航过滤";
        #endregion

        #region 子查询集、匹配模式及检索/过滤表达式元算符相关参数设置
        //在XML文档中定义的子查询集描述
        public const string Para_RecordSetType_View = "View";
        /// <summary>
        /// A sub-query set is described in XML by one of these three capitalised words, and only an
        /// exact match selects one.
        /// </summary>
        public const string Para_RecordSetType_Table = "Table";
        public const string Para_RecordSetType_Query = "Query";

        //在XML文档中定义的匹配模式
        public const string Para_MatchType_Fully = "完全匹配";
        /// <summary>
        /// The first four captions name text-matching modes, and the six below them name comparison
        /// operators. All ten are distinct strings, so one switch over the stored text can tell
        /// every one apart.
        /// </summary>
        public const string Para_MatchType_Fuzzy = "模糊匹配";
        public const string Para_MatchType_Ahead = "前向匹配";
        public const string Para_MatchType_Extend = "扩展匹配";

        /// <summary>
        /// 等于 is contained in both 不等于 and 大于等于, and 小于 in 小于等于. A test with Contains or EndsWith
        /// would therefore confuse them, and only whole-string equality picks the right operator.
        /// </summary>
        public const string Para_MatchType_Equal = "等于";
        public const string Para_MatchType_NotEqual = "不等于";
        public const string Para_MatchType_Larger = "大于";
        public const string Para_MatchType_Smaller = "小于";
        public const string Para_MatchType_LargerOrEqual = "大于等于";
        public const string Para_MatchType_SmallerOrEqual = "小于等于";
        #endregion

        #region MDLS检索引擎元数据定义参数
        //NotesField对象使用的类型定义（值类型）
        public const int Para_NotesType_ACTIONCD = 0x0010;
        /// <summary>
        /// The type codes are written as hexadecimal literals but are plain int values. All
        /// twenty-eight are distinct, so each can be a case label in one switch over a field's type
        /// number.
        /// </summary>
        public const int Para_NotesType_ASSISTANTINFO = 0x0011;
        public const int Para_NotesType_ATTACHMENT = 0x043c;
        public const int Para_NotesType_AUTHORS = 0x0434;
        public const int Para_NotesType_DATETIMES = 0x0400;
        public const int Para_NotesType_EMBEDDEDOBJECT = 0x0442;
        public const int Para_NotesType_ERRORITEM = 0x0100;
        public const int Para_NotesType_FORMULA = 0x0600;
        public const int Para_NotesType_HTML = 0x0015;
        public const int Para_NotesType_ICON = 0x0006;
        public const int Para_NotesType_LSOBJECT = 0x0014;
        public const int Para_NotesType_MIME_PART = 0x0019;
        public const int Para_NotesType_NAMES = 0x0432;
        public const int Para_NotesType_NOTELINKS = 0x0007;
        public const int Para_NotesType_NOTEREFS = 0x0004;
        public const int Para_NotesType_NUMBERS = 0x0300;
        public const int Para_NotesType_OTHEROBJECT = 0x043d;
        public const int Para_NotesType_QUERYCD = 0x000f;
        public const int Para_NotesType_READERS = 0x0433;
        public const int Para_NotesType_RICHTEXT = 0x0001;
        public const int Para_NotesType_SIGNATURE = 0x0008;
        public const int Para_NotesType_TEXT = 0x0500;
        public const int Para_NotesType_UNAVAILABLE = 0x0200;
        public const int Para_NotesType_UNKNOWN = 0x0000;
        public const int Para_NotesType_USERDATA = 0x000e;
        public const int Para_NotesType_USERID = 0x0700;
        public const int Para_NotesType_VIEWMAPDATA = 0x0012;
        public const int Para_NotesType_VIEWMAPLAYOUT = 0x0013;

        //F1Basic对象使用的类型定义（值类型）
        public const int Para_MdlsType_CHAR = 0;
        /// <summary>
        /// The seventeen codes run without gaps from 0 to 16, so one of them can index a 17-element
        /// array directly. A number outside that range equals none of them.
        /// </summary>
        public const int Para_MdlsType_VCHAR = 1;
        public const int Para_MdlsType_MVCHAR = 2;
        public const int Para_MdlsType_INTEGER = 3;
        public const int Para_MdlsType_DATE = 4;
        public const int Para_MdlsType_TIME = 5;
        public const int Para_MdlsType_NUM = 6;
        public const int Para_MdlsType_STRING = 7;
        public const int Para_MdlsType_TEXT = 8;
        public const int Para_MdlsType_SOB = 9;
        public const int Para_MdlsType_LOB = 10;
        public const int Para_MdlsType_AUTO = 11;
        public const int Para_MdlsType_STRCHAR = 12;
        public const int Para_MdlsType_TEXTCHAR = 13;
        public const int Para_MdlsType_LTEXT = 14;
        public const int Para_MdlsType_MTEXT = 15;
        public const int Para_MdlsType_MTEXTCHAR = 16;
        #endregion

        #region XMLMAP再解析得到的关系数据库数据类型（SQLDMO用）
        public const int Para_SqlType_bigint = 127;
        /// <summary>
        /// These integers are used exactly as given. nvarchar and sysname both hold 231, so the
        /// number alone cannot say which was meant, and C# rejects both as case labels in one
        /// switch because case values must be distinct.
        /// </summary>
        public const int Para_SqlType_binary = 173;
        public const int Para_SqlType_bit = 104;
        public const int Para_SqlType_char = 175;
        public const int Para_SqlType_datetime = 61;
        public const int Para_SqlType_decimal = 106;
        public const int Para_SqlType_float = 62;
        public const int Para_SqlType_image = 34;
        public const int Para_SqlType_int = 56;
        public const int Para_SqlType_money = 60;
        public const int Para_SqlType_nchar = 239;
        public const int Para_SqlType_ntext = 99;
        public const int Para_SqlType_numeric = 108;
        public const int Para_SqlType_nvarchar = 231;
        public const int Para_SqlType_real = 59;
        public const int Para_SqlType_smalldatetime = 58;
        public const int Para_SqlType_smallint = 52;
        public const int Para_SqlType_smallmoney = 122;
        public const int Para_SqlType_sql_variant = 98;
        public const int Para_SqlType_sysname = 231;
        public const int Para_SqlType_text = 35;
        public const int Para_SqlType_timestamp = 189;
        public const int Para_SqlType_tinyint = 48;
        public const int Para_SqlType_uniqueidentifier = 36;
        public const int Para_SqlType_varbinary = 165;
        public const int Para_SqlType_varchar = 167;
        #endregion

        #region XMLMAP再解析得到的关系数据库数据类型（ODBC用"System.Data.Odbc.OdbcType"）
        /// <summary>
        /// The twenty-five ODBC type names are distinct strings matched as whole text.
        /// System.Byte[] includes its brackets, so any code that splits or trims the names has to
        /// keep them.
        /// </summary>
        public const string Para_ODBCType_ANSIString = "System.AnsiString";
        public const string Para_ODBCType_AnsiStringFixedLength = "System.AnsiStringFixedLength";
        public const string Para_ODBCType_Byte = "System.Byte";
        public const string Para_ODBCType_ByteArray = "System.Byte[]";
        public const string Para_ODBCType_Binary = "System.Binary";
        public const string Para_ODBCType_Boolean = "System.Boolean";
        public const string Para_ODBCType_Currency = "System.Currency";
        public const string Para_ODBCType_Decimal = "System.Decimal";
        public const string Para_ODBCType_Double = "System.Double";
        public const string Para_ODBCType_Date = "System.Date";
        public const string Para_ODBCType_DateTime = "System.DateTime";
        public const string Para_ODBCType_Guid = "System.Guid";
        public const string Para_ODBCType_Int64 = "System.Int64";
        public const string Para_ODBCType_Int32 = "System.Int32";
        public const string Para_ODBCType_Int16 = "System.Int16";
        public const string Para_ODBCType_Object = "System.Object";
        public const string Para_ODBCType_SByte = "System.SByte";
        public const string Para_ODBCType_Single = "System.Single";
        public const string Para_ODBCType_String = "System.String";
        public const string Para_ODBCType_StringFixedLength = "System.StringFixedLength";
        public const string Para_ODBCType_Time = "System.Time";
        public const string Para_ODBCType_UInt16 = "System.UInt16";
        public const string Para_ODBCType_UInt32 = "System.UInt32";
        public const string Para_ODBCType_UInt64 = "System.UInt64";
        public const string Para_ODBCType_VarNumeric = "System.VarNumeric";
        #endregion

        #region XMLMAP再解析得到的关系数据库数据类型（ORACLE用"Oracle.DataAccess.Client.OracleDbType"）
        /// <summary>
        /// There are sixteen upper-case type names. LONG and LONGRAW, and CHAR, NCHAR and VARCHAR2,
        /// share prefixes or endings, so StartsWith("LONG") or EndsWith("CHAR") hits several of
        /// them. Only exact equality tells them apart.
        /// </summary>
        public const string Para_OracleType_CHAR = "CHAR";
        public const string Para_OracleType_VARCHAR2 = "VARCHAR2";
        public const string Para_OracleType_NCHAR = "NCHAR";
        public const string Para_OracleType_NVARCHAR2 = "NVARCHAR2";
        public const string Para_OracleType_NUMBER = "NUMBER";
        public const string Para_OracleType_DATE = "DATE";
        public const string Para_OracleType_LONG = "LONG";
        public const string Para_OracleType_RAW = "RAW";
        public const string Para_OracleType_LONGRAW = "LONGRAW";
        public const string Para_OracleType_ROWID = "ROWID";
        public const string Para_OracleType_BLOB = "BLOB";
        public const string Para_OracleType_CLOB = "CLOB";
        public const string Para_OracleType_NCLOB = "NCLOB";
        public const string Para_OracleType_BFILE = "BFILE";
        public const string Para_OracleType_UROWID = "UROWID";
        public const string Para_OracleType_FLOAT = "FLOAT";
        #endregion

        #region 科学技术数据库类型描述
        /// <summary>
        /// The four field types are numbered 1 to 4 with no 0, so an int left at its default of 0
        /// matches none of them.
        /// </summary>
        public const int Para_CgrsType_FTChinese = 1;
        public const int Para_CgrsType_FTEnglish = 2;
        public const int Para_CgrsType_FTNumeric = 3;
        public const int Para_CgrsType_FTDate = 4;
        #endregion

        #region Super ODBC 驱动类型
        /// <summary>
        /// Provider names are upper case, and two of them contain a space between words. A driver
        /// name compared with == must use the same case and spacing.
        /// </summary>
        public const string Para_ODBCProvider_Access = "ACCESS";
        public const string Para_ODBCProvider_MsSQL = "MICROSOFT SQL SERVER";
        public const string Para_ODBCProvider_DBase = "DBASE";
        public const string Para_ODBCProvider_Excel = "EXCEL";
        public const string Para_ODBCProvider_VFP = "VISUAL FOXPRO";
        #endregion

        #region TRS全文检索服务器相关参数
        /// <summary>
        /// Para_TrsType_Date holds DATE despite its mixed-case name, and DATE, NUMBER and CHAR
        /// equal the Oracle constants of the same text. A string alone therefore does not reveal
        /// which set of type names it came from.
        /// </summary>
        public const string Para_TrsType_Date = "DATE";
        public const string Para_TrsType_NUMBER = "NUMBER";
        public const string Para_TrsType_CHAR = "CHAR";
        public const string Para_TrsType_PHRASE = "PHRASE";
        public const string Para_TrsType_DOCUMENT = "DOCUMENT";
        public const string Para_TrsType_BIT = "BIT";
        #endregion

        #region 综合查询参数
        //检索进度相关描述
        public const string Para_QueryProgress_Running = "检索执行中";
        /// <summary>
        /// Running and Finishing mark the stages of a query. EmptyCondition and ZeroRecord explain
        /// an empty result, and AllRecordRetrieved says every match was fetched. All five are
        /// display sentences rather than codes.
        /// </summary>
        public const string Para_QueryProgress_Finishing = "检索完成";
        public const string Para_QueryProgress_EmptyCondition = "未生成查询条件子句，一般是由于此数据源不支持您所选择的检索项目";
        public const string Para_QueryProgress_ZeroRecord = "无符合匹配条件的记录";
        public const string Para_QueryProgress_AllRecordRetrieved = "符合匹配条件的记录已全部检出";
        #endregion

        #region 综合统计参数
        /// <summary>
        /// Para_Common_Spliter, declared below, is four characters with a space on each side of ||.
        /// Splitting "A || B" on it yields A and B, while splitting on || alone would leave the
        /// spaces. A value that itself contains the separator splits into extra parts.
        /// </summary>
        public const string Para_Query_IDColumnName = "ID_Col";

        //通用分隔符
        public const string Para_Common_Spliter = " || ";
        #endregion

        #region 系统通用操作日志相关设置
        //操作类型
        public const string Para_Librarian_Opration_Login = "登录";
        /// <summary>
        /// Each operation label is plain Chinese text, with save and delete labels paired per kind
        /// of record after the four account actions. Because the label is the value itself,
        /// renaming one means any copy already written out with the old text no longer equals the
        /// constant.
        /// </summary>
        public const string Para_Librarian_Opration_DemeritPoint = "扣除过失分";
        public const string Para_Librarian_Opration_LockUser = "锁定用户帐号";
        public const string Para_Librarian_Opration_UnlockUser = "解锁用户帐号";

        public const string Para_Librarian_Opration_SaveTaxon = "保存分类";
        public const string Para_Librarian_Opration_DeleteTaxon = "删除分类";

        public const string Para_Librarian_Opration_SaveDatabaseTaxon = "保存数据库分类";
        public const string Para_Librarian_Opration_DeleteDatabaseTaxon = "删除数据库分类";

        public const string Para_Librarian_Opration_SaveJournalTaxon = "保存期刊分类";
        public const string Para_Librarian_Opration_DeleteJournalTaxon = "删除期刊分类";

        public const string Para_Librarian_Opration_SaveTaxonSpace = "保存分类体系";
        public const string Para_Librarian_Opration_DeleteTaxonSpace = "删除分类体系";

        public const string Para_Librarian_Opration_SaveThesaurus = "保存叙词";
        public const string Para_Librarian_Opration_DeleteThesaurus = "删除叙词";

        public const string Para_Librarian_Opration_DeleteThesaurusSpace = "删除叙词表";
        public const string Para_Librarian_Opration_SaveThesaurusSpace = "保存叙词表";

        public const string Para_Librarian_Opration_SaveJournal = "保存期刊";
        public const string Para_Librarian_Opration_DeleteJournal = "删除期刊";

        public const string Para_Librarian_Opration_SaveJournalIssue = "保存期刊卷期";
        public const string Para_Librarian_Opration_DeleteJournalIssue = "删除期刊卷期";

        public const string Para_Librarian_Opration_SaveJournalArticle = "保存期刊文章";
        public const string Para_Librarian_Opration_DeleteJournalArticle = "删除期刊文章";

        public const string Para_Librarian_Opration_SaveDatabase = "保存数据库";
        public const string Para_Librarian_Opration_DeleteDatabase = "删除数据库";

        public const string Para_Librarian_Opration_SaveNews = "保存新闻";
        public const string Para_Librarian_Opration_DeleteNews = "删除新闻";

        public const string Para_Librarian_Opration_SaveDocument = "保存文档";
        public const string Para_Librarian_Opration_DeleteDocument = "删除文档";

        public const string Para_Librarian_Opration_SaveNote = "保存评论";
        public const string Para_Librarian_Opration_DeleteNote = "删除评论";

        public const string Para_Librarian_Opration_SaveTag = "保存标签";
        public const string Para_Librarian_Opration_DeleteTag = "删除标签";
        #endregion
        
        #region 应用程序级别的数据项键名定义

        //通用用户数据源键名
        public const string Key_User_FileShareDegree = "FileShareDegree";
        /// <summary>
        /// The two user keys use different case styles, one lower-case and one Pascal case. Whether
        /// a lookup ignores case depends on the store that uses them, so the exact spelling here is
        /// the one to pass.
        /// </summary>
        public const string Key_User_Signature = "signature";

        //系统扩展属性存储表中的列名前缀
        public const string Key_Udf_Element_Prefix = "udfe_";
        /// <summary>
        /// Prefixing a name with udfe_ gives an extension column name, as udfe_ plus Color gives
        /// udfe_Color. Prefixing with Element_Udf_ gives a table name, as Element_Udf_ plus Note
        /// gives Element_Udf_Note.
        /// </summary>
        public const string Key_Udf_Element_Table_Prefix = "Element_Udf_";

        //应用程序级别的键名
        public const string Key_App_GlobalData = "GlobalData";
        /// <summary>
        /// Application-level keys name values shared across the application, and the session key
        /// names a value kept per session. Reading and writing must use the same key text, or the
        /// read finds nothing.
        /// </summary>
        public const string Key_App_TotalCount = "TotalCount";
        public const string Key_App_Online = "Online";

        //Session级别的键名
        public const string Key_Session_User = "User";
        #endregion

        #region 错误描述  

        //XML文件
        public const string Error_Xml_EmptyConetnt = "XML文件中的配置信息为空";

        //用户帐号
        public const string Error_User_AccountNotExist = "用户并不存在";
        /// <summary>
        /// Most messages are complete sentences to be shown as they stand. Error_MDLS_FailToConnet
        /// instead ends in a full-width colon, so it reads correctly only with an error description
        /// appended, for example the Message of a caught exception.
        /// </summary>
        public const string Error_User_AccountHasExist = "用户帐号已经存在，添加操作被终止";
        public const string Error_User_FailToSave = "用户信息无法保存,注册失败";

        //用户帐号档案升级
        public const string Error_User_FailToUpgradeForUsedReaderID = "您所指定的借书证号已经被其他用户使用，升级失败，如果是其他用户冒用您的借书证号，请及时向管理员举报。";
        /// <summary>
        /// Each upgrade refusal has its own message, so the user can tell which of the four checks
        /// rejected the request: reader ID already used, name mismatch, check code mismatch or
        /// reader ID not found.
        /// </summary>
        public const string Error_User_FailToUpgradeForUsedReaderName = "您所提供的借书证号与读者姓名不匹配，升级操作被拒绝。";
        public const string Error_User_FailToUpgradeForErrorCheckCode = "您所提供的校验码与借书证上的校验码不符，升级操作被拒绝。";
        public const string Error_User_UnvalidReaderID = "您所提供的借书证号并不存在，升级操作被拒绝。";
        public const string Error_User_FailToResetPwdForErrorTipAnswer = "您所提供的答案不正确，重置密码失败！";
        public const string Error_User_FailToResetPwdForUnableSave = "系统错误，无法将密码修改为abcd";

        //用户登录
        public const string Error_User_Locked = "用户帐号目前处于锁定状态，登录失败";
        /// <summary>
        /// Login failure is split into a locked account, an unknown account, a wrong password and a
        /// blocked IP, so the message shown names the one check that failed.
        /// </summary>
        public const string Error_User_InvalidAccount = "用户帐号不存在，登录失败";
        public const string Error_User_ErrorPassword = "密码错误，登录失败";
        public const string Error_User_IpInBlackList = "用户IP已被列入黑名单，拒绝访问！";

        //用户组关联
        public const string Error_PrivilegeGroup_SameGroupExist = "同名的用户组已经存在";
        public const string Error_PrivilegeGroup_NotExist = "标识符指定的用户组不存在";
        public const string Error_PrivilegeGroup_DeteleBuiltInGroup = "禁止删除系统内建用户组";

        //部门档案
        public const string Error_Department_SameDepartmentExist = "同名的部门已经存在";
        public const string Error_Department_NotExist = "指定的部门不存在";

        //职员档案
        public const string Error_Staff_SameStaffExist = "同名的部门已经存在";
        public const string Error_Staff_NotExist = "指定的部门不存在";
        public const string Error_Staff_HaveLibrarian = "部门中存在馆员，删除操作被终止";

        //读者档案
        public const string Error_Reader_NotExist = "条码所指定的读者信息不存在";

        //馆员
        public const string Error_Librarian_UpdateDenied = "您无权修改此馆员的信息";
        public const string Error_Librarian_DeleteDenied = "您无权注销此馆员的帐号";
        public const string Error_Librarian_InvalidUserID = "请指定馆员的用户身份再执行保存操作";
        public const string Error_Librarian_InvalidStaffID = "请指定馆员的部门再执行保存操作";
        public const string Error_Librarian_AccountHasExist = "馆员帐号已经存在，添加操作失败";
        public const string Error_Librarian_ErrorPassword = "密码错误，登录失败";
        public const string Error_Librarian_InvalidAccount = "馆员帐号不存在";
        public const string Error_Librarian_EmptyAccount = "馆员帐号不能为空";
        public const string Error_Librarian_IpOutofRange = "IP不在许可范围之类，登录失败";
        /// <summary>
        /// This message covers a two-step save in which the account is created first and its
        /// properties are updated afterwards. It reports that the first step stood while the second
        /// did not.
        /// </summary>
        public const string Error_Librarian_FailtToUpdateAfterCreate = "馆员帐号虽已创建，但修改属性失败";


        //教师
        public const string Error_Techer_InvalidUserID = "请指定老师的用户身份再执行保存操作";
        public const string Error_Teacher_InvalidInstitutionID = "请指定老师的所属机构再执行保存操作";

        //学生
        public const string Error_Student_InvalidUserID = "请指定学生的用户身份再执行保存操作";
        public const string Error_Student_InvalidInstitutionID = "请指定学生的所属班级再执行保存操作";

        //软件档案错误
        public const string Error_Software_RecordLost = "未找到ID所指定的软件记录";
        public const string Error_Software_UpdateDenied = "您无权修改该软件的信息";
        public const string Error_Software_DeleteDenied = "您无权删除该软件";

        //超链接档案错误
        public const string Error_HyperLink_RecordLost = "未找到ID所指定的超链接记录";
        public const string Error_HyperLink_UpdateDenied = "您无权修改该超链接的信息";
        public const string Error_HyperLink_DeleteDenied = "您无权修改删除该超链接";

        //文档
        public const string Error_Document_RecordLost = "未找到ID所指定的文档记录";
        public const string Error_Document_UpdateDenied = "您无权修改该文档的信息";
        public const string Error_Document_DeleteDenied = "您无权修改删除该文档";

        //页面
        public const string Error_Page_RecordLost = "未找到ID所指定的页面记录";
        public const string Error_Page_UpdateDenied = "您无权修改该页面的信息";
        public const string Error_Page_DeleteDenied = "您无权修改删除该页面";
        /// <summary>
        /// Page deletion is refused both for system pages and for pages that still have child
        /// pages, each with its own message; the menu-item messages below follow the same pattern.
        /// </summary>
        public const string Error_Page_IsSystemNode = "该页面为系统页面，禁止修改或删除";
        public const string Error_Page_HasChildPages = "该页面还有下级叶面，禁止删除";
        public const string Error_Page_SamePageExist = "库中已经存在相同的页面";

        //菜单项
        public const string Error_MenuItem_RecordLost = "未找到ID所指定的菜单项";
        public const string Error_MenuItem_UpdateDenied = "您无权修改该菜单项的信息";
        public const string Error_MenuItem_DeleteDenied = "您无权修改删除该菜单项";
        public const string Error_MenuItem_IsSystemMenuItem = "该页面为系统菜单项，禁止修改或删除";
        public const string Error_MenuItem_HasChildMenuItems = "该页面还有下级菜单项，禁止删除";
        public const string Error_MenuItem_SameMenuItemExist = "库中已经存在相同的菜单项";

        //新闻
        public const string Error_News_RecordLost = "未找到ID所指定的新闻记录";
        public const string Error_News_UpdateDenied = "您无权修改该新闻的信息";
        public const string Error_News_DeleteDenied = "您无权修改删除该新闻";

        //FAQ
        public const string Error_Faq_RecordLost = "未找到ID所指定的FAQ记录";
        public const string Error_Faq_UpdateDenied = "您无权修改该FAQ的信息";
        public const string Error_Faq_DeleteDenied = "您无权修改删除该FAQ";

        //笔记档案
        public const string Error_Note_RecordLost = "未找到ID所指定的新闻记录";
        public const string Error_Note_UpdateDenied = "您无权修改该新闻的信息";
        public const string Error_Note_DeleteDenied = "您无权修改删除该新闻";

        //数据库资源档案错误
        public const string Error_Database_RecordLost = "未找到ID所指定的数据库记录";
        public const string Error_Database_SameTitle = "同名的数据库已经存在";
        public const string Error_Database_UpdateDenied = "您无权修改该数据库的信息";
        public const string Error_Database_DeleteDenied = "您无权修改删除该数据库";

        //网络资源档案错误
        public const string Error_WebSite_RecordLost = "未找到ID所指定的网络资源记录";
        public const string Error_WebSite_SameTitle = "同名的网络资源已经存在";
        public const string Error_WebSite_UpdateDenied = "您无权修改该网络资源的信息";
        public const string Error_WebSite_DeleteDenied = "您无权修改删除该网络资源";
        
        //期刊档案错误
        public const string Error_Journal_RecordLost = "未找到ID所指定的期刊记录";
        public const string Error_Journal_UpdateDenied = "您无权修改该期刊的信息";
        public const string Error_Journal_DeleteDenied = "您无权修改删除该期刊";
        /// <summary>
        /// Duplicate tests differ by record kind: a journal counts as existing when its title and
        /// ISSN both match, and an issue when its year, volume and issue number all match.
        /// </summary>
        public const string Error_Journal_SameJournalExist = "库中已经存在刊名与ISSN相同的期刊";

        //卷期档案错误
        public const string Error_JournalIssue_RecordLost = "未找到ID所指定的期刊卷期记录";
        public const string Error_JournalIssue_UpdateDenied = "您无权修改该期刊卷期的信息";
        public const string Error_JournalIssue_DeleteDenied = "您无权修改删除该期刊卷期";
        public const string Error_JournalIssue_SameJournalExist = "库中已经存在年、卷、期均相同的期刊登到记录";
        
        //期刊论文档案错误
        public const string Error_JournalArticle_RecordLost = "未找到ID所指定的期刊论文记录";
        public const string Error_JournalArticle_UpdateDenied = "您无权修改该期刊论文的信息";
        public const string Error_JournalArticle_DeleteDenied = "您无权修改删除该期刊论文";
        public const string Error_JournalArticle_SameJournalExist = "库中已经存在相同的期刊论文";
        
        //分类档案错误
        public const string Error_Taxon_RecordLost = "未找到ID所指定的分类记录";
        public const string Error_Taxon_SameTaxonCode = "相同代码的分类已经存在";
        public const string Error_Taxon_UpdateDenied = "您无权修改该分类的信息";
        public const string Error_Taxon_DeleteDenied = "您无权修改删除该分类";

        //分类体系档案错误
        public const string Error_TaxonSpace_RecordLost = "未找到ID所指定的分类体系记录";
        public const string Error_TaxonSpace_SameTitle = "同名的分类体系已经存在";
        public const string Error_TaxonSpace_UpdateDenied = "您无权修改该分类体系的信息";
        public const string Error_TaxonSpace_DeleteDenied = "您无权修改删除该分类体系";
      
         //主题词档案错误
        public const string Error_Thesaurus_RecordLost = "未找到ID所指定的主题词记录";
        public const string Error_Thesaurus_SameItem = "相同的主题词记录已经存在";
        public const string Error_Thesaurus_UpdateDenied = "您无权修改该主题词的信息";
        public const string Error_Thesaurus_DeleteDenied = "您无权修改删除该主题词";
        /// <summary>
        /// A thesaurus term that still has narrower terms cannot be deleted, so this message is
        /// separate from the general delete-denied one above it.
        /// </summary>
        public const string Error_Thesaurus_DeleteDeniedForNT = "该主题词有下位词，禁止删除";
        
        //主题词表档案错误
        public const string Error_ThesaurusSpace_RecordLost = "未找到ID所指定的主题词表记录";
        public const string Error_ThesaurusSpace_SameTitle = "同名的主题词表已经存在";
        public const string Error_ThesaurusSpace_UpdateDenied = "您无权修改该主题词表的信息";
        public const string Error_ThesaurusSpace_DeleteDenied = "您无权修改删除该主题词表";

        //过滤器档案错误
        public const string Error_Filter_RecordLost = "未找到ID所指定的过滤器记录";
        public const string Error_Filter_SameTitle = "同名的过滤器已经存在";
        public const string Error_Filter_UpdateDenied = "您无权修改该过滤器的信息";
        public const string Error_Filter_DeleteDenied = "您无权修改删除该过滤器";

        //转换项目档案
        public const string Error_Convertor_RecordLost = "未找到ID所指定的转换项目";
        public const string Error_Convertor_SameRecord = "完全相同的转换项目已经存在";
        public const string Error_Convertor_UpdateDenied = "您无权修改该转换项目的信息";
        public const string Error_Convertor_DeleteDenied = "您无权修改删除该转换项目";

        //转换空间档案
        public const string Error_ConvertorSpace_RecordLost = "未找到ID所指定的转换空间记录";
        public const string Error_ConvertorSpace_SameTitle = "同名的转换空间已经存在";
        public const string Error_ConvertorSpace_UpdateDenied = "您无权修改该转换空间的信息";
        public const string Error_ConvertorSpace_DeleteDenied = "您无权修改删除该转换空间";



        //数据源对象组关键错误
        public const string Error_MDLS_FailToConnet = "试图连接MDLS全文检索服务器失败，错误描述：";

        //统一检索错误
        public const string Error_DSS_NoDsTaxon = "未发现指定的数据源分类";
        /// <summary>
        /// These two messages cover a missing data-source category and a duplicate data-source name
        /// within one category.
        /// </summary>
        public const string Error_DSS_SameDSInTaxon = "在指定的数据源分类中存在同名的数据源";

        //数据源对象
        public const string Error_DS_DataSourceLost = "获取指定数据源信息失败";

        //记录检索过程相关常见错误
        public const string Error_FailToFetchDetailInfoOfRecord = "获取记录的详细信息失败";
        /// <summary>
        /// Both messages describe failures after a record has been found: fetching its details, or
        /// parsing its full-text path.
        /// </summary>
        public const string Error_FailToParseFulltextPath = "全文路径解析错误";
        #endregion

        /// <summary>
        /// Inside SysInfos the name Enum refers to this nested class and not to System.Enum, so
        /// code within this file that needs the framework type must write System.Enum; from
        /// outside, it is reached as SysInfos.Enum. Each enum here has a Title_ array whose
        /// position n holds the caption for value n. That works only because every enum starts at 0
        /// and has no gaps.
        /// </summary>
        public sealed class Enum
        {
        #region 系统通用数据类型
        /// <summary>
        /// Casting a value to int gives the array index. Guest is 4, so Title_PrivilegeGroup[4] is
        /// 访客, and NULL at 0 maps to 未知.
        /// </summary>
        public enum UserPrivilegeGroup 
        { NULL = 0,  Admin = 1, PowerUser = 2, Registered = 3, Guest = 4};

        /// <summary>
        /// There are five captions for the values 0 to 4. An integer outside that range, such as a
        /// cast of 5, indexes past the end and throws IndexOutOfRangeException.
        /// </summary>
        public static string[] Title_PrivilegeGroup = new string[] {
                "未知", "超级管理员", "高级用户", "注册用户", "访客" };

        /// <summary>
        /// Admin is 0 here but 1 in UserPrivilegeGroup, so numbers from the two enums must not be
        /// mixed. A test such as level &lt;= StaffManager selects exactly the values 0, 1 and 2.
        /// </summary>
        public enum LibrariabLevel
        { Admin = 0, Director = 1, StaffManager = 2, Officer = 3, Worker = 4};

        /// <summary>
        /// Title_LibrariabLevel[(int)LibrariabLevel.Officer] is Title_LibrariabLevel[3], which
        /// reads 馆员.
        /// </summary>
        public static string[] Title_LibrariabLevel = new string[] {
                "系统管理员", "馆领导", "部门负责人", "馆员", "工人" };
#endregion

        #region 密级与用户控制枚举型（Added in 2008-11-11）
        /// <summary>
        /// The five values 0 to 4 are matched by position to the five captions in the array below.
        /// For example, value 2 gives the third caption.
        /// </summary>
        public enum SecurityLevel
        { GK = 0, NB = 1, MM = 2, JIM = 3, JM = 4 };
        public static string[] Title_SecurityLevel = new string[] 
        { "公开", "内部", "秘密", "机密", "绝密" };

        /// <summary>
        /// ToPublic is 3, so Title_FileShareDegree[3] reads 完全公开. The array has four entries, so a
        /// value of 4 or more throws IndexOutOfRangeException.
        /// </summary>
        public enum FileShareDegree
        { ToPrivate = 0, Password = 1, ToFriend = 2, ToPublic = 3};
        public static string[] Title_FileShareDegree = new string[] 
        { "拒绝共享", "密码验证", "朋友可用", "完全公开" };
        #endregion

        #region 文献提交状态
        /// <summary>
        /// There are seven states numbered 0 to 6, in the same order as the captions. Value 4
        /// (LiteratureIsOutRange) reads 文献采访失败, and 6 (RequestIsFinished) reads 文献申请已处理完毕.
        /// </summary>
        public enum ProcessState
        {
            RequestInAuditing = 0, RequestIsRefused = 1, RequestInOrderPlan = 2,
            LiteratureInOrder = 3, LiteratureIsOutRange = 4,
            LiteratureInDeal = 5, RequestIsFinished = 6
        };
        public static string[] Title_ProcessState = new string[] {
            "文献申请待审核", "文献申请被拒绝", "文献申请已被列入订购计划", "文献正在采购中", "文献采访失败",
            "文献正在加工中", "文献申请已处理完毕" };
        #endregion

        #region 论文全文对应文件枚举型（Added in 2008-11-15）
        /// <summary>
        /// Preview is 3, giving 论文预览版, and Abstract is 1, giving 论文摘要. The four values 0 to 3 match
        /// the four captions.
        /// </summary>
        public enum ThesisObjfileType
        { Fulltext = 0, Abstract = 1, Accessories = 2, Preview = 3 };
        public static string[] Title_ThesisObjfileType = new string[] {
            "论文全文", "论文摘要", "论文附件", "论文预览版" };
        #endregion 
        }

        #region 科研局字典表定义
        /// <summary>
        /// The class holds no instance members, and all use goes through its one static dictionary.
        /// </summary>
        public sealed class dict
        {
        /// <summary>
        /// Eleven short codes map to Chinese captions. The default comparer makes lookup
        /// case-sensitive, so acad finds nothing while ACAD does, and ZZ and ZZB are separate keys
        /// that need an exact match.
        /// </summary>
        public static Dictionary<string, string> segmentType = new Dictionary<string, string>()
        {
            { "ACAD", "军校"}, { "ARMY", "陆军"}, { "NAVY", "海军"}, { "AF", "空军"}, { "AP", "武警"}, 
            { "ZC", "总参"}, { "ZH", "总后"}, { "ZZ", "总政"}, { "ZZB", "总装"}, {"JB", "军办"},{"JK",  "军科"}
        };
        }
        #endregion
    }
}
