/*
 * Reads and writes XML attribute values using defaults instead of exceptions. A missing attribute
 * reads as an empty string or as "0", and setting an attribute creates it when it is absent.
 */
using System;
using System.Xml;

namespace CalvaZa.Common
{
	public sealed class StringXML
	{
		public static string sfXMLValue(XmlAttribute obj)
		{
			try
			{
				if(obj==null) return "";
				else return obj.Value;
			}
			catch(System.Exception)
			{
				return "";
			}
		}

		public static string sfXMLValueInt(XmlAttribute obj)
		{
			try
			{
				// Returns the attribute text as it stands, without checking that it is numeric;
				// only a missing attribute gives "0".
				if(obj==null) return "0";
				else return obj.Value;
			}
			catch(System.Exception)
			{
				return "0";
			}
		}
		/// <summary>
		/// 功能描述：设置 Node 的 属性值
		/// </summary>
		public static bool sfSetXMLNodeAttribute(XmlNode obj,string Attribute,string Value)
		{
			try
			{
				if(obj==null) return false;
				// New attributes are created through the node's OwnerDocument, so the node must
				// belong to a document.
				if(obj.Attributes[Attribute]==null)
				{	
					XmlAttribute xmlattr_Atrr;
					xmlattr_Atrr=obj.OwnerDocument.CreateAttribute(Attribute);
					xmlattr_Atrr.Value=Value;
					obj.Attributes.Append(xmlattr_Atrr);
					return true;
				}
				obj.Attributes[Attribute].Value=Value;
				return true;
			}
			catch(System.Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// 功能描述：判断 Node 是否有该属性
		/// </summary>
		public static bool sfGetXMLNodeAttribute(XmlNode obj,string Attribute)
		{
			// Reports only whether the attribute exists, not its value.
			try
			{
				if(obj==null) return false;
				if(obj.Attributes[Attribute]==null)
				{	
					return false;
				}
				return true;
			}
			catch(System.Exception)
			{
				return false;
			}
		}
	}
}
