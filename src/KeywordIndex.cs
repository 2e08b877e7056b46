using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Web;

namespace etaxHelpUtility;

/// <summary>
/// Process each xml file that is passed in when constructed.  It looks for the queries in the xml
/// and constructs a keyword index that points to the map ids.
/// </summary>
internal class KeywordIndex
{
	/// <summary>
	/// Top-level keyword lookup ignores case, but nested keyword lists use the default comparer,
	/// which does not.
	/// </summary>
	SortedList keywords= new SortedList(StringComparer.OrdinalIgnoreCase);
	SortedList searchFiles;
	searchFileBuilder sfb;
	string sourcePath;
	/// <summary>
	/// Namespace must match the one the content files and the "hf" prefix in queries use.
	/// </summary>
	string ns = "http://a";
	string currentFileTitle;
	SortedList queries;
	public KeywordIndex(string sourcePath, string[] modules, SortedList searchFiles, SortedList queries, etaxApplications application)
		
	{
		this.sourcePath=sourcePath;  //directory with search files.
		this.searchFiles=searchFiles;  //list containning file names;  works with sourcePath variable
		this.queries=queries;  //queries used to find keywords when processing searchfiles
		//Process the files 
		for(int k=0; k < modules.Length;k++)
		{
			sfb = (searchFileBuilder)searchFiles[modules[k]];
			for(int i=0; i < sfb.files.Length; i++)
			{
				processFile(i, modules[k]);
			}	
		}
		try
		{
			// Output name is the application value followed by "_index.xml"; write errors are only
			// printed.
			using XmlTextWriter xmlS = new XmlTextWriter(sourcePath+Path.DirectorySeparatorChar+application+"_index.xml",null);  //create destination file.
			xmlS.WriteStartDocument();   //xml decleration
			xmlS.WriteStartElement("Keywords");    //root
			printKeywords(keywords,xmlS);  //method to write all nodes
			xmlS.WriteEndDocument();   //closing root
			xmlS.Close();  //close filestream 
		}	
		catch(Exception e)
		{
			Console.WriteLine(e.Message);
		}
	}

	private void processFile(int fileIndex,string module)
	{
		XmlTextReader Xreader = null;
		try
		{
			//Pass queries instead of base query
			foreach(DictionaryEntry Entry in queries)
			{
				// Path joins sourcePath and module with no separator, so sourcePath must end with
				// one; each query reopens the file.
				Xreader = new XmlTextReader(File.OpenRead(sourcePath+module+Path.DirectorySeparatorChar+sfb.files[fileIndex].Name));
				Xreader.XmlResolver =null;
				getKeywords(fileIndex,module,Xreader,Entry.Key.ToString(),Entry.Value.ToString());  //put in recursive method to get all children and add keywords.
				Xreader.Close();  //close stream to file after finished searching
			}
		}
		catch(Exception e)
		{
			// An unreadable file is reported, closed and skipped, so the index is built from the
			// remaining files.
			Console.WriteLine(e.Message);
			Xreader?.Close();
		}
	}
	
	private void getKeywords(int fileIndex,string module,XmlReader rdr, string strExpression, string headingName)
	{
		XPathNodeIterator iterator;
		iterator = doXPathQuery(rdr,strExpression);
		while(iterator.MoveNext())
		{
			XPathNavigator queryMatch=iterator.Current;
			XPathNodeIterator children,headings;   //children: the heading, then the keyword element; headings: the heading or its variant.
			
			string fileTitle="";  //title to file and keyword (Set by the file's heading)
			string topicID="";    //topic Id attribute of current Heading Element

			children = queryMatch.SelectChildren(headingName,ns);  //First child of query element
			// Falls back to the "_noToC" variant when the plain heading name is absent.
			headings = children;   //If headingName is a match use it otherwise use a variant.
			if(children.Count == 0)
				headings = queryMatch.SelectChildren(headingName+"_noToC",ns);  //try a variant

			if(headings.Count !=0)
			{
				headings.MoveNext();
				// currentFileTitle carries across matches, so Heading1 queries must run before
				// lower headings for titles to be right.
				if(headingName == "Heading1")
					currentFileTitle = headings.Current.Value;

				fileTitle=currentFileTitle;	
				topicID=headings.Current.GetAttribute("topicID","");  //mapID


			}
			children=queryMatch.SelectChildren("Keywords",ns);  //Keyword Element (following sibling) variable is reused
			
			if(children.Count != 0)
			{			
				children.MoveNext();
				
				XPathNavigator keywordsElement = children.Current;
				
				XPathNodeIterator Keys=keywordsElement.SelectChildren("Keyword",ns);
				for(int i=0; i < Keys.Count;i++)
				{
					Keys.MoveNext();
					
					// With no heading found, the topic ID is empty and the link ends in a bare
					// '#'.
					this.addKwEntry(Keys.Current.Value,fileTitle,module+"\\"+sfb.files[fileIndex].Name+"#"+topicID,keywords);
				}
			}
		}
	}

