/*
 * Lays out one help folder through BuildFixture, runs the program's build mode on it, and checks
 * the files that run writes into the folder: per-module search files and indexes, the keyword
 * index, the map file, the navigator page and the contents cache. xUnit creates the fixture once
 * for the class and passes it to each test's constructor. Every test therefore reads the same
 * generated output, and none of them writes to the folder.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

namespace etaxHelpUtility.Tests;

/// <summary>
/// Lays out a help folder for the shipped config (client modules etax and ftb, etax/shared.xml
/// imported into ftb) and runs the exe in build mode once.
/// </summary>
public class BuildFixture
{
	/// <summary>
	/// Ends with a slash, so tests append relative file names to it directly.
	/// </summary>
	public readonly string Help;
	/// <summary>
	/// Standard output followed by standard error of the build run; RunBuild has already asserted
	/// exit code 0.
	/// </summary>
	public readonly string Output;

	public BuildFixture()
	{
		string work = TestFiles.NewFolder();
		// The work folder is the build's working directory, and the shipped config finds Help
		// relative to it.
		Help = work + "/Help/";
		// tax>income files income under tax; wages is given twice for this one topic, with pay
		// after it; the Reference names gst, whose text in reference.xml is searched as if it were
		// on this page.
		TestFiles.Write(Help + "etax/intro.xml", "<Topic xmlns=\"http://a\">\n<Section>\n"
			+ "<Heading1 topicID=\"1001\">Income tax</Heading1>\n"
			+ "<Keywords><Keyword>tax>income</Keyword><Keyword>wages</Keyword><Keyword>wages</Keyword><Keyword>pay</Keyword></Keywords>\n"
			+ "<Para>Wages are income.</Para><Reference><gst/></Reference>\n</Section>\n</Topic>");
		// Its heading and subheading are joined as "Shared - Common part" in searchfiles.js, and
		// its wages keyword gives the second entry under wages.
		TestFiles.Write(Help + "etax/shared.xml", "<Topic xmlns=\"http://a\">\n<Section>\n"
			+ "<Heading1 topicID=\"1002\">Shared</Heading1><SubHeading1>Common part</SubHeading1>\n"
			+ "<Keywords><Keyword>wages</Keyword></Keywords>\n</Section>\n</Topic>");
		// tax>benefit puts a second keyword under tax, this time from the ftb module.
		TestFiles.Write(Help + "ftb/family.xml", "<Topic xmlns=\"http://a\">\n<Section>\n"
			+ "<Heading1 topicID=\"2001\">Family benefit</Heading1>\n"
			+ "<Keywords><Keyword>tax>benefit</Keyword></Keywords>\n</Section>\n</Topic>");
		TestFiles.Write(Help + "reference.xml", "<References><gst>Goods and services</gst></References>");
		// Tax is the only root book, with Family and Rates nested under it; the Rates title holds
		// quotes and a backslash to test escaping.
		TestFiles.Write(Help + "contents.xml", "<Contents><Book><B-Title>Tax</B-Title>"
			+ "<Page><P-Title>Intro</P-Title><P-Link>etax/intro.xml</P-Link></Page>"
			+ "<Book><B-Title>Family</B-Title><Page><P-Title>Family</P-Title><P-Link>ftb/family.xml#2001</P-Link></Page></Book>"
			+ "<Book><B-Title>Rates \"A\\B\"</B-Title><Page><P-Title>Rates</P-Title><P-Link>etax/rates.xml</P-Link></Page></Book>"
			+ "</Book></Contents>");
		Output = StartTests.RunBuild(work);
	}
}

public class BuildTests : IClassFixture<BuildFixture>
{
	private readonly string help;

	public BuildTests(BuildFixture build)
	{
		help = build.Help;
		// Empty output means the build printed no complaint; checked here, so every test fails if
		// it did.
		Assert.Equal("", build.Output);
	}

	[Fact]
	public void SearchFilesAndIndexPerModule()
	{
		string[] files = File.ReadAllLines(help + "etax/searchfiles.js");
		Assert.Equal("filesArray[\"etax\"] = new Array;", files[0]);
		// Pages are numbered from 1 in the order the folder lists them.
		int intro = Array.FindIndex(files, line => line.EndsWith("new Array(\"intro.xml\", \"Income tax\")"));
		Assert.Equal("filesArray[\"etax\"][" + intro + "]=new Array(\"intro.xml\", \"Income tax\")", files[intro]);
		Assert.Contains(files, line => line.EndsWith("new Array(\"shared.xml\", \"Shared - Common part\")"));

		string index = File.ReadAllText(help + "etax/searchindex.js");
		Assert.StartsWith("indexArray[\"etax\"]=new Array();", index);
		// No word sorts before "a", so no misc array is opened and none is closed.
		Assert.StartsWith("indexArray[\"etax\"][\"a\"]=new Array([", File.ReadAllLines(help + "etax/searchindex.js")[1]);
		// The gst reference text is indexed under its first letter and points at intro's page
		// number.
		Assert.Contains("indexArray[\"etax\"][\"g\"]=new Array([\"Goods\",[" + intro + "]]);", index);
		Assert.Contains("[\"Wages\",[" + intro + "]]", index);
		// Each module folder gets its own index.
		Assert.True(File.Exists(help + "ftb/searchindex.js"));
	}

	[Fact]
	public void KeywordIndexNestsAndGathersKeywords()
	{
		XmlDocument index = new XmlDocument();
		index.Load(help + "Client_index.xml");
		XmlNode tax = index.SelectSingleNode("/Keywords/keyword[name='tax']");
		// Links use backslashes, giving module folder, file, '#' and topicID; benefit comes from
		// ftb yet sits under the same tax keyword.
		Assert.Equal(@"ftb\family.xml#2001", tax.SelectSingleNode("keyword[name='benefit']/entry/link").InnerText);
		Assert.Equal("Income tax", tax.SelectSingleNode("keyword[name='income']/entry/topicName").InnerText);
		XmlNodeList wages = index.SelectNodes("/Keywords/keyword[name='wages']/entry/link");
		// Entries are a SortedList keyed by link, so etax\intro.xml sorts before etax\shared.xml.
		Assert.Equal(2, wages.Count);
		Assert.Equal(@"etax\intro.xml#1001", wages[0].InnerText);
		Assert.Equal(@"etax\shared.xml#1002", wages[1].InnerText);
		// A keyword repeated for one topic is filed once, and the keywords after it are kept.
		Assert.Equal(@"etax\intro.xml#1001", index.SelectSingleNode("/Keywords/keyword[name='pay']/entry/link").InnerText);
	}

	[Fact]
	public void MapFileListsImportedIdUnderItsTargetModule()
	{
		XmlDocument map = new XmlDocument();
		map.Load(help + "client_map.xml");
		// Map URLs use forward slashes; 1002 is listed under ftb because shared.xml is imported
		// there.
		Assert.Equal("etax/shared.xml#1002", map.SelectSingleNode("/mapping/module[@module='ftb']/map[@id='1002']/@url").Value);
		Assert.Equal("ftb/family.xml#2001", map.SelectSingleNode("/mapping/module[@module='ftb']/map[@id='2001']/@url").Value);
		// etax lists its own two IDs, 1001 and 1002.
		Assert.Equal(2, map.SelectNodes("/mapping/module[@module='etax']/map").Count);
	}

	[Fact]
	public void NavigatorPageNamesFilesAndRootBooksOnly()
	{
		string page = File.ReadAllText(help + "client_nav.html");
		// Client_index.xml comes from the enum member Client.
		Assert.Contains("indexSourceFile = \"Client_index.xml\";", page);
		Assert.Contains("contentsSourceFile = \"contents.xml\";", page);
		Assert.Contains("<script type=\"text/javascript\" src=\"content_cache.js\"></script>", page);
		Assert.Contains("includejs('ftb/searchindex.js')", page);
		Assert.Contains("<abbr title=\"Tax\">Tax</abbr>", page);
		// The Index tab's panel holds the keyword index.
		Assert.Contains("<div id=\"index\"", page);
		Assert.Contains("href=\"etax\\intro.xml#1001\"><abbr title=\"pay\">", page);
		// Only root books are drawn, so the nested Family book and its page appear nowhere on the
		// page.
		Assert.DoesNotContain("Family", page);
	}

	[Fact]
	public void ContentsCacheHoldsPathFromNearestBookBackToRoot()
	{
		string[] lines = File.ReadAllLines(help + "content_cache.js");
		Assert.Equal("var contentCache = new Array()", lines[0]);
		// The cache is keyed by file and then by anchor; a P-Link without '#' gives the empty
		// anchor, and the array runs from the nearest book up to the root.
		Assert.Contains("contentCache[\"etax/intro.xml\"][\"\"]=new Array(null,new Array(\"Tax\"))", lines);
		Assert.Contains("contentCache[\"ftb/family.xml\"][\"2001\"]=new Array(null,new Array(\"Family\",\"Tax\"))", lines);
		// Quotes and backslashes in a title are escaped within the script's strings.
		Assert.Contains("contentCache[\"etax/rates.xml\"][\"\"]=new Array(null,new Array(\"Rates \\\"A\\\\B\\\"\",\"Tax\"))", lines);
	}
}
