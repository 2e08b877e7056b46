/*
 * A Windows Forms tool that checks and edits XML help source files kept in module folders under
 * sourcePath, using the map file at mapFilePath and the per-module .hh files beside it. On the
 * Find & Replace tab, a map check that fails on a topicID fills in that topicID, its file and
 * candidate map IDs. It then lists matching references from the module's XML files and the
 * *_contents.xml files, and Replace Selected rewrites each checked line in place. The
 * Miscellaneous tab converts contents.cnt to XML, reports topicIDs repeated across files and runs
 * pre- or post-conversion link tests, all writing rows through writeMiscResults into one shared
 * list view. Replace depends on the values the search leaves in txt_topicIDResult, txt_fileResult
 * and lbl_module, so a search must run first.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Text;
using Microsoft.Win32;
using System.Globalization;


namespace etaxHelpUtility
{

	public class topicIDForm : System.Windows.Forms.Form
	{
		#region Local variables

		/// <summary>
		/// Root of the help source. It is joined both with "/" + module and directly with names
		/// such as "contents.xml" or "temp.xml", so those direct joins expect it to end with a
		/// separator; for example "C:\help\" gives "C:\help\contents.xml".
		/// </summary>
		private string sourcePath;
		/// <summary>
		/// Module folder names under sourcePath; each folder's *.xml files are scanned by the
		/// duplicate search and the link tests.
		/// </summary>
		private string[] modules;
		/// <summary>
		/// Map XML read by isTopicIDValid; its directory also holds one "&lt;module&gt;.hh" file
		/// per module, read by returnOldMapID.
		/// </summary>
		private string mapFilePath;
		/// <summary>
		/// Only passed on to FileUsageReport for the application search.
		/// </summary>
		private string etaxSourcePath;
		private System.Windows.Forms.CheckedListBox cLB_results;
		private System.Windows.Forms.TextBox txt_topicIDResult;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox txt_fileResult;
		private System.Windows.Forms.TextBox txt_oldMapID;
		private System.Windows.Forms.RadioButton rad_userMapID;
		private System.Windows.Forms.RadioButton rad_nextMapID;
		private System.Windows.Forms.RadioButton rad_oldMapID;
		private System.Windows.Forms.TextBox txt_userMapID;
		/// <summary>
		/// Hidden label used as storage: it keeps the module of the last failing topicID, and
		/// button3_Click builds file paths and replacement links from it.
		/// </summary>
		private System.Windows.Forms.Label lbl_module;
		private System.Windows.Forms.TabControl ui_tab_helpDevTools;
		private System.Windows.Forms.TabPage tab2;
		private System.Windows.Forms.Button ui_btn_searchInvalidTopicID;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TabPage ui_tab_miscFuncs;
		private System.Windows.Forms.Button btnTocConvert;
		private System.Windows.Forms.Button ui_btn_findBrokenLinks;
		private System.Windows.Forms.Button ui_btn_findDupTopicIDs;
		private System.Windows.Forms.Button ui_btn_preConvLinkTest;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.ListView ui_lsv_miscResults;
		private System.Windows.Forms.ListBox ui_lst_miscResults;
		private System.Windows.Forms.Button ui_btn_postConvLinkTest;
		private System.Windows.Forms.Label ui_lbl_numResults;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.CheckBox cbSearchTOC;
		private System.Windows.Forms.CheckBox cbSearchContent;
		private System.Windows.Forms.CheckBox cbSearchApp;
		private System.Windows.Forms.Button btnFindFiles;
		private System.Windows.Forms.ListView ui_lsv_fileusage;
		private System.Windows.Forms.Button btnSaveToCSV;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label5;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.TextBox txt_nextMapID;
		/// <summary>
		/// Minimum map ID; button1_Click and button2_Click both read it, and button2_Click falls
		/// back to 0 when it is empty or not a number.
		/// </summary>
		private System.Windows.Forms.TextBox textBox1;
		/// <summary>
		/// Number of map IDs button1_Click asks for.
		/// </summary>
		private System.Windows.Forms.TextBox textBox2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.ListBox listBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;

		#endregion


		#region Constructor

		public topicIDForm(string sourcePath, string[] modules, string mapFilePath, string etaxSourcePath)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();


			//
			// Initialize local fields
			//
			BringToFront();
			this.sourcePath = sourcePath;
			this.modules = modules;
			this.mapFilePath = mapFilePath;
			this.etaxSourcePath = etaxSourcePath;

			// Both boxes take numberOnly as their Validating handler, so focus stays in a box
			// until its text is empty or parses as an int.
			textBox1.Validating += new CancelEventHandler(numberOnly);
			textBox2.Validating += new CancelEventHandler(numberOnly);

		}

		/// <summary>
		/// Empty text is accepted so a box can be left blank. Anything int.Parse rejects, including
		/// values outside the int range, cancels validation; "-5" passes, "12a" and "99999999999"
		/// do not.
		/// </summary>
		private void numberOnly(object sender, CancelEventArgs ce)
		{
			string value = ((TextBox)sender).Text;
			if (value == "")
			{}
			else
			{
				try
				{
					int.Parse(value);
				} 
				catch(Exception)
				{
					ce.Cancel = true;
					MessageBox.Show("Enter numbers only");
				}
			}
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			listBox1.Items.Clear();
			try
			{
				// Any map, parse or lookup error leaves the list empty without a message. For
				// example, this happens when either box is empty or a module folder is missing.
				HelpMapping helpMapping = new HelpMapping(sourcePath, modules, mapFilePath);
				// Each ID that getNextMapIDs returns for (minimum, count) becomes one list row; a
				// parse failure on either box lands in the silent catch below.
				int[] mapIDs = helpMapping.getNextMapIDs(int.Parse(textBox1.Text), int.Parse(textBox2.Text));
				foreach (int id in mapIDs)
				{
					listBox1.Items.Add(id.ToString());
				}
			} 
			catch(Exception)
			{}
		}
		
		#endregion


		#region Dispose

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(topicIDForm));
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.cLB_results = new System.Windows.Forms.CheckedListBox();
			this.ui_btn_searchInvalidTopicID = new System.Windows.Forms.Button();
			this.txt_topicIDResult = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.txt_oldMapID = new System.Windows.Forms.TextBox();
			this.rad_userMapID = new System.Windows.Forms.RadioButton();
			this.rad_nextMapID = new System.Windows.Forms.RadioButton();
			this.rad_oldMapID = new System.Windows.Forms.RadioButton();
			this.txt_userMapID = new System.Windows.Forms.TextBox();
			this.txt_nextMapID = new System.Windows.Forms.TextBox();
			this.button3 = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.txt_fileResult = new System.Windows.Forms.TextBox();
			this.lbl_module = new System.Windows.Forms.Label();
			this.ui_tab_helpDevTools = new System.Windows.Forms.TabControl();
			this.tab2 = new System.Windows.Forms.TabPage();
			this.ui_tab_miscFuncs = new System.Windows.Forms.TabPage();
			this.ui_lbl_numResults = new System.Windows.Forms.Label();
			this.ui_btn_postConvLinkTest = new System.Windows.Forms.Button();
			this.ui_lsv_miscResults = new System.Windows.Forms.ListView();
			this.ui_btn_preConvLinkTest = new System.Windows.Forms.Button();
			this.ui_btn_findDupTopicIDs = new System.Windows.Forms.Button();
			this.ui_btn_findBrokenLinks = new System.Windows.Forms.Button();
			this.btnTocConvert = new System.Windows.Forms.Button();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.ui_lst_miscResults = new System.Windows.Forms.ListBox();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.btnSaveToCSV = new System.Windows.Forms.Button();
			this.ui_lsv_fileusage = new System.Windows.Forms.ListView();
			this.btnFindFiles = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.cbSearchTOC = new System.Windows.Forms.CheckBox();
			this.cbSearchApp = new System.Windows.Forms.CheckBox();
			this.cbSearchContent = new System.Windows.Forms.CheckBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.label5 = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.ui_tab_helpDevTools.SuspendLayout();
			this.tab2.SuspendLayout();
			this.ui_tab_miscFuncs.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(24, 16);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(40, 20);
			this.textBox1.TabIndex = 0;
			this.textBox1.Text = "";
			// 
			// textBox2
			// 
			this.textBox2.Location = new System.Drawing.Point(24, 40);
			this.textBox2.Name = "textBox2";
			this.textBox2.Size = new System.Drawing.Size(40, 20);
			this.textBox2.TabIndex = 1;
			this.textBox2.Text = "";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(24, 72);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(96, 20);
			this.button1.TabIndex = 2;
			this.button1.Text = "Get mapIDs";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// listBox1
			// 
			this.listBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left));
			this.listBox1.Location = new System.Drawing.Point(24, 104);
			this.listBox1.Name = "listBox1";
			this.listBox1.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
			this.listBox1.Size = new System.Drawing.Size(144, 290);
			this.listBox1.TabIndex = 3;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(72, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(82, 13);
			this.label1.TabIndex = 4;
			this.label1.Text = "Minimum mapID";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(72, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(85, 13);
			this.label2.TabIndex = 5;
			this.label2.Text = "Amount to return";
			// 
			// cLB_results
			// 
			this.cLB_results.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.cLB_results.CheckOnClick = true;
			this.cLB_results.HorizontalScrollbar = true;
			this.cLB_results.Location = new System.Drawing.Point(8, 152);
			this.cLB_results.Name = "cLB_results";
			this.cLB_results.Size = new System.Drawing.Size(584, 214);
			this.cLB_results.TabIndex = 6;
			// 
			// ui_btn_searchInvalidTopicID
			// 
			this.ui_btn_searchInvalidTopicID.Location = new System.Drawing.Point(16, 8);
			this.ui_btn_searchInvalidTopicID.Name = "ui_btn_searchInvalidTopicID";
			this.ui_btn_searchInvalidTopicID.Size = new System.Drawing.Size(128, 20);
			this.ui_btn_searchInvalidTopicID.TabIndex = 7;
			this.ui_btn_searchInvalidTopicID.Text = "Search Invalid topicID";
			this.ui_btn_searchInvalidTopicID.Click += new System.EventHandler(this.button2_Click);
			// 
			// txt_topicIDResult
			// 
			this.txt_topicIDResult.Location = new System.Drawing.Point(72, 64);
			this.txt_topicIDResult.Name = "txt_topicIDResult";
			this.txt_topicIDResult.ReadOnly = true;
			this.txt_topicIDResult.Size = new System.Drawing.Size(232, 20);
			this.txt_topicIDResult.TabIndex = 8;
			this.txt_topicIDResult.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 64);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(56, 16);
			this.label3.TabIndex = 9;
			this.label3.Text = "Topic ID:";
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.groupBox1.Controls.Add(this.txt_oldMapID);
			this.groupBox1.Controls.Add(this.rad_userMapID);
			this.groupBox1.Controls.Add(this.rad_nextMapID);
			this.groupBox1.Controls.Add(this.rad_oldMapID);
			this.groupBox1.Controls.Add(this.txt_userMapID);
			this.groupBox1.Controls.Add(this.txt_nextMapID);
			this.groupBox1.Location = new System.Drawing.Point(344, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(248, 120);
			this.groupBox1.TabIndex = 10;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "map ID";
			// 
			// txt_oldMapID
			// 
			this.txt_oldMapID.Location = new System.Drawing.Point(120, 24);
			this.txt_oldMapID.Name = "txt_oldMapID";
			this.txt_oldMapID.ReadOnly = true;
			this.txt_oldMapID.Size = new System.Drawing.Size(120, 20);
			this.txt_oldMapID.TabIndex = 12;
			this.txt_oldMapID.Text = "";
			// 
			// rad_userMapID
			// 
			this.rad_userMapID.Location = new System.Drawing.Point(8, 88);
			this.rad_userMapID.Name = "rad_userMapID";
			this.rad_userMapID.Size = new System.Drawing.Size(104, 24);
			this.rad_userMapID.TabIndex = 2;
			this.rad_userMapID.Text = "User Defined";
			// 
			// rad_nextMapID
			// 
			this.rad_nextMapID.Location = new System.Drawing.Point(8, 56);
			this.rad_nextMapID.Name = "rad_nextMapID";
			this.rad_nextMapID.Size = new System.Drawing.Size(104, 24);
			this.rad_nextMapID.TabIndex = 1;
			this.rad_nextMapID.Text = "Next Available";
			// 
			// rad_oldMapID
			// 
			this.rad_oldMapID.Location = new System.Drawing.Point(8, 24);
			this.rad_oldMapID.Name = "rad_oldMapID";
			this.rad_oldMapID.Size = new System.Drawing.Size(104, 24);
			this.rad_oldMapID.TabIndex = 0;
			this.rad_oldMapID.Text = "Existing Map ID";
			// 
			// txt_userMapID
			// 
			this.txt_userMapID.Location = new System.Drawing.Point(120, 88);
			this.txt_userMapID.Name = "txt_userMapID";
			this.txt_userMapID.Size = new System.Drawing.Size(120, 20);
			this.txt_userMapID.TabIndex = 11;
			this.txt_userMapID.Text = "";
			// 
			// txt_nextMapID
			// 
			this.txt_nextMapID.Location = new System.Drawing.Point(120, 56);
			this.txt_nextMapID.Name = "txt_nextMapID";
			this.txt_nextMapID.ReadOnly = true;
			this.txt_nextMapID.Size = new System.Drawing.Size(120, 20);
			this.txt_nextMapID.TabIndex = 11;
			this.txt_nextMapID.Text = "";
			// 
			// button3
			// 
			this.button3.Location = new System.Drawing.Point(16, 96);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(128, 20);
			this.button3.TabIndex = 11;
			this.button3.Text = "Replace Selected";
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(16, 32);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(56, 16);
			this.label4.TabIndex = 13;
			this.label4.Text = "Filename:";
			// 
			// txt_fileResult
			// 
			this.txt_fileResult.Location = new System.Drawing.Point(72, 32);
			this.txt_fileResult.Name = "txt_fileResult";
			this.txt_fileResult.ReadOnly = true;
			this.txt_fileResult.Size = new System.Drawing.Size(232, 20);
			this.txt_fileResult.TabIndex = 12;
			this.txt_fileResult.Text = "";
			// 
			// lbl_module
			// 
			this.lbl_module.Location = new System.Drawing.Point(160, 96);
			this.lbl_module.Name = "lbl_module";
			this.lbl_module.Size = new System.Drawing.Size(16, 16);
			this.lbl_module.TabIndex = 14;
			this.lbl_module.Visible = false;
			// 
			// ui_tab_helpDevTools
			// 
			this.ui_tab_helpDevTools.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.ui_tab_helpDevTools.Controls.Add(this.tab2);
			this.ui_tab_helpDevTools.Controls.Add(this.ui_tab_miscFuncs);
			this.ui_tab_helpDevTools.Controls.Add(this.tabPage1);
			this.ui_tab_helpDevTools.Controls.Add(this.tabPage2);
			this.ui_tab_helpDevTools.Location = new System.Drawing.Point(200, 8);
			this.ui_tab_helpDevTools.Name = "ui_tab_helpDevTools";
			this.ui_tab_helpDevTools.SelectedIndex = 0;
			this.ui_tab_helpDevTools.Size = new System.Drawing.Size(608, 416);
			this.ui_tab_helpDevTools.TabIndex = 17;
			// 
			// tab2
			// 
			this.tab2.Controls.Add(this.cLB_results);
			this.tab2.Controls.Add(this.groupBox1);
			this.tab2.Controls.Add(this.txt_topicIDResult);
			this.tab2.Controls.Add(this.ui_btn_searchInvalidTopicID);
			this.tab2.Controls.Add(this.lbl_module);
			this.tab2.Controls.Add(this.txt_fileResult);
			this.tab2.Controls.Add(this.label4);
			this.tab2.Controls.Add(this.button3);
			this.tab2.Controls.Add(this.label3);
			this.tab2.Location = new System.Drawing.Point(4, 22);
			this.tab2.Name = "tab2";
			this.tab2.Size = new System.Drawing.Size(600, 390);
			this.tab2.TabIndex = 1;
			this.tab2.Text = "Find & Replace";
			this.tab2.UseVisualStyleBackColor = true;
			// 
			// ui_tab_miscFuncs
			// 
			this.ui_tab_miscFuncs.Controls.Add(this.ui_lbl_numResults);
			this.ui_tab_miscFuncs.Controls.Add(this.ui_btn_postConvLinkTest);
			this.ui_tab_miscFuncs.Controls.Add(this.ui_lsv_miscResults);
			this.ui_tab_miscFuncs.Controls.Add(this.ui_btn_preConvLinkTest);
			this.ui_tab_miscFuncs.Controls.Add(this.ui_btn_findDupTopicIDs);
			this.ui_tab_miscFuncs.Controls.Add(this.ui_btn_findBrokenLinks);
			this.ui_tab_miscFuncs.Controls.Add(this.btnTocConvert);
			this.ui_tab_miscFuncs.Location = new System.Drawing.Point(4, 22);
			this.ui_tab_miscFuncs.Name = "ui_tab_miscFuncs";
			this.ui_tab_miscFuncs.Size = new System.Drawing.Size(600, 390);
			this.ui_tab_miscFuncs.TabIndex = 2;
			this.ui_tab_miscFuncs.Text = "Miscellaneous";
			this.ui_tab_miscFuncs.UseVisualStyleBackColor = true;
			// 
			// ui_lbl_numResults
			// 
			this.ui_lbl_numResults.Location = new System.Drawing.Point(368, 112);
			this.ui_lbl_numResults.Name = "ui_lbl_numResults";
			this.ui_lbl_numResults.Size = new System.Drawing.Size(136, 24);
			this.ui_lbl_numResults.TabIndex = 27;
			// 
			// ui_btn_postConvLinkTest
			// 
			this.ui_btn_postConvLinkTest.Location = new System.Drawing.Point(168, 56);
			this.ui_btn_postConvLinkTest.Name = "ui_btn_postConvLinkTest";
			this.ui_btn_postConvLinkTest.Size = new System.Drawing.Size(144, 32);
			this.ui_btn_postConvLinkTest.TabIndex = 26;
			this.ui_btn_postConvLinkTest.Text = "Post-conversion Link Test";
			this.ui_btn_postConvLinkTest.Click += new System.EventHandler(this.ui_btn_postConvLinkTest_Click);
			// 
			// ui_lsv_miscResults
			// 
			this.ui_lsv_miscResults.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.ui_lsv_miscResults.FullRowSelect = true;
			this.ui_lsv_miscResults.GridLines = true;
			this.ui_lsv_miscResults.Location = new System.Drawing.Point(8, 144);
			this.ui_lsv_miscResults.Name = "ui_lsv_miscResults";
			this.ui_lsv_miscResults.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.ui_lsv_miscResults.Size = new System.Drawing.Size(584, 240);
			this.ui_lsv_miscResults.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.ui_lsv_miscResults.TabIndex = 25;
			this.ui_lsv_miscResults.UseCompatibleStateImageBehavior = false;
			this.ui_lsv_miscResults.View = System.Windows.Forms.View.Details;
			// 
			// ui_btn_preConvLinkTest
			// 
			this.ui_btn_preConvLinkTest.Location = new System.Drawing.Point(168, 8);
			this.ui_btn_preConvLinkTest.Name = "ui_btn_preConvLinkTest";
			this.ui_btn_preConvLinkTest.Size = new System.Drawing.Size(144, 32);
			this.ui_btn_preConvLinkTest.TabIndex = 21;
			this.ui_btn_preConvLinkTest.Text = "Pre-conversion Link Test";
			this.ui_btn_preConvLinkTest.Click += new System.EventHandler(this.ui_btn_preConvLinkTest_Click);
			// 
			// ui_btn_findDupTopicIDs
			// 
			this.ui_btn_findDupTopicIDs.Location = new System.Drawing.Point(8, 104);
			this.ui_btn_findDupTopicIDs.Name = "ui_btn_findDupTopicIDs";
			this.ui_btn_findDupTopicIDs.Size = new System.Drawing.Size(144, 32);
			this.ui_btn_findDupTopicIDs.TabIndex = 19;
			this.ui_btn_findDupTopicIDs.Text = "Find Duplicate Topic IDs";
			this.ui_btn_findDupTopicIDs.Click += new System.EventHandler(this.ui_btn_findDupTopicIDs_Click);
			// 
			// ui_btn_findBrokenLinks
			// 
			this.ui_btn_findBrokenLinks.Enabled = false;
			this.ui_btn_findBrokenLinks.Location = new System.Drawing.Point(8, 56);
			this.ui_btn_findBrokenLinks.Name = "ui_btn_findBrokenLinks";
			this.ui_btn_findBrokenLinks.Size = new System.Drawing.Size(144, 32);
			this.ui_btn_findBrokenLinks.TabIndex = 18;
			this.ui_btn_findBrokenLinks.Text = "Find Broken Links";
			// 
			// btnTocConvert
			// 
			this.btnTocConvert.Location = new System.Drawing.Point(8, 8);
			this.btnTocConvert.Name = "btnTocConvert";
			this.btnTocConvert.Size = new System.Drawing.Size(144, 32);
			this.btnTocConvert.TabIndex = 17;
			this.btnTocConvert.Text = "Convert ToC";
			this.btnTocConvert.Click += new System.EventHandler(this.btnTocConvert_Click);
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.ui_lst_miscResults);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Size = new System.Drawing.Size(600, 390);
			this.tabPage1.TabIndex = 3;
			this.tabPage1.Text = "tabPage1";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// ui_lst_miscResults
			// 
			this.ui_lst_miscResults.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.ui_lst_miscResults.HorizontalScrollbar = true;
			this.ui_lst_miscResults.Location = new System.Drawing.Point(8, 144);
			this.ui_lst_miscResults.Name = "ui_lst_miscResults";
			this.ui_lst_miscResults.Size = new System.Drawing.Size(584, 238);
			this.ui_lst_miscResults.TabIndex = 21;
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.groupBox3);
			this.tabPage2.Controls.Add(this.btnSaveToCSV);
			this.tabPage2.Controls.Add(this.ui_lsv_fileusage);
			this.tabPage2.Controls.Add(this.btnFindFiles);
			this.tabPage2.Controls.Add(this.groupBox2);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage2.Size = new System.Drawing.Size(600, 390);
			this.tabPage2.TabIndex = 4;
			this.tabPage2.Text = "File Usage Reprt";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// btnSaveToCSV
			// 
			this.btnSaveToCSV.Location = new System.Drawing.Point(383, 358);
			this.btnSaveToCSV.Name = "btnSaveToCSV";
			this.btnSaveToCSV.Size = new System.Drawing.Size(211, 20);
			this.btnSaveToCSV.TabIndex = 14;
			this.btnSaveToCSV.Text = "Save to C:\\FileUsageOutput.csv";
			this.btnSaveToCSV.Click += new System.EventHandler(this.btnSaveToCSV_Click);
			// 
			// ui_lsv_fileusage
			// 
			this.ui_lsv_fileusage.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.ui_lsv_fileusage.Location = new System.Drawing.Point(6, 133);
			this.ui_lsv_fileusage.Name = "ui_lsv_fileusage";
			this.ui_lsv_fileusage.ShowItemToolTips = true;
			this.ui_lsv_fileusage.Size = new System.Drawing.Size(588, 219);
			this.ui_lsv_fileusage.TabIndex = 13;
			this.ui_lsv_fileusage.UseCompatibleStateImageBehavior = false;
			this.ui_lsv_fileusage.View = System.Windows.Forms.View.Details;
			this.ui_lsv_fileusage.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.ui_lsv_fileusage_ColumnClick);
			// 
			// btnFindFiles
			// 
			this.btnFindFiles.Location = new System.Drawing.Point(6, 107);
			this.btnFindFiles.Name = "btnFindFiles";
			this.btnFindFiles.Size = new System.Drawing.Size(197, 20);
			this.btnFindFiles.TabIndex = 12;
			this.btnFindFiles.Text = "Find Files";
			this.btnFindFiles.Click += new System.EventHandler(this.btnFindFiles_Click);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.cbSearchTOC);
			this.groupBox2.Controls.Add(this.cbSearchApp);
			this.groupBox2.Controls.Add(this.cbSearchContent);
			this.groupBox2.Location = new System.Drawing.Point(6, 10);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(197, 91);
			this.groupBox2.TabIndex = 3;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Options";
			// 
			// cbSearchTOC
			// 
			this.cbSearchTOC.AutoSize = true;
			this.cbSearchTOC.Location = new System.Drawing.Point(6, 19);
			this.cbSearchTOC.Name = "cbSearchTOC";
			this.cbSearchTOC.Size = new System.Drawing.Size(142, 17);
			this.cbSearchTOC.TabIndex = 1;
			this.cbSearchTOC.Text = "Search table of contents";
			this.cbSearchTOC.UseVisualStyleBackColor = true;
			// 
			// cbSearchApp
			// 
			this.cbSearchApp.AutoSize = true;
			this.cbSearchApp.Location = new System.Drawing.Point(6, 65);
			this.cbSearchApp.Name = "cbSearchApp";
			this.cbSearchApp.Size = new System.Drawing.Size(140, 17);
			this.cbSearchApp.TabIndex = 0;
			this.cbSearchApp.Text = "Search e-tax application";
			this.cbSearchApp.UseVisualStyleBackColor = true;
			// 
			// cbSearchContent
			// 
			this.cbSearchContent.AutoSize = true;
			this.cbSearchContent.Location = new System.Drawing.Point(6, 42);
			this.cbSearchContent.Name = "cbSearchContent";
			this.cbSearchContent.Size = new System.Drawing.Size(156, 17);
			this.cbSearchContent.TabIndex = 2;
			this.cbSearchContent.Text = "Search all help content files";
			this.cbSearchContent.UseVisualStyleBackColor = true;
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left);
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Location = new System.Drawing.Point(8, 8);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(176, 400);
			this.panel1.TabIndex = 15;
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.label5);
			this.groupBox3.Location = new System.Drawing.Point(209, 10);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(385, 117);
			this.groupBox3.TabIndex = 15;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Usage";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(6, 20);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(372, 91);
			this.label5.TabIndex = 0;
			this.label5.Text = resources.GetString("label5.Text");
			// 
			// topicIDForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(816, 430);
			this.Controls.Add(this.ui_tab_helpDevTools);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.listBox1);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.textBox2);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.panel1);
			this.Name = "topicIDForm";
			this.Text = "Help Utility";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ui_tab_helpDevTools.ResumeLayout(false);
			this.tab2.ResumeLayout(false);
			this.tab2.PerformLayout();
			this.ui_tab_miscFuncs.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage2.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void button2_Click(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;

			// Clears the topicID, match list and existing map ID from an earlier run before the
			// new check starts.
			txt_topicIDResult.Text = "";
			cLB_results.Items.Clear();
			txt_oldMapID.Text = "";
			rad_oldMapID.Checked = false;
			HelpMapping helpMapping = null;
			
			try
			{
				helpMapping = new HelpMapping(sourcePath,modules, mapFilePath);
				// Returning normally means the check found nothing to report; a failing topicID
				// arrives as an exception handled below.
				helpMapping.createSystemArray(true);
				MessageBox.Show("All topicIDs are valid!");
			}
			// Any other failure, such as a missing folder or a malformed file, is shown as it is.
			catch(Exception exc) when (exc.GetType() != typeof(Exception))
			{
				MessageBox.Show(exc.Message);
			}
			//When a topicID is not a number, the check's Exception holds its map element as the message
			catch(Exception exc)
			{
				// The exact-type filter above sends only a plain Exception here. Its message is
				// parsed as one element fragment, e.g. <map id="T1" url="tax/intro.xml#T1"/> gives
				// topicID "T1" and url "tax/intro.xml#T1".
				string source = exc.Message;
			
				XmlNameTable nt = new NameTable();
				XmlNamespaceManager nsmgr = new XmlNamespaceManager(nt);
				XmlParserContext context = new XmlParserContext(null, nsmgr, null, XmlSpace.None);
				XmlTextReader xr = new XmlTextReader(source, XmlNodeType.Element, context);
				// With no resolver, the fragment reader does not fetch any external resource it
				// names.
				xr.XmlResolver = null;
				xr.Read();
				string topicID = xr.GetAttribute("id");
				string url = xr.GetAttribute("url");
				xr.Close();

				// The url's first segment is the module and the second, cut at '#', is the file:
				// "tax/intro.xml#T1" gives module "tax" and file "intro.xml".
				string module = url.Split('/')[0];
				lbl_module.Text = module;
				string file = url.Split('/')[1].Split('#')[0];
				txt_fileResult.Text = file;
				txt_topicIDResult.Text = topicID;
				// returnOldMapID answers 0 when no usable define exists, so 0 disables the
				// existing-ID option and preselects Next Available.
				int oldMapID = returnOldMapID(topicID, module);
				if (oldMapID != 0)
				{
					txt_oldMapID.Text = oldMapID.ToString();
					rad_oldMapID.Enabled = true;
					rad_oldMapID.Checked = true;
				}
				else
				{
					rad_oldMapID.Enabled = false;
					rad_nextMapID.Checked = true;
				}
				int nextMapID;
				// Only the first ID of a one-element request is used; an empty or non-numeric
				// minimum box makes the catch retry from 0.
				try
				{
					nextMapID = helpMapping.getNextMapIDs(int.Parse(textBox1.Text), 1)[0];
				}
				catch(Exception)
				{
					nextMapID = helpMapping.getNextMapIDs(0, 1)[0];
				}
				txt_nextMapID.Text = nextMapID.ToString();
				// Fills cLB_results with every reference to the topicID, each row checked by
				// default for Replace Selected.
				searchFiles(module, topicID);
			}
			

			Cursor.Current = Cursors.Default;
            
		}

		/// <summary>
		/// Scans every *.xml in the module folder, then five fixed *_contents.xml names in the
		/// module folder's parent. processFile reports its own errors, so one missing contents file
		/// does not stop the others.
		/// </summary>
		private void searchFiles(string module, string topicID)
		{
			try 
			{
				DirectoryInfo dInfo = new DirectoryInfo(sourcePath + "/" + module);
				FileInfo[] fileList = dInfo.GetFiles("*.xml");
				foreach (FileInfo fInfo in fileList)
				{
					processFile(fInfo, topicID);
				}

				//Deal with help content files
				string[] tocFiles = {"etax", "cgt", "mts", "bb", "ftb"};
				foreach (string s in tocFiles)
				{
					FileInfo fInfo = new FileInfo(dInfo.Parent.FullName + Path.DirectorySeparatorChar + s + "_contents.xml");
					processFile(fInfo, topicID);
				}
				
			}
			catch(Exception exc)
			{
				MessageBox.Show(exc.Message);
			}
		}

		/// <summary>
		/// Reads the file line by line and matches case-insensitively. Each content-file pattern
		/// that hits adds its own row, so one line can yield several. The topicID="..." pattern
		/// only counts in the file named in txt_fileResult, the topic's own file.
		/// </summary>
		private void processFile(FileInfo file, string topicID)
		{
			try
			{
				StreamReader sReader = new StreamReader(file.FullName);
				string line;
				int lineNum = 0;
				while ((line = sReader.ReadLine()) != null)
				{
					lineNum ++;
					if (!file.Name.EndsWith("contents.xml"))
					{
						if (line.ToLower().IndexOf("#" + topicID.ToLower() + "\"") != -1)
						{
							writeSearchResults(line, lineNum, file, "#" + topicID + "\"");
						}
						if (line.ToLower().IndexOf("topicID=\"".ToLower() + topicID.ToLower() + "\"")!= -1 && file.Name == txt_fileResult.Text)
						{
							writeSearchResults(line, lineNum, file, "topicID=\"" + topicID + "\"");
						}
						if (line.ToLower().IndexOf("link=\"" + topicID.ToLower() + "\"") != -1)
						{
							writeSearchResults(line, lineNum, file, "link=\"" + topicID + "\"");
						}
					}
					else
					{
						// Contents files try "#id<" before ">id<", so a line gives at most one row
						// here. The row records the match with the topicID's own casing, not the
						// line's.
						if (line.ToLower().IndexOf("#" + topicID.ToLower() + "<") != -1)
						{
							writeSearchResults(line, lineNum, file, "#" + topicID + "<");
						}
						else if (line.ToLower().IndexOf(">" + topicID.ToLower() + "<") != -1)
						{
							writeSearchResults(line, lineNum, file, ">" + topicID + "<");
						}
					}

				} 
				sReader.Close();
			}
			catch(Exception exc)
			{
				MessageBox.Show(exc.Message);
			}
		}

		private void writeSearchResults(string line, int lineNum, FileInfo file, string match)
		{
			// The row is "file line match<TAB>text". button3_Click splits it on whitespace into
			// four parts, which relies on the file name and match having no whitespace. "intro.xml
			// 12 link="T1"<TAB><a link="T1">" splits into intro.xml, 12, link="T1" and the line.
			cLB_results.Items.Add(file.Name + " " + lineNum + " " + match + "\t" + line,  CheckState.Checked);
		}

		private int returnOldMapID(string topicID, string module)
		{
			// This keeps the map file's directory including the trailing separator. For example,
			// "C:\help\map.xml" gives "C:\help\", and the module's .hh file is read from there.
			string mapPath = mapFilePath.Substring(0, mapFilePath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
			int mapID = 0;
			try
			{
				// Looks the topicID up in "<module>.hh" in the map file's directory.
				StreamReader sReader = new StreamReader(mapPath + module + ".hh");
				string line;
				while ((line = sReader.ReadLine()) != null)
				{
					if (line.StartsWith("#define"))
					{
						// Split() with no arguments leaves an empty entry for each extra
						// separator, so the loop below skips empties to reach the value. "#define
						// T1<TAB><TAB>1234" gives "#define", "T1", "", "1234", and the value is
						// 1234.
						string[] lineValues = line.Split();
						// The name comparison is exact and case-sensitive.
						if (topicID == lineValues[1])
						{
							string orgMapID = lineValues[2];
							int i = 3;
							while (orgMapID == String.Empty)
							{
								orgMapID = lineValues[i++];
							}
							// Decimal is tried first, then hex with any "0x" removed, so "0x1F"
							// gives 31. If both fail, a message is shown and mapID stays 0.
							try
							{
								mapID = int.Parse(orgMapID);
							}
							catch
							{
								try
								{
									mapID = int.Parse(orgMapID.Replace("0x",""), NumberStyles.HexNumber);
								}
								catch(Exception unknownEx)
								{
									MessageBox.Show("Cannot convert mapID (" + orgMapID + ") to an integer\n" + unknownEx.Message);
								}
							}
							// Only the first matching define is used.
							break;
						} 
					}
				}
				sReader.Close();
			}
			catch(Exception exc)
			{
				MessageBox.Show("Error reading RoboHelp map file: \n" + mapPath + module + ".hh \n" + exc.Message);
			}
			// 0 also comes back when the .hh file cannot be read or no define matches.
			return mapID;
		}

		/// <summary>
		/// Rewrites each checked row's line with the map ID chosen by the radio buttons. An empty
		/// replacement stops the loop with a message, and rows already handled stay rewritten.
		/// </summary>
		private void button3_Click(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;

			foreach (string item in cLB_results.CheckedItems)
			{
				//Break checked items into file name, line num and matched text; the line itself is last
				string[] values = item.Split(null, 4);
				string fileName = values[0];
				// values[1] is the 1-based line number recorded by processFile.
				int lineToReplace = int.Parse(values[1]);
				string matchedText = values[2];
				string findValue = txt_topicIDResult.Text;
				string replaceValue;
				if (rad_oldMapID.Checked)
				{
					replaceValue = txt_oldMapID.Text;
				}
				else if (rad_nextMapID.Checked)
				{
					replaceValue = txt_nextMapID.Text;
				}
				else
				{
					replaceValue = txt_userMapID.Text;
				}

				if (replaceValue == "")
				{
					MessageBox.Show("Select a replacement Map ID");
					return;
				}

				string filePath;
				// Contents files sit directly under sourcePath; every other file sits in the
				// module folder held by lbl_module.
				if (fileName.EndsWith("contents.xml"))
				{
					filePath = sourcePath + fileName;
				}
				else
				{
					filePath = sourcePath + lbl_module.Text + Path.DirectorySeparatorChar + fileName;
				}
				// The whole file is copied to temp.xml with only lineToReplace altered, then swapped
				// in. The file must not change between search and replace, or lineToReplace points
				// at the wrong line.
				string tempFilePath = sourcePath + "temp.xml";
				StreamReader sReader = null;
				StreamWriter sWriter = null;
				try
				{
					sReader = new StreamReader(filePath);
					sWriter = new StreamWriter(tempFilePath);
					int lineNum = 0;
					string line;
					while ((line = sReader.ReadLine()) != null)
					{
						lineNum ++;
						if (lineNum != lineToReplace)
						{
							sWriter.WriteLine(line);
						}
						else
						{
							string replacedLine;
							string replacedMatch;
							// A contents match ">T1<" with module "tax", file "intro.xml" and ID
							// 1234 becomes ">tax/intro.xml#1234<". A link match link="T1" becomes
							// link="../tax/intro.xml#1234". Any other match only swaps the ID, so
							// "#T1"" becomes "#1234"".
							if (matchedText == ">" + findValue + "<")
							{
								replacedMatch = matchedText.Replace(findValue, lbl_module.Text + "/" + txt_fileResult.Text + "#" + replaceValue);
							}
								//DEVNOTE: Ugly, but works
							else if (matchedText == "link=\"" + findValue + "\"")
							{
								replacedMatch = matchedText.Replace(findValue, "../" + lbl_module.Text + "/" + txt_fileResult.Text + "#" + replaceValue);
							}
								//END DEVNOTE
							else
							{
								replacedMatch = matchedText.Replace(findValue, replaceValue);
							}
							// Every occurrence of the matched text on that line is replaced, but
							// no other line changes. Replace is case-sensitive, so text whose
							// casing differs from the recorded match stays as it is.
							replacedLine = line.Replace(matchedText, replacedMatch);
							sWriter.WriteLine(replacedLine);
						}
					}
					sReader.Close();
					sWriter.Close();
					// The original is deleted before temp.xml takes its name, because File.Move
					// will not overwrite an existing file.
					File.Delete(filePath);
					File.Move(tempFilePath, filePath);
				}
				catch(Exception exc)
				{
					// Closing both streams releases the source and temp.xml; the loop then goes on
					// with the next checked row.
					sReader?.Close();
					sWriter?.Close();
					MessageBox.Show(exc.Message);
				}
			}

			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Builds sourcePath + "contents.xml" from contents.cnt. Each line is "level title" for a
		/// Book or "level title=link" for a Page, nested under an outer Contents/Book.
		/// </summary>
		private void tocConvert()
		{
			Cursor.Current = Cursors.WaitCursor;
			string outFile = sourcePath + "contents.xml";
			// Conversion refuses to overwrite an existing output file.
			if (File.Exists(outFile))
			{
				MessageBox.Show("File Contents.xml already exists!\nRename or delete file before trying again");
			}
			else
			{
				XmlTextWriter xWriter = new XmlTextWriter(outFile, null);

				xWriter.WriteStartDocument();
				xWriter.WriteStartElement("Contents");
				xWriter.WriteStartElement("Book");
				xWriter.WriteElementString("B-Title", "xxxxx Help");		
				StreamReader sReader = new StreamReader(sourcePath + "contents.cnt");
				string line = "";
				int previousLevel = 0;

				while((line = sReader.ReadLine()) != null)
				{
					// Splits at the first whitespace: "2 Intro=intro.htm" gives level 2, title
					// "Intro" and link "intro.htm". Lines whose first token is not an int are
					// skipped.
					string[] splitLine = line.Split(null, 2);
					int currLevel = 0;
					try
					{
						currLevel = int.Parse(splitLine[0]);
					}
					catch(Exception)
					{
						continue;
					}
					// Moving up levels closes one open element per level. For levels 1 (Book A), 2
					// (a Page), 1 (Book B), the drop from 2 to 1 closes Book A before Book B
					// opens. Pages close themselves at once.
					if (currLevel < previousLevel)
					{
						for(int i = previousLevel; i > currLevel; i--)
						{
							xWriter.WriteEndElement();
						}
					}
					previousLevel = currLevel;
					string title = splitLine[1];
					string[] titleAndLink = title.Split('=');
					if (titleAndLink.Length == 1)
					{
						xWriter.WriteStartElement("Book");
						xWriter.WriteElementString("B-Title", titleAndLink[0]);		
					}
					else
					{
						xWriter.WriteStartElement("Page");
						xWriter.WriteElementString("P-Title", titleAndLink[0]);
						xWriter.WriteElementString("P-Link", titleAndLink[1]);
						xWriter.WriteEndElement();
					}
				}
				sReader.Close();
				// WriteEndDocument also closes every element still open, including the outer
				// Contents and Book.
				xWriter.WriteEndDocument();
				xWriter.Close();

				Cursor.Current = Cursors.Default;
			}
		}

		private void btnTocConvert_Click(object sender, System.EventArgs e)
		{
			tocConvert();
		}

		/// <summary>
		/// For every module, each file's topicIDs are looked for in every other file of that
		/// module. A pair of files sharing an ID is reported from both sides.
		/// </summary>
		private void ui_btn_findDupTopicIDs_Click(object sender, System.EventArgs e)
		{
			//Initialize and clear
			clearMiscResults();
			setMiscResultsCols(new string[] {"File", "Line #", "Text"});

			//Change cursor
			setWaitingCursor();

			
			foreach (string dupModule in modules)
			{
				// This box must be dismissed before each module is scanned.
				MessageBox.Show("Looking in: " + dupModule);
				try 
				{
					DirectoryInfo dInfo = new DirectoryInfo(sourcePath + "/" + dupModule);
					FileInfo[] fileList = dInfo.GetFiles("*.xml");
					
					foreach (FileInfo fInfo in fileList)
					{
						// A malformed file is reported and skipped, and the remaining files are
						// still searched.
						try
						{
							findTopicIDs(fInfo, dupModule);
						}
						catch(Exception exc)
						{
							MessageBox.Show("Error finding topicIDs in file:\n" + fInfo.Name + "\n" + exc.Message);
						}
					}

				}
				catch(Exception exc)
				{
					MessageBox.Show(exc.Message + "\n" + exc.ToString());
				}
		
			}

			//Clean-up
			resizeMiscResultsCols();
			setDefaultCursor();
			isEmptyMiscResults("No duplicate topicIDs found!");
		}
		
		/// <summary>
		/// Every element with a non-empty topicID lists the module folder again and reads every
		/// other file, so the work grows with IDs times files. The file being read is skipped by
		/// name, so an ID repeated within one file is not reported.
		/// </summary>
		private void findTopicIDs(FileInfo searchFile, string dupModule)
		{
			using XmlTextReader xReader = new XmlTextReader(searchFile.FullName);
			xReader.XmlResolver = null;
			while (xReader.Read()) 
			{                
				string idVal = String.Empty;
				if (xReader.IsStartElement()
					&& (idVal = xReader.GetAttribute("topicID")) != null
					&& idVal != String.Empty )
				{
					//Can't match myself
					try 
					{
						DirectoryInfo dInfo = new DirectoryInfo(sourcePath + "/" + dupModule);
						FileInfo[] fileList = dInfo.GetFiles("*.xml");
					
						foreach (FileInfo fInfo in fileList)
						{
							if (fInfo.Name != searchFile.Name)
							{
								findDupTopicIDs(fInfo, idVal);
							}
						}

					}
					catch(Exception exc)
					{
						MessageBox.Show(exc.Message);
					}
			
				}
			} 
			xReader.Close();
		}

		private void findDupTopicIDs(FileInfo file, string topicID)
		{
			try
			{
				StreamReader sReader = new StreamReader(file.FullName);
				string line;
				int lineNum = 0;
				while ((line = sReader.ReadLine()) != null)
				{
					lineNum ++;

					// The closing quote bounds the match, so "T1" does not match topicID="T12";
					// case is ignored.
					if (line.ToLower().IndexOf("topicID=\"".ToLower() + topicID.ToLower() + "\"")!= -1)
					{
						writeMiscResults(new string[] {file.Name, lineNum.ToString(), line});
					}
				} 
				sReader.Close();
			}
			catch(FileNotFoundException exc)
			{
				MessageBox.Show("Cannot find file\n" + exc.Message);
			}
		}

		/// <summary>
		/// Each row goes to both tabPage1's list box (first column only) and the list view (all
		/// columns), which isEmptyMiscResults checks.
		/// </summary>
		private void writeMiscResults(string[] toOutput)
		{
			ui_lst_miscResults.Items.Add(toOutput[0]);
			ListViewItem item = new ListViewItem(toOutput);
			ui_lsv_miscResults.Items.Add(item);
		}

		private void resizeMiscResultsCols()
		{
			foreach(ColumnHeader column in ui_lsv_miscResults.Columns)
			{
				// A width of -2 asks the ListView to size the column automatically.
				column.Width = -2;
			}
			ui_lbl_numResults.Text = ui_lsv_miscResults.Items.Count.ToString();
		}

		private void clearMiscResults()
		{
			ui_lst_miscResults.Items.Clear();
			ui_lsv_miscResults.Items.Clear();
		}

		private void setMiscResultsCols(string[] cols)
		{
			ui_lsv_miscResults.Columns.Clear();
			foreach (string col in cols)
			{
				ui_lsv_miscResults.Columns.Add(col, -2, HorizontalAlignment.Left);
			}
		}

		private void isEmptyMiscResults(string emptyResults)
		{
			// The empty message shows when either list has no rows; writeMiscResults adds to both
			// together.
			if (ui_lst_miscResults.Items.Count == 0)
			{
				MessageBox.Show(emptyResults);
			}
			else if (ui_lsv_miscResults.Items.Count == 0)
			{
				MessageBox.Show(emptyResults);
			}
		}

		private void setWaitingCursor()
		{
			Cursor.Current = Cursors.WaitCursor;
		}

		private void setDefaultCursor()
		{
			Cursor.Current = Cursors.Default;
		}

		private void ui_btn_preConvLinkTest_Click(object sender, System.EventArgs e)
		{
			linkTest(true, "All links OK!");
		}

		private void findLinkRefs(FileInfo searchFile, string fileModule, bool isPreConvert, HelpMapping map)
		{
			XmlTextReader xReader = new XmlTextReader(searchFile.FullName);
			xReader.XmlResolver = null; //Avoid look-up for linked XML files
			while (xReader.Read()) 
			{                
				string idVal = String.Empty;
				string filePath;

				//Checked for hyperlink defined without a link
				if (xReader.IsStartElement() && xReader.Name == "Hyperlink" && !xReader.HasAttributes) 
				{ 
					// ReadString moves the reader past the element's text, which becomes the row's
					// last column.
					writeMiscResults(new string[] {searchFile.Name, xReader.LineNumber.ToString(), xReader.Name, "No link defined" , xReader.ReadString()});
				}

					//Check non-empty attributes
				else if (xReader.IsStartElement()
					&& (idVal = xReader.GetAttribute("link")) != null)
                {
					//DEVNOTE: Blank value for attribute link?
					if (idVal == string.Empty)
					{
						writeMiscResults(new string[] {searchFile.Name, xReader.LineNumber.ToString(), xReader.Name, "No link defined" , xReader.ReadString()});
					}

					//PDF
					else if (idVal.ToLower().EndsWith("pdf".ToLower()))
					{
						string errorMsg = string.Empty;
						if (xReader.Name.ToLower() == "Hyperlink".ToLower())
						{
							//Check PDF ref exists, otherwise flag dead link
							FileInfo pdfFile = new FileInfo(sourcePath + "/" + fileModule + "/" + idVal);
							if (!pdfFile.Exists)
							{
								errorMsg = "PDF reference not found!";
								writeMiscResults(new string[] {searchFile.Name, xReader.LineNumber.ToString(), xReader.Name, errorMsg, idVal});
							}
						}
						else
						{
							errorMsg = "PDF reference defined here!";
							writeMiscResults(new string[] {searchFile.Name, xReader.LineNumber.ToString(), xReader.Name, errorMsg, idVal});
						}
					}

					//DEVNOTE: Check for whitespace. If exists, takes precedence over other rules
					else if (idVal.ToLower().IndexOf(" ".ToLower()) != -1)
					{
						writeMiscResults(new string[] {searchFile.Name, xReader.LineNumber.ToString(), xReader.Name, "White space present", idVal});
					}

					//External link defined OUTSIDE Hyperlink
					else if (idVal.ToLower().StartsWith("http://".ToLower())
						|| idVal.ToLower().StartsWith("https://".ToLower())
						|| idVal.ToLower().StartsWith("mailto:".ToLower()))

					{	
						string errorMsg = string.Empty;
						if (xReader.Name.ToLower() == "Hyperlink".ToLower())
						{
							// continue moves to the next Read, so http, https and mailto targets
							// are accepted inside a Hyperlink.
							continue;
						}
						errorMsg = "Target should not be online";
						writeMiscResults(new string[] {searchFile.Name, xReader.LineNumber.ToString(), xReader.Name, errorMsg , idVal});
					}

					//External link without http
					else if (idVal.ToLower().StartsWith("www.".ToLower()))
					{
						string errorMsg = string.Empty;
						if (xReader.Name.ToLower() == "Hyperlink".ToLower())
						{
							errorMsg = "External link does not start with http://";
						}
						else
						{
							errorMsg = "Should not be an online target";
						}
						writeMiscResults(new string[] {searchFile.Name, xReader.LineNumber.ToString(), xReader.Name, errorMsg , idVal});
					}

					//Check images that do not start with "topic"
					else if (xReader.Name.ToLower().IndexOf("Image".ToLower()) != -1)
					{
						// HeadingImage paths are resolved from the sourcePath root; any other
						// element whose name contains "Image" is resolved in the module folder.
						if (xReader.Name.ToLower() == "HeadingImage".ToLower())
						{
							filePath = sourcePath + "/" + idVal;
						}
						else
						{
							filePath = sourcePath + "/" + fileModule + "/" + idVal;
						}
						FileInfo imageFile = new FileInfo(filePath);
						if (!imageFile.Exists)
						{
							writeMiscResults(new string[] {searchFile.Name, xReader.LineNumber.ToString(), xReader.Name, "Image not found" , idVal});
						}
					}

					//Check only for invalid characters in attribute LINK
					else if (isPreConvert)
					{
						// Pre-conversion: a '#' is flagged except on Hyperlink and Popup. A link
						// without ".xml" is taken as a topicID that must appear as a map id.
						if (idVal.ToLower().IndexOf("#".ToLower()) != -1)
						{
							//Popups do not have hyperlink values defined, so do not check these
							if (xReader.Name.ToLower() != "Hyperlink".ToLower()
								&& xReader.Name.ToLower() != "Popup".ToLower())
							{
								writeMiscResults(new string[] {searchFile.Name, xReader.LineNumber.ToString(), xReader.Name, "Invalid character found: '#'" , idVal});
							}
						}

							//Check internal links
						else if (idVal.ToLower().IndexOf(".xml".ToLower()) == -1
							&& (xReader.Name.ToLower() != "Hyperlink".ToLower()
							|| xReader.Name.ToLower() != "Popup".ToLower()))
						{
							//Check that topicID being referenced exist
							bool hyperlinkIsValid = isTopicIDValid(idVal, map);
							if (!hyperlinkIsValid )
							{
								writeMiscResults(new string[] {searchFile.Name, xReader.LineNumber.ToString(), xReader.Name, "No target topicID defined" , idVal});
							}
						}
						else
						{
							//Link to a file. If file does not exist, checked in postLinkTest
						}
					}

						//Post link test
					else
					{
						//Check that file referenced exists and that anchor exists in file
						if (idVal.ToLower().IndexOf(".xml".ToLower()) != -1)
						{
							string fileName = idVal;
							string anchored = string.Empty;
							int indexOfAnchor = fileName.IndexOf("#");
							if (indexOfAnchor != -1)
							{
								fileName = idVal.Remove(indexOfAnchor, idVal.Length - indexOfAnchor);
								anchored = idVal.Substring(indexOfAnchor + 1);
							}
					
							//Check that file exists
							FileInfo hyperlinkFile = new FileInfo(sourcePath + "/" + fileModule + "/" + fileName);
							if (!hyperlinkFile.Exists)
							{
								writeMiscResults(new string[] {searchFile.Name, xReader.LineNumber.ToString(), xReader.Name, "Target file does not exist" , idVal});
							}
							else
							{
								//Check if file has anchor
								if (anchored == string.Empty)
								{
									// An existing file with no anchor needs no more checking.
									continue;
								}
								StreamReader sReader = new StreamReader(hyperlinkFile.FullName);
								string line = string.Empty;
								bool targetIDExists = false;
								while ((line = sReader.ReadLine()) != null)
								{
									// The anchor must appear as topicID="anchor" somewhere in the
									// target file, ignoring case.
									if (line.ToLower().IndexOf("topicID=\"".ToLower() + anchored.ToLower() + "\"".ToLower()) != -1)
									{
										targetIDExists = true;
									}
								} 
								sReader.Close();
								if (!targetIDExists)
								{
									writeMiscResults(new string[] {searchFile.Name, xReader.LineNumber.ToString(), xReader.Name, "No such anchor in target file" , idVal});
								}
							}
						}
					}
				}

            } 
			xReader.Close();
		}

		/// <summary>
		/// Reads the whole map file on every call. It returns true at the first element named map
		/// (any case) whose id equals topicID exactly, so "T1" matches id="T1" but not id="t1".
		/// </summary>
		private bool isTopicIDValid(string topicID, HelpMapping mapping)
		{
			XmlTextReader xReader = new XmlTextReader(mapFilePath);
			xReader.XmlResolver = null;
			while (xReader.Read()) 
			{   
				if (xReader.IsStartElement()
					&& xReader.Name.ToLower() == "map".ToLower())
				{
					string mapID = xReader.GetAttribute("id");
					if (mapID != string.Empty && mapID == topicID)
					{
						xReader.Close();
						return true;
					}
				}
			}
			xReader.Close();
			return false;
		}
		
		private void ui_btn_postConvLinkTest_Click(object sender, System.EventArgs e)
		{
			linkTest(false, "All links OK!");
		}

		private void linkTest(bool isPreConvert, string okMessage)
		{
			HelpMapping mapping;
			// A missing folder or malformed file that stops the map from being built is reported.
			try
			{
				// If the mapping cannot be built, the run stops before the results are cleared, so
				// the previous rows stay.
				mapping = new HelpMapping(sourcePath,modules, mapFilePath);
			}
			catch(Exception exc)
			{
				MessageBox.Show("LinkTest error\n" + exc.Message);
				return;
			}

			setMiscResultsCols(new string[] {"File", "Line #", "Tag", "Error", "Text"});
			clearMiscResults();
			setWaitingCursor();
	
			foreach (string fileModule in modules)
			{
				try 
				{
					DirectoryInfo dInfo = new DirectoryInfo(sourcePath + "/" + fileModule);
					FileInfo[] fileList = dInfo.GetFiles("*.xml");
					foreach (FileInfo fInfo in fileList)
					{
						try
						{	
							// A file that throws is reported and the rest of the module is still
							// scanned.
							findLinkRefs(fInfo, fileModule, isPreConvert, mapping);
						}
						catch(Exception exc)
						{
							MessageBox.Show("Error finding link references in file:\n" + fInfo.Name + "\n" + exc.ToString());
						}
					}
				}
				catch(Exception exc)
				{
					MessageBox.Show("LinkTest error\n" + exc.Message);
				}		
			}

			//Clean-up
			resizeMiscResultsCols();
			setDefaultCursor();
			isEmptyMiscResults(okMessage);
		}

		private void btnFindFiles_Click(object sender, System.EventArgs e) {
			ArrayList stats = new ArrayList();
			try
			{
				// If the report throws, the message is shown and the table below is still redrawn
				// with headers but no rows.
				FileUsageReport reporter = new FileUsageReport(sourcePath, modules, mapFilePath, etaxSourcePath);
				stats = reporter.GetFileUsageReport(cbSearchTOC.Checked, cbSearchContent.Checked, cbSearchApp.Checked);
			}
			catch (Exception exception)
			{
				MessageBox.Show(exception.Message);
			}

			ui_lsv_fileusage.Columns.Clear();
			ui_lsv_fileusage.Items.Clear();

			ui_lsv_fileusage.Columns.Add("Ref in TOC", 70, HorizontalAlignment.Left);
			ui_lsv_fileusage.Columns.Add("Ref in Content Files", 110, HorizontalAlignment.Left);
			ui_lsv_fileusage.Columns.Add("Ref in Application", 100, HorizontalAlignment.Left);
			ui_lsv_fileusage.Columns.Add("File Name", 1000, HorizontalAlignment.Left);

			foreach (FileUsageStats stat in stats)
			{
				string[] output = new string[4];
				// The tooltip lists "Table of Contents" first, then referencing content files,
				// then application files, one per line. The CSV export reuses it as its last
				// column.
				string toolTip = "";
				if (stat.UsageTOC)
				{
					output[0] = "True";
					toolTip += "Table of Contents\r\n";
				}
				else
				{
					output[0] = "False";
				}
				if (stat.UsageContentFiles.Count > 0)
				{
					output[1] = "True";
					foreach (string file in stat.UsageContentFiles)
					{
						toolTip = toolTip + file + "\r\n";
					}
				}
				else
				{
					output[1] = "False";
				}
				if (stat.UsageApplication.Count > 0)
				{
					output[2] = "True";
					foreach (string file in stat.UsageApplication)
					{
						toolTip = toolTip + file + "\r\n";
					}
				}
				else
				{
					output[2] = "False";
				}
				output[3] = stat.FullName();
				ListViewItem item = new ListViewItem(output);
				item.ToolTipText = toolTip;
				ui_lsv_fileusage.Items.Add(item);
			}
		}

		private void ui_lsv_fileusage_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e) {
			// The sorter is kept between clicks, so a second click on its column reverses the order.
			ListViewSorter sorter = ui_lsv_fileusage.ListViewItemSorter as ListViewSorter ?? new ListViewSorter();
			ui_lsv_fileusage.ListViewItemSorter = sorter;
			// Clicking the sorted column again flips the order; a different column starts
			// descending.
			if(sorter.LastSort==e.Column) {
				if(ui_lsv_fileusage.Sorting==SortOrder.Ascending) 
					ui_lsv_fileusage.Sorting=SortOrder.Descending;
				else
					ui_lsv_fileusage.Sorting=SortOrder.Ascending;
			} else {
				ui_lsv_fileusage.Sorting=SortOrder.Descending;
			}
			sorter.ByColumn = e.Column;
			sorter.LastSort = e.Column;
			ui_lsv_fileusage.Sort();
		}

		private void btnSaveToCSV_Click(object sender, System.EventArgs e)
		{
			FileStream fs=null;
			// A file that cannot be written is reported, and the stream is closed either way.
			try
			{
				fs=new FileStream("C:\\FileUsageOutput.csv",FileMode.Create);
				StreamWriter sw =new StreamWriter(fs);
				
				// Each sub-item is written followed by ", ", then the tooltip with its line breaks
				// replaced by '|'. A tooltip "Table of Contents\r\nmod/a.xml\r\n" becomes "Table
				// of Contents|mod/a.xml|". FileMode.Create replaces an existing file.
				sw.Write("Ref in TOC, Ref in Content Files, Ref in Application, File Name, Referencing Files\r\n");
				foreach (ListViewItem item in ui_lsv_fileusage.Items)
				{
					foreach (ListViewItem.ListViewSubItem subitem in item.SubItems)
					{
						sw.Write(subitem.Text + ", ");
					}
					sw.Write(item.ToolTipText.Replace("\r\n", "|"));
					sw.Write("\r\n");
				}
				// Closing only fs would not empty sw's buffer, so sw is flushed before the finally
				// block closes the stream.
				sw.Flush();
			}
			catch(Exception exc)
			{
				MessageBox.Show(exc.Message);
			}
			finally
			{
				fs?.Close();
			}
		}
	}  
}
