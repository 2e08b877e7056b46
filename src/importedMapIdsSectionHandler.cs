/*
 * Reads the importedMapIds configuration section into a list of ImportSourceFile entries.
 * HelpMapping uses these entries to add, under the toModule group, a map entry for the topic mapId
 * found in fromModule/filename.
 */
using System.Configuration;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace etaxHelpUtility;

public class importedMapIds
{
	/// <summary>
	/// XmlElement on the array means the item elements sit directly under importedMapIds, with no
	/// wrapper element. This differs from the other sections, which use XmlArrayItem.
	/// </summary>
	[XmlElement("item")]
	public ImportSourceFile[] fileList;
}

public class ImportSourceFile
{
	[XmlElement("fromModule")]
	public string fromModule;
	[XmlElement("toModule")]
	public string toModule;
	[XmlElement("mapId")]
	public string mapId;
	[XmlElement("filename")]
	public string filename;
}

public class ImportedMapIdsSectionHandler : IConfigurationSectionHandler
{
	public const string SECTION_NAME = "importedMapIds";
	public object Create(object parent, object configContext, XmlNode section)
	{
		string sectionXml;
		// The first importedMapIds element in the whole document is used, not only the one under
		// the section node.
		sectionXml = section.SelectSingleNode("//importedMapIds").OuterXml;
		importedMapIds impMaps = null;
		if (sectionXml != string.Empty || sectionXml != null)
		{
			XmlSerializer ser = new XmlSerializer(typeof(importedMapIds));	
			MemoryStream s = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(sectionXml));
			s.Position = 0;
			impMaps = (importedMapIds)ser.Deserialize(s);
		}
		return impMaps;
	}
}
