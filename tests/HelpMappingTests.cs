using System.IO;
using System.Xml;
using Xunit;

namespace etaxHelpUtility.Tests;

public class HelpMappingTests
{
	[Fact]
	public void MapFileListsEveryTopicIdAndNextIdsFillGapsFirst()
	{
		string help = TestFiles.NewFolder() + "/";
		TestFiles.Write(help + "etax/a.xml", "<Topic><Heading1 topicID=\"1\">A</Heading1><Para topicID=\"2\"/></Topic>");
		TestFiles.Write(help + "ftb/b.xml", "<Topic><Heading1 topicID=\"5\">B</Heading1></Topic>");
		string mapFile = help + "map.xml";

		HelpMapping mapping = new HelpMapping(help, new[] { "etax", "ftb" }, mapFile);

		XmlDocument map = new XmlDocument();
		map.Load(mapFile);
		Assert.Equal("etax/a.xml#2", map.SelectSingleNode("/mapping/module[@module='etax']/map[@id='2']/@url").Value);
		Assert.Equal("ftb/b.xml#5", map.SelectSingleNode("/mapping/module[@module='ftb']/map[@id='5']/@url").Value);
		Assert.Equal(new[] { 3, 4, 6 }, mapping.getNextMapIDs(1, 3));
		Assert.Equal(new[] { 6, 7 }, mapping.getNextMapIDs(5, 2));
	}
}
