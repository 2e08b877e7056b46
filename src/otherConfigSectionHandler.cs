/*
 * Deserializes the otherConfig configuration section into a list of keyword queries. Each query
 * pairs an XPath expression with the name of a heading element, the two values KeywordIndex uses
 * for each query.
 */
using System.Configuration;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace etaxHelpUtility;

public class otherConfig
{
	/// <summary>
	/// The queries are read from a keywordQueries wrapper element with item children. Each item
	/// holds an XPath element and a Heading element.
	/// </summary>
	[XmlArrayItem("item")]
	public QueryItem[] keywordQueries;
}

public class QueryItem
{
	[XmlElement("XPath")]
	public string xpath;
	[XmlElement("Heading")]
	public string heading;
}

public class OtherConfigSectionHandler : IConfigurationSectionHandler
{
	public const string SECTION_NAME = "otherConfig";
	public object Create(object parent, object configContext, XmlNode section)
	{
		string sectionXml;
		// The first otherConfig element anywhere in the document is used.
		sectionXml = section.SelectSingleNode("//otherConfig").OuterXml;
		otherConfig otConfig = null;
		if (sectionXml != string.Empty || sectionXml != null)
		{
			XmlSerializer ser = new XmlSerializer(typeof(otherConfig));	
			MemoryStream s = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(sectionXml));
			s.Position = 0;
			otConfig = (otherConfig)ser.Deserialize(s);
		}
		return otConfig;
	}
}
