/*
 * Numeric codes used across the program for data source kinds, field value types, index kinds,
 * server states and the ways attached object files are fetched; every member has an explicit
 * value.
 */
namespace CalvaZa.Common
{
	public sealed class EnumParameter
    {
		public enum Enum_DataType
        {
			MsSql=0,
			ODBC=1,
			Oracle=2,
			Kbase=3,
			Domino=4,
			Trs=5,
			FormattedText=6,
			Cgrs=7
		}

		public enum Enum_UniDataType
        {
			tString=0,
			tText=1,
			tNUmeric=2,
			tBool=3,
			tDateTime=4,
			tElse=5
		}

		public enum Enum_UniIndexType
        {
			None=0,
			Normal=1,
			Fulltext=2,
			Combo=3
		}
		
		public enum Enum_ServerTag
        {
			Servering=0,
			Indexing=1,
			Pausing=2
		}

		public enum Enum_ObjfileFetchMode
        {
			None=0,
			LocalFile=1,
			WebFile=2,
			LocalFilePath=3,
			WebFileURL=4
        }

		public enum Enum_MadlObjfileContent
        {
			innerFile = 0,
			outterLink = 1
		}
	}
}