	private void addKwEntry(string keyword, string topicName, string link, SortedList dest)
	{
		string[] kwList;   //String list of keywords
		string restOfKw;  //String of trailing dependent keyword
		
		// '>' nests keywords, so "tax>income>wages" files the link under wages within income
		// within tax.
		kwList=keyword.Split('>');  //seperates the dependent(s)
		if(dest.ContainsKey(kwList[0]))  //checks to see if already exists
		{		
			//string[0] will always have a value.
			if(kwList.Length == 1)
			{
				// A link already filed under this keyword keeps its first title; the link leads to
				// that topic.
				if(!((Keyword)dest[kwList[0]]).entries.ContainsKey(link))
					((Keyword)dest[kwList[0]]).entries.Add(link,topicName);
			}
			else	//no => go into subsort
			{
				restOfKw=kwList[1];
				for(int i=2; i < kwList.Length;i++)
				{
					restOfKw=restOfKw + ">" + kwList[i];
				}
				addKwEntry(restOfKw,topicName,link,((Keyword)dest[kwList[0]]).keywords);
			}
		}
		else
		{
			Keyword kw = new Keyword();
			kw.keywords=new SortedList();
			kw.entries=new SortedList();
			
			if(kwList.Length == 1)
			{
				kw.entries.Add(link,topicName);
			}
			else	//no => go into subsort
			{
				restOfKw=kwList[1];
				for(int i=2; i < kwList.Length;i++)
				{
					restOfKw=restOfKw + ">" + kwList[i];
				}
				addKwEntry(restOfKw,topicName,link,kw.keywords);
			}

			dest.Add(kwList[0],kw);
		}
	}

	/// <summary>
	/// Takes an xpath formatted search string and performs a <B>doc(...)</B> query
	/// </summary>
	/// <param name="rdr">XmlReader stream for xml file</param>
	/// <param name="expression">Search String</param>
	/// <returns>XPathNodeIterator containing results.</returns>
	private XPathNodeIterator doXPathQuery(XmlReader rdr,string expression)
	{
		//Create a namespall manager to add namespace support.  
		XmlNamespaceManager nsmgr = new XmlNamespaceManager(rdr.NameTable);
		nsmgr.AddNamespace("hf",ns);
		
		//Create doc object for the file being searched quick and easy way to 
		//create a navigator for querys.
		XPathDocument doc = new XPathDocument(rdr);
		XPathNavigator nav = doc.CreateNavigator();
		
		//Create object and add nsmgr 
		XPathExpression expr=nav.Compile(expression);
		expr.SetContext(nsmgr);
		
		//Do the query
		return nav.Select(expr);
	}
	
	/// <summary>
	/// Method to write the keywords, their entries and their dependent keywords as xml.
	/// Keywords with an empty name are skipped.
	/// </summary>
	/// <param name="keywords"></param>
	private void printKeywords(SortedList keywords,System.Xml.XmlWriter xw)
	{		
		foreach (DictionaryEntry entry in keywords)
		{
			// Empty names, such as from "a>>b" or a leading '>', are not written, and their child
			// keywords are dropped with them.
			if(entry.Key.ToString() == string.Empty)
				continue;

			xw.WriteStartElement("keyword");
			xw.WriteStartElement("name");
			xw.WriteString(entry.Key.ToString());
			xw.WriteEndElement();

			Keyword kw = (Keyword)entry.Value;
				foreach(DictionaryEntry item in kw.entries)
				{					
					xw.WriteStartElement("entry");
					xw.WriteElementString("topicName",item.Value.ToString());
					xw.WriteElementString("link",item.Key.ToString());
					xw.WriteEndElement();
				}
				if(kw.keywords.Count != 0)
				{
					printKeywords(kw.keywords, xw);
				}
			xw.WriteEndElement();
		}
	}
}
