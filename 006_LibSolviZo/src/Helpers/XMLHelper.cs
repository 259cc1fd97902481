using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using LibSolviZo.Models;

namespace LibSolviZo.Helpers
{
	internal static class XMLHelper
	{
		/// <summary>
		/// Load an xml document from a file
		/// </summary>
		public static XmlDocument LoadXmlFile(String sFile)
		{
			var doc = new XmlDocument();
			// With no resolver, external entities and DTDs referenced by the file are not fetched.
			doc.XmlResolver = null;
			try
			{
				var sr = File.OpenText(sFile);
				doc.Load(sr);
				return doc;
			}
			catch
			{
				// Any read or parse failure gives null, so callers must check the result.
				return null;
			}
		}

		/// <summary>
		/// Get nodes from xml file using basepath
		/// </summary>
		public static XmlNodeList GetXmlNodes(XmlNode rootnode, string basepath)
		{
			return rootnode.SelectNodes(basepath);
		}

		/// <summary>
		/// Get a given node from xml file identified by basepath
		/// Node should be the only one satisfying the path
		/// </summary>
		public static XmlNode GetXmlNode(XmlDocument doc, string basepath, string aSearchAtt, long iSearchValue)
		{
			System.Xml.XmlNodeList nodes = doc.SelectNodes(basepath);
			foreach (XmlNode node in nodes)
			{
				// A node without this attribute throws NullReferenceException; a value that is
				// neither decimal nor hex never matches.
				var iVal = Convertor.ConvertStringToInt(node.Attributes[aSearchAtt].Value);
				var iAttVal = iVal == null ? (long?)null : (long?)iVal;
				// The first matching node is returned, so later duplicates are never seen.
				if (iAttVal == iSearchValue)
				{
					return node;
				}
			}
			return null;
		}

		/// <summary>
		/// Get a given node from xml file identified by basepath and id tag
		/// Node should be the only one satisfying the path
		/// </summary>
		public static XmlNode GetXmlNode(XmlNode rootnode, string basepath, string aSearchAtt, long iSearchValue)
		{
			System.Xml.XmlNodeList nodes = rootnode.SelectNodes(basepath);
			foreach (XmlNode node in nodes)
			{
				var iVal = Convertor.ConvertStringToInt(node.Attributes[aSearchAtt].Value);
				var iAttVal = iVal == null ? (long?)null : (long?)iVal;
				if (iAttVal == iSearchValue)
				{
					return node;
				}
			}
			return null;
		}

		public static T GetAttributeValue<T>(XmlNode node, string sAttName)
		{
			var ci = new System.Globalization.CultureInfo("en-EN");
			// Converted with a fixed culture, so a decimal point is read the same on every
			// machine; a missing attribute throws.
			return (T)Convert.ChangeType(node.Attributes[sAttName].Value, typeof(T), ci);
		}

		public static XmlNode GetRegisterXmlNode(int aIdReg, XmlDocument aDictionary)
		{
			System.Xml.XmlNodeList nodeRegs = aDictionary.SelectNodes("/dictionary/registers_definition/register");
			foreach (System.Xml.XmlNode xmlReg in nodeRegs)
			{
				if (System.Convert.ToInt32(xmlReg.Attributes["id"].Value) == aIdReg)
					return xmlReg;
			}
			return null;
		}

		public static List<ConfigEnumValue> ParseValueEnum<T>(XmlNode aEnum)
		{
			List<ConfigEnumValue> res = new List<ConfigEnumValue>();
			foreach (XmlNode node in aEnum.SelectNodes("value"))
			{
				// Values named "reserved" are left out of the list.
				if (node.Attributes["name"].Value != "reserved")
				{
					ConfigEnumValue value = new ConfigEnumValue();

					value.tag = node.Attributes["tag"].Value;
					// The inner text must be a decimal integer, since hex is not accepted here.
					value.val = Convert.ToInt32(node.InnerText);

					// Both branches set the same name string; T has no effect on the result.
					if (typeof(T) == typeof(string))
						value.name = node.Attributes["name"].Value;
					else
						value.name = Convert.ToString(node.Attributes["name"].Value);

					res.Add(value);
				}
			}
			return res;
		}
    }
}
