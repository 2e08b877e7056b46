using System;
using System.Collections;
using System.Xml;
using System.IO;
using System.Web;

namespace etaxHelpUtility;

/// <summary>
/// This class is generates a javascript file that is used to create the contents
/// heirarchy for the left navigation.
/// </summary>
public class ContentsCacheBuilderTester
{
	private static void Main(string[] args)
	{
		new ContentsCacheBuilder(@"C:\Projects\etax2008_R1_dev\Tax_Client\Source\Help\content_cache.js",@"C:\Projects\etax2008_R1_dev\Tax_Client\Source\Help\contents.xml");
	}
}

public class ContentsCacheBuilder
{
	private string _destinationFile;
	private string _sourceContentsFile;
	private SortedList _contentsCache;
	public ContentsCacheBuilder(string targetFile, string sourceContentsFile)
	{
		_destinationFile=targetFile;   // file to be output
		_sourceContentsFile=sourceContentsFile; //source table of contents data
		_contentsCache = new SortedList();
		
		createCacheStructure();    //create the contents of the output file
		outputContentsCache();     //write to file
	}
	
	/// <summary>
	/// This method processes the Table Of Contents xml.
	/// The javascript structure being built is as follows:
	/// contentCache = Array(): sorted list of header page
	///		"file.html" where "file.html" is header in toc
	///		"" if not header page
	///			"#anchor" = Array reversePathBack topic is in
	///				null (needed by server-side structure)
	/// Array that represents pathBackTopic takes the form that the leftnav popup
	/// uses.  For example: Array(0="home page under root", 1="first header under
	/// root".  In otherwords a list of titles. 
	/// Sample Entry:
	/// contentCache["index.html"]["#top"]=new Array(null,new Array("general tax advice","section one"))
	/// </summary>
	private void createCacheStructure()
	{
		XmlDocument toc = new XmlDocument();
		toc.Load(_sourceContentsFile);
		// Only the first Contents element is walked; a file without one gives a null root.
		XmlNode root = toc.GetElementsByTagName("Contents").Item(0);
		
		
		iterateTableOfContents(root, new string[] {});
	
		
	}
	
	/// <summary>
	/// Recursive method to process the table of contents xml.
	/// </summary>
	/// <param name="pivotNode">Node of rooted Table of Contents</param>
	/// <param name="pathBackToRoot">Array building path to root in toc</param>
	private void iterateTableOfContents(XmlNode pivotNode, String[] pathBackToRoot)
	{
		foreach(XmlNode node in pivotNode.ChildNodes)
		{
			if(node.Name.Equals("Book"))  //Hit a header page (actually contains a page).
			{
				// A Book's first child is assumed to be its title and a Page's last child its URL,
				// so child order in contents.xml matters.
				string headerTitle=node.FirstChild.InnerText;  //first child contains the title
				// The new title goes first, so the path runs from the nearest header back to the
				// root, as the left navigation expects.
				String[] newPath = new String[pathBackToRoot.Length+1];
				newPath[0] = headerTitle;      //new path
				pathBackToRoot.CopyTo(newPath,1);
				iterateTableOfContents(node, newPath);   //recurse down child nodes
			}
			else if (node.Name.Equals("Page"))  //Hit a page
			{
				string pageURL = node.LastChild.InnerText;  //last child contains url
				string[] urlByAnchor = splitURL(pageURL);   //seperate url and anchor.
				addToCache(urlByAnchor[0],urlByAnchor[1],pathBackToRoot);  //add to structure
			}
		}
	}
	
	/// <summary>
	/// Splits the URL passed.
	/// </summary>
	/// <param name="url">URL to be split</param>
	/// <returns>String Array{blah.html,#anchor}.  If no anchor exists array contains string.empty;
	/// </returns>
	private string[] splitURL(string url)
	{
		string[] toReturn = new string[2];
		
		// Splits at the first '#' only, so "a.html#x#y" gives "a.html" and "x#y"; the anchor has
		// no leading '#'.
		string[] result = url.Split(new char[] {'#'},2);
		if(result.Length<2)
		{
			toReturn[1] = string.Empty;
		}
		// With no '#', only slot 0 is overwritten and slot 1 keeps the empty string set above.
		result.CopyTo(toReturn,0);
		return toReturn;
	}
	
	/// <summary>
	/// Method used to build cache structure.
	/// </summary>
	/// <param name="urlNoAnchor">url that has anchor removed</param>
	/// <param name="anchor">anchor to url</param>
	/// <param name="reversePathToPage">path back to root as array</param>
	private void addToCache(string urlNoAnchor, string anchor, String[] reversePathToPage)
	{
		if(!_contentsCache.Contains(urlNoAnchor))
			_contentsCache.Add(urlNoAnchor, new SortedList());  //root add
		
		SortedList slURLNoAnchorChild = (SortedList) _contentsCache[urlNoAnchor];  //sorted URL children
		// When a page and anchor appear twice in the contents, the first path found wins and later
		// ones are dropped.
		if(!slURLNoAnchorChild.Contains(anchor))
		{
			slURLNoAnchorChild.Add(anchor, reversePathToPage);  //add anchor structure containing path
		}
	}
	
	/// <summary>
	/// Writes the javascript structure out to a file.
	/// </summary>
	private void outputContentsCache()
	{
		// Keys and titles are escaped for the script's double-quoted strings, so a quote or
		// backslash in a title stays part of the title.
		TextWriter contentsFile= new StreamWriter(_destinationFile);
		contentsFile.WriteLine("var contentCache = new Array()");
		
		foreach(DictionaryEntry entry in _contentsCache)
		{
			string url = HttpUtility.JavaScriptStringEncode(entry.Key.ToString());
			contentsFile.WriteLine("contentCache[\""+url+"\"]=new Array()");
			SortedList urlAnchor = (SortedList) entry.Value;
			foreach(DictionaryEntry childEntry in urlAnchor)
			{
				// The null first element is a placeholder the page script expects before the title
				// path.
				contentsFile.Write("contentCache[\""+url+"\"][\""+HttpUtility.JavaScriptStringEncode(childEntry.Key.ToString())+"\"]=new Array(null,new Array(");
				bool firstLoop = true;
				foreach(string pathEntry in (string[]) childEntry.Value)
				{
					if(!firstLoop)
						contentsFile.Write(",");
					firstLoop=false;

					contentsFile.Write("\""+HttpUtility.JavaScriptStringEncode(pathEntry)+"\"");
				}
				contentsFile.WriteLine("))");
			}
			
		}
		contentsFile.Close();
	}
	
}
