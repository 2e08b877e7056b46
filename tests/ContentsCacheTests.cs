using System.IO;
using Xunit;

namespace etaxHelpUtility.Tests;

public class ContentsCacheTests
{
	[Fact]
	public void CacheHoldsPathFromNearestBookBackToRoot()
	{
		string dir = TestFiles.NewFolder();
		TestFiles.Write(dir + "/contents.xml",
			"<Contents><Book><B-Title>Tax</B-Title>"
			+ "<Page><P-Title>Intro</P-Title><P-Link>etax/intro.xml</P-Link></Page>"
			+ "<Book><B-Title>Income</B-Title>"
			+ "<Page><P-Title>Wages</P-Title><P-Link>etax/wages.xml#pay</P-Link></Page>"
			+ "</Book></Book></Contents>");

		new ContentsCacheBuilder(dir + "/content_cache.js", dir + "/contents.xml");

		string[] lines = File.ReadAllLines(dir + "/content_cache.js");
		Assert.Equal("var contentCache = new Array()", lines[0]);
		Assert.Contains("contentCache[\"etax/intro.xml\"][\"\"]=new Array(null,new Array(\"Tax\"))", lines);
		Assert.Contains("contentCache[\"etax/wages.xml\"][\"pay\"]=new Array(null,new Array(\"Income\",\"Tax\"))", lines);
	}
}
