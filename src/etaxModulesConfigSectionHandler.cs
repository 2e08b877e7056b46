/*
 * Turns the configuration section into an etaxModules object by taking the section's XML and
 * deserializing it with XmlSerializer. The result holds three lists of module names, named client,
 * server and mts.
 */
using System.Configuration;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace etaxHelpUtility;

public class etaxModules
{
	/// <summary>
	/// Each list is read from a wrapper element with item children. For example,
	/// &lt;client&gt;&lt;item&gt;a&lt;/item&gt;&lt;item&gt;b&lt;/item&gt;&lt;/client&gt; gives {
	/// "a", "b" }.
	/// </summary>
	[XmlArrayItem("item")]
	public string[] client;
	[XmlArrayItem("item")]
	public string[] server;
	[XmlArrayItem("item")]
	public string[] mts;
}

public class EtaxModulesConfigSectionHandler : IConfigurationSectionHandler
{
	public const string SECTION_NAME = "etaxModules";
	public object Create(object parent, object configContext, XmlNode section)
	{
		string sectionXml;
		// "//" searches from the document root, so the first etaxModules element anywhere in the
		// document is used.
		sectionXml = section.SelectSingleNode("//etaxModules").OuterXml;
		etaxModules emList = null;
		if (sectionXml != string.Empty || sectionXml != null)
		{
			XmlSerializer ser = new XmlSerializer(typeof(etaxModules));	
			MemoryStream s = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(sectionXml));
			s.Position = 0;
			emList = (etaxModules)ser.Deserialize(s);
		}
		return emList;
	}
}
