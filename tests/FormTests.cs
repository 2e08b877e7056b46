/*
 * Opens the topicIDForm window on a fresh help folder that holds only ftb/family.xml, then
 * exercises its tabs by clicking buttons or by calling private handlers through reflection. Each
 * test writes the etax files it needs before clicking, so a click made before that sees no etax
 * folder and takes the failure path. Results are read back from the named list controls, flattened
 * into pipe-joined strings, and compared with the rows expected. Message boxes are closed by a
 * timer in ClickThroughMessages, so a modal box can't block the test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace etaxHelpUtility.Tests;

/// <summary>
/// Drives the "Help Utility" window (under an X display) on a help folder with the modules etax
/// and ftb. Buttons are clicked where their good path opens no message box.
/// </summary>
public class FormTests : IDisposable
{
	/// <summary>
	/// xUnit creates a new instance for each test, so every test gets its own folder.
	/// </summary>
	private readonly string work = TestFiles.NewFolder();
	private readonly string help;
	private readonly topicIDForm form;

	public FormTests()
	{
		help = work + "/Help/";
		TestFiles.Write(help + "ftb/family.xml", "<Topic xmlns=\"http://a\">\n<Heading1 topicID=\"2001\">Family</Heading1>\n</Topic>");
		// The arguments are the help folder, the module names, the map file path, and the source
		// folder that the application search in FindFiles scans.
		form = new topicIDForm(help, new[] { "etax", "ftb" }, help + "client_map.xml", work + "/Source/");
		form.Show();
	}

	public void Dispose()
	{
		// Runs after each test, closing that test's window.
		form.Close();
	}

	private T Get<T>(string name) where T : Control
	{
		// Searches nested containers such as tab pages; throws if no control has that name.
		return (T)form.Controls.Find(name, true)[0];
	}

	private void Click(string name)
	{
		Button button = Get<Button>(name);
		// PerformClick only raises Click when the button can be selected, and a button on an
		// unselected tab page can't be.
		if (button.Parent is TabPage page)
		{
			((TabControl)page.Parent).SelectedTab = page;
		}
		button.PerformClick();
	}

	// Clicks a button whose path shows message boxes, closing each one (Mono's MessageBoxForm keeps
	// its text in msgbox_text); returns their texts.
	private List<string> ClickThroughMessages(string name)
	{
		List<string> shown = new List<string>();
		// A Windows Forms timer ticks on the UI thread inside the modal box's message loop, so it
		// can close the box while PerformClick is still waiting.
		Timer closer = new Timer { Interval = 100 };
		closer.Tick += (sender, e) =>
		{
			// Copied first, because closing a form changes OpenForms while it is being enumerated.
			foreach (Form open in new ArrayList(Application.OpenForms))
			{
				if (open.Modal)
				{
					shown.Add((string)open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(open));
					open.Close();
				}
			}
		};
		closer.Start();
		try
		{
			Click(name);
		}
		finally
		{
			// Stopped in finally, so a throwing click leaves no timer running into later code.
			closer.Stop();
		}
		return shown;
	}

	private object Call(string method, params object[] args)
	{
		// Finds a private instance method by name; anything it throws arrives wrapped in
		// TargetInvocationException.
		return typeof(topicIDForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
	}

	private List<string> MiscRows()
	{
		List<string> rows = new List<string>();
		foreach (ListViewItem item in Get<ListView>("ui_lsv_miscResults").Items)
		{
			List<string> cells = new List<string>();
			foreach (ListViewItem.ListViewSubItem cell in item.SubItems)
			{
				cells.Add(cell.Text);
			}
			// Cells are joined with '|' in column order, the form used by expected rows.
			rows.Add(string.Join("|", cells));
		}
		return rows;
	}

	[Fact]
	public void GetMapIdsFillsGapsAndBoxesTakeNumbersOnly()
	{
		// Without the etax folder no map can be built, and the list stays empty.
		Get<TextBox>("textBox1").Text = "1";
		Get<TextBox>("textBox2").Text = "3";
		Click("button1");
		Assert.Empty(Get<ListBox>("listBox1").Items);

		// Box 1 is the first ID and box 2 the count: with 1, 2 and 5 taken, the three free IDs
		// from 1 are 3, 4 and 6.
		TestFiles.Write(help + "etax/a.xml", "<Topic><Heading1 topicID=\"1\"/><Para topicID=\"2\"/><Para topicID=\"5\"/></Topic>");
		Get<TextBox>("textBox1").Text = "1";
		Get<TextBox>("textBox2").Text = "3";
		Click("button1");
		Assert.Equal(new object[] { "3", "4", "6" }, new ArrayList(Get<ListBox>("listBox1").Items).ToArray());
		// Both boxes hold numbers, so the numbers-only check lets them pass.
		Assert.True(form.ValidateChildren());
	}

	private void WriteInvalidTopicId()
	{
		// topicID "intro" is not a number, which makes it the invalid ID the search finds.
		TestFiles.Write(help + "etax/a.xml", "<Topic xmlns=\"http://a\">\n<Heading1 topicID=\"intro\">Intro</Heading1>\n</Topic>");
		TestFiles.Write(help + "etax/b.xml", "<Topic xmlns=\"http://a\">\n<Heading1 topicID=\"5\">B</Heading1>\n"
			+ "<Para link=\"intro\">see</Para>\n<Hyperlink link=\"a.xml#intro\">intro</Hyperlink>\n</Topic>");
		// 0x3E9 is hex for 1001, which becomes the old map ID; the extra spaces test the parsing
		// of the define.
		TestFiles.Write(help + "etax.hh", "#define other 7\n#define intro   0x3E9\n");
		// Creates an empty contents file for each of these names, then replaces etax's with one
		// that links to intro.
		foreach (string toc in new[] { "etax", "cgt", "mts", "bb", "ftb" })
		{
			TestFiles.Write(help + toc + "_contents.xml", "<Contents/>");
		}
		TestFiles.Write(help + "etax_contents.xml", "<Contents>\n<Page><P-Title>Intro</P-Title><P-Link>intro</P-Link></Page>\n</Contents>");
		// 5 is entered and b.xml already uses 5, so the next free ID shown is 6.
		Get<TextBox>("textBox1").Text = "5";
		Click("ui_btn_searchInvalidTopicID");
	}

	[Fact]
	public void SearchInvalidTopicIdFindsFileOldAndNextIdAndReferences()
	{
		// Without the etax folder the check fails, and says why.
		List<string> shown = ClickThroughMessages("ui_btn_searchInvalidTopicID");
		Assert.Single(shown);
		Assert.Contains("etax", shown[0]);

		WriteInvalidTopicId();
		Assert.Equal("a.xml", Get<TextBox>("txt_fileResult").Text);
		Assert.Equal("intro", Get<TextBox>("txt_topicIDResult").Text);
		Assert.Equal("1001", Get<TextBox>("txt_oldMapID").Text);
		Assert.True(Get<RadioButton>("rad_oldMapID").Checked);
		Assert.Equal("6", Get<TextBox>("txt_nextMapID").Text);
		List<string> found = new List<string>();
		foreach (string item in Get<CheckedListBox>("cLB_results").Items)
		{
			found.Add(item);
		}
		// Sorted, so the check doesn't depend on the order in which files are searched.
		found.Sort();
		// Each item gives file, 1-based line number and the matched text, then a tab and the whole
		// line.
		Assert.Equal(new[] {
			"a.xml 2 topicID=\"intro\"\t<Heading1 topicID=\"intro\">Intro</Heading1>",
			"b.xml 3 link=\"intro\"\t<Para link=\"intro\">see</Para>",
			"b.xml 4 #intro\"\t<Hyperlink link=\"a.xml#intro\">intro</Hyperlink>",
			"etax_contents.xml 2 >intro<\t<Page><P-Title>Intro</P-Title><P-Link>intro</P-Link></Page>" }, found);
	}

	[Fact]
	public void ReplaceSelectedRewritesCheckedLines()
	{
		WriteInvalidTopicId();
		CheckedListBox results = Get<CheckedListBox>("cLB_results");
		for (int i = 0; i < results.Items.Count; i++)
		{
			// Checks every result except the Hyperlink in b.xml, which must stay unchanged.
			results.SetItemChecked(i, !((string)results.Items[i]).StartsWith("b.xml 4"));
		}
		Click("button3");
		// In its own file the ID becomes 1001, a link from b.xml becomes ../etax/a.xml#1001, and
		// the contents link becomes etax/a.xml#1001.
		Assert.Equal("<Heading1 topicID=\"1001\">Intro</Heading1>", File.ReadAllLines(help + "etax/a.xml")[1]);
		Assert.Equal(new[] { "<Para link=\"../etax/a.xml#1001\">see</Para>", "<Hyperlink link=\"a.xml#intro\">intro</Hyperlink>" },
			new ArraySegment<string>(File.ReadAllLines(help + "etax/b.xml"), 2, 2));
		Assert.Equal("<Page><P-Title>Intro</P-Title><P-Link>etax/a.xml#1001</P-Link></Page>", File.ReadAllLines(help + "etax_contents.xml")[1]);
	}

	[Fact]
	public void ConvertTocNestsBooksAndPagesByLevel()
	{
		// The leading number is the nesting level and '=' splits title from link; an entry with no
		// link becomes a book, and all of them go under a root book titled "xxxxx Help".
		TestFiles.Write(help + "contents.cnt", ":Base help.hlp\n1 Tax\n2 Intro=intro.htm\n2 Income\n3 Wages=wages.htm\n1 Other=other.htm\n");
		Click("btnTocConvert");
		XmlDocument toc = new XmlDocument();
		toc.Load(help + "contents.xml");
		XmlNode tax = toc.SelectSingleNode("/Contents/Book[B-Title='xxxxx Help']/Book[B-Title='Tax']");
		Assert.Equal("intro.htm", tax.SelectSingleNode("Page[P-Title='Intro']/P-Link").InnerText);
		Assert.Equal("wages.htm", tax.SelectSingleNode("Book[B-Title='Income']/Page[P-Title='Wages']/P-Link").InnerText);
		Assert.Equal("other.htm", toc.SelectSingleNode("/Contents/Book/Page[P-Title='Other']/P-Link").InnerText);
	}

	[Fact]
	public void FindDuplicateTopicIdsListsTheOtherFilesLine()
	{
		// The button asks with a message box for each module, so its method for one file is called.
		TestFiles.Write(help + "etax/a.xml", "<Topic>\n<Heading1 topicID=\"7\">A</Heading1>\n<Para topicID=\"8\"/>\n</Topic>");
		TestFiles.Write(help + "etax/c.xml", "<Topic>\n<Heading1 topicID=\"9\">C</Heading1>\n<Para topicID=\"7\"/>\n</Topic>");
		Call("findTopicIDs", new FileInfo(help + "etax/a.xml"), "etax");
		Assert.Equal(new[] { "c.xml|3|<Para topicID=\"7\"/>" }, MiscRows());
	}

	private List<string> LinkTest(string button)
	{
		// One case per line, numbered from 1, so each row's line number names its case.
		TestFiles.Write(help + "etax/links.xml", string.Join("\n", new[] {
			"<Topic xmlns=\"http://a\">",
			"<Heading1 topicID=\"10\">Links</Heading1>",
			"<Hyperlink>nothing</Hyperlink>",
			"<Para link=\"\">empty</Para>",
			"<Hyperlink link=\"missing.pdf\">pdf</Hyperlink>",
			"<Para link=\"guide.pdf\">pdf</Para>",
			"<Para link=\"a b\">space</Para>",
			"<Para link=\"http://x.org\">web</Para>",
			"<Hyperlink link=\"http://x.org\">web</Hyperlink>",
			"<Hyperlink link=\"www.x.org\">www</Hyperlink>",
			"<Para link=\"www.x.org\">www</Para>",
			"<Image link=\"pic.gif\"/>",
			"<Para link=\"intro#x\">hash</Para>",
			"<Para link=\"99\">id</Para>",
			"<Para link=\"10\">id</Para>",
			"<Para link=\"other.xml#10\">file</Para>",
			"<Para link=\"links.xml#nope\">anchor</Para>",
			"<Para link=\"links.xml#10\">ok</Para>",
			"</Topic>" }));
		Click(button);
		return MiscRows();
	}

	private static readonly string[] BothTestsRows = {
		"links.xml|3|Hyperlink|No link defined|nothing",
		"links.xml|4|Para|No link defined|empty",
		"links.xml|5|Hyperlink|PDF reference not found!|missing.pdf",
		"links.xml|6|Para|PDF reference defined here!|guide.pdf",
		"links.xml|7|Para|White space present|a b",
		"links.xml|8|Para|Target should not be online|http://x.org",
		"links.xml|10|Hyperlink|External link does not start with http://|www.x.org",
		"links.xml|11|Para|Should not be an online target|www.x.org",
		"links.xml|12|Image|Image not found|pic.gif" };

	[Fact]
	public void PreConversionLinkTestRowsEachRule()
	{
		// Without the etax folder no map can be built, and the test says so instead of running.
		List<string> shown = ClickThroughMessages("ui_btn_preConvLinkTest");
		Assert.Single(shown);
		Assert.StartsWith("LinkTest error\n", shown[0]);

		// Before conversion any '#' is flagged, and a bare number must be an existing topicID: 99
		// fails, 10 passes.
		List<string> expected = new List<string>(BothTestsRows);
		expected.AddRange(new[] {
			"links.xml|13|Para|Invalid character found: '#'|intro#x",
			"links.xml|14|Para|No target topicID defined|99",
			"links.xml|16|Para|Invalid character found: '#'|other.xml#10",
			"links.xml|17|Para|Invalid character found: '#'|links.xml#nope",
			"links.xml|18|Para|Invalid character found: '#'|links.xml#10" });
		Assert.Equal(expected, LinkTest("ui_btn_preConvLinkTest"));
	}

	[Fact]
	public void PostConversionLinkTestRowsEachRule()
	{
		List<string> expected = new List<string>(BothTestsRows);
		expected.AddRange(new[] {
			"links.xml|16|Para|Target file does not exist|other.xml#10",
			"links.xml|17|Para|No such anchor in target file|links.xml#nope" });
		Assert.Equal(expected, LinkTest("ui_btn_postConvLinkTest"));
	}

	private List<string> FindFiles()
	{
		TestFiles.Write(help + "etax/a.xml", "<Topic><Heading1 topicID=\"1001\">A</Heading1></Topic>");
		TestFiles.Write(help + "etax/b.xml", "<Topic><Heading1 topicID=\"1002\">B</Heading1><Para link=\"a.xml#1001\"/></Topic>");
		TestFiles.Write(help + "contents.xml", "<Contents><Page><P-Title>A</P-Title><P-Link>etax/a.xml</P-Link></Page></Contents>");
		// HelpKeyword J1001 names topic 1001, the one in a.xml.
		TestFiles.Write(work + "/Source/Forms/Main.dfm", "  HelpKeyword = 'J1001;'");
		// Writes client_map.xml for this folder before the search runs.
		new HelpMapping(help, new[] { "etax", "ftb" }, help + "client_map.xml");
		Get<CheckBox>("cbSearchTOC").Checked = true;
		Get<CheckBox>("cbSearchContent").Checked = true;
		Get<CheckBox>("cbSearchApp").Checked = true;
		Click("btnFindFiles");
		List<string> rows = new List<string>();
		foreach (ListViewItem item in Get<ListView>("ui_lsv_fileusage").Items)
		{
			// Row holds the three found flags, the file name, and the tooltip listing the files
			// that reference it.
			rows.Add(item.SubItems[0].Text + "|" + item.SubItems[1].Text + "|" + item.SubItems[2].Text + "|" + item.SubItems[3].Text + "|" + item.ToolTipText);
		}
		return rows;
	}

	[Fact]
	public void FindFilesReportsEachKindOfUse()
	{
		List<string> rows = FindFiles();
		rows.Sort();
		// Each referrer in the tooltip ends with CRLF, the contents file being shown as "Table of
		// Contents".
		Assert.Equal(new[] {
			"False|False|False|etax/b.xml|",
			"False|False|False|ftb/family.xml|",
			"True|True|True|etax/a.xml|Table of Contents\r\n" + Path.GetFullPath(help + "etax/b.xml") + "\r\n"
				+ Path.GetFullPath(work + "/Source/Forms/Main.dfm") + "\r\n" }, rows);
	}

	[Fact]
	public void FileUsageSortsByClickedColumnAndSavesCsv()
	{
		FindFiles();
		ListView list = Get<ListView>("ui_lsv_fileusage");
		// Column 3 holds file names; compared as strings and sorted descending, they give
		// ftb/family.xml, etax/b.xml, etax/a.xml.
		Call("ui_lsv_fileusage_ColumnClick", list, new ColumnClickEventArgs(3));
		Assert.Equal(SortOrder.Descending, list.Sorting);
		Assert.Equal(new[] { "ftb/family.xml", "etax/b.xml", "etax/a.xml" },
			new[] { list.Items[0].SubItems[3].Text, list.Items[1].SubItems[3].Text, list.Items[2].SubItems[3].Text });
		Call("ui_lsv_fileusage_ColumnClick", list, new ColumnClickEventArgs(0));
		// Column 0 holds "True" or "False"; descending puts "True" first, so a.xml leads.
		Assert.Equal(SortOrder.Descending, list.Sorting);
		Assert.Equal("etax/a.xml", list.Items[0].SubItems[3].Text);

		string current = Environment.CurrentDirectory;
		// The working directory is process-wide, so it is pointed at work for the save and
		// restored in finally.
		Environment.CurrentDirectory = work;
		try
		{
			Click("btnSaveToCSV");
		}
		finally
		{
			Environment.CurrentDirectory = current;
		}
		// The form saves to C:\FileUsageOutput.csv: on Linux, a file of that name in the working folder.
		string[] csv = File.ReadAllLines(Path.Combine(work, "C:\\FileUsageOutput.csv"));
		Assert.Equal("Ref in TOC, Ref in Content Files, Ref in Application, File Name, Referencing Files", csv[0]);
		// Cells are joined with ", ", and the tooltip's line breaks become '|'.
		Assert.Equal("True, True, True, etax/a.xml, Table of Contents|" + Path.GetFullPath(help + "etax/b.xml") + "|"
			+ Path.GetFullPath(work + "/Source/Forms/Main.dfm") + "|", csv[1]);
	}
}
