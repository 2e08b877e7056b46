/*
 * Generates the help navigator HTML page. The constructor does all the work: it builds the page
 * into a StringBuilder through an HtmlTextWriter and then writes it to the output path, so
 * creating the object is the only call needed. The head carries global script variables, script
 * and stylesheet references, and a per-module search loader. The body holds a tab row and panes
 * for contents, the keyword index and search. The contents pane is rendered recursively from the
 * contents XML and the index pane from the index XML, with shared counters numbering books and
 * pages in document order.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Xml;
using System.IO;

namespace etaxHelpUtility
{
    /// <summary>
    /// Holds the paths, options and running counters for one page build. Every method writes into
    /// the same HtmlTextWriter, so begin and end tag calls must stay balanced across methods for
    /// the markup to nest correctly.
    /// </summary>
    public class NavigatorBuilder
    {
        /// <summary>
        /// Loaded as XML for the contents pane; only its last path segment is written into the page
        /// as contentsSourceFile.
        /// </summary>
        private string _pathToContentsFile;
        /// <summary>
        /// Loaded as XML for the index pane; only its last path segment is written into the page as
        /// indexSourceFile.
        /// </summary>
        private string _pathToIndexFile;
        private string _pathToOutputHtmlFile;
        /// <summary>
        /// Module names. Each one becomes a test(...) call and a search-cache loader block, and
        /// "bb" among them sets isServer.
        /// </summary>
        private string[] _modules;
        /// <summary>
        /// True when a content cache file name was given; book children are then left out of the
        /// contents pane.
        /// </summary>
        private bool _buildRootNodesOnly;
        private string _contentCacheFileName;
        /// <summary>
        /// Pixel step for each nesting level of contents and index entries.
        /// </summary>
        private int _indentWidth = 17;
        /// <summary>
        /// Next book number, taken and incremented for each Book element in depth-first document
        /// order, so the first top-level book is 0 and its first sub-book is 1.
        /// </summary>
        private int _bookID = 0;
        /// <summary>
        /// Next page number, starting at 1. Each contents page uses the current value for both its
        /// pid_ anchor name and its swapCurrentPage call before the value is incremented.
        /// </summary>
        private int _pageID = 1;
        /// <summary>
        /// Set when the module list holds "bb"; it suppresses both the Index tab and the index
        /// pane.
        /// </summary>
        private bool isServer = false;

        /// <summary>
        /// Does the whole build. The flags are derived from the arguments before buildHTMLPage
        /// runs, since both the head and the body read them.
        /// </summary>
        public NavigatorBuilder(string pathToContents, string pathToIndex
            , string outputPath, string[] modules, string contentCacheFile)
        {
            _pathToContentsFile = pathToContents;
            _pathToIndexFile = pathToIndex;
            _pathToOutputHtmlFile = outputPath;
            _modules = modules;
            // Example: passing "content_cache.js" sets root-only mode and adds that script to the
            // head, while an empty name gives the full nested tree.
            if (contentCacheFile == string.Empty) {
                _buildRootNodesOnly = false;
            } else {
                _buildRootNodesOnly = true;
                
            }
            _contentCacheFileName = contentCacheFile;

            // Every module is checked, so "bb" anywhere in the list sets the flag; a null modules
            // array throws here.
            foreach (string module in modules) {
                if (module.Equals("bb")) {
                    isServer = true;
                }
            }
            // The page is built into memory first, and the output file is opened only to write it
            // in one call, so a failure during the build leaves the earlier file as it was.
            StringBuilder stringBuilder = new StringBuilder();
            StringWriter stringWriter = new StringWriter(stringBuilder);
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);
            buildHTMLPage(writer);
            // A StreamWriter opened on a path replaces any existing file and writes UTF-8.
            StreamWriter sr = new StreamWriter(_pathToOutputHtmlFile);
            sr.Write(stringBuilder.ToString());
            sr.Close();
        }
        
        /// <summary>
        /// Writes the doctype line as raw text, then opens html, writes the head and then the body,
        /// and closes html with the final RenderEndTag.
        /// </summary>
        private void buildHTMLPage(HtmlTextWriter writer)
        {
            writer.WriteLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
            writer.RenderBeginTag(HtmlTextWriterTag.Html);
            
            buildNavigatorHeader(writer);
            buildNavigatorBody(writer);
            
            writer.RenderEndTag();
        }
        
        /// <summary>
        /// Builds the head in a fixed order: global arrays, shared script files, the optional
        /// content cache, the module loader script, the source-file variables, the stylesheet and
        /// the IE-only styles.
        /// </summary>
        private void buildNavigatorHeader(HtmlTextWriter writer) {
            writer.RenderBeginTag(HtmlTextWriterTag.Head);            
            
            
            // indexArray and filesArray are declared before any script that fills them; each
            // module's searchfiles.js assigns filesArray["module"], so this array must already
            // exist.
            buildJavaScript(writer, new string[] {  "var indexArray = new Array()",
                                                    "var filesArray = new Array()" });


            buildJavaScriptReference(writer, "navigator.js");
            buildJavaScriptReference(writer, "checkModules.js");
            buildJavaScriptReference(writer, "standAloneFuncts.js");
            buildJavaScriptReference(writer, "redirect.js");
            buildJavaScriptReference(writer, "tocState.js");
            buildJavaScriptReference(writer, "loadContents.js");
            buildJavaScriptReference(writer, "index.js");
            buildJavaScriptReference(writer, "search.js");
            buildJavaScriptReference(writer, "dom.js");
            // In root-only mode the contents pane holds just top-level entries, and the cache
            // script named in the constructor is loaded alongside the other scripts.
            if (_buildRootNodesOnly)
            {
                buildJavaScriptReference(writer, _contentCacheFileName);
            }

            // Sized exactly: one heading line, one test line per module, two lines opening the
            // function, four lines per module inside it and four closing lines, giving 5 * n + 7.
            // With two modules that is 17 entries, all filled.
            string[] javaScript = new string[5 * _modules.Length + 7];
            int javaScriptCounter = 0;
            
            javaScript[javaScriptCounter++] = "// Check the modules are present";
            foreach (string module in _modules)
            {
                // Module names go into the script as given, inside single quotes.
                javaScript[javaScriptCounter++] = "test('" + module + "')";
            }
            // loadSearchCache resets both result caches for each module and pulls in the module's
            // search scripts from its own folder. It finally hides the searchLoading element
            // written in the search pane.
            javaScript[javaScriptCounter++] = "function loadSearchCache()";
            javaScript[javaScriptCounter++] = "{";
            foreach (string module in _modules)
            {
                javaScript[javaScriptCounter++] = "resultCache['" + module + "'] = new Array()";
                javaScript[javaScriptCounter++] = "resultCacheExact['" + module + "'] = new Array()";

                // Paths are relative to the page; for example, module "aa" loads aa/searchindex.js
                // and aa/searchfiles.js.
                javaScript[javaScriptCounter++] = "includejs('" + module + "/" + "searchindex.js')";
                javaScript[javaScriptCounter++] = "includejs('" + module + "/" + "searchfiles.js')";
            }
            javaScript[javaScriptCounter++] = "// Hide the 'please wait' element";
            javaScript[javaScriptCounter++] = "var loadingDiv = ge(\"searchLoading\")";
            javaScript[javaScriptCounter++] = "loadingDiv.style.display = \"none\"";
            javaScript[javaScriptCounter++] = "}";
            buildJavaScript(writer, javaScript);

            // Only the file name is written into the page, so the index and contents XML must sit
            // beside the generated HTML. Paths are split on the platform's separator.
            string[] indexPathSeparated = _pathToIndexFile.Split(new char[] { Path.DirectorySeparatorChar });
            // The last segment is the file name; a path without a separator is used whole.
            string indexPath = indexPathSeparated[indexPathSeparated.Length - 1];


            string[] contentsPathSeparated = _pathToContentsFile.Split(new char[] { Path.DirectorySeparatorChar });
            string contentsPath = contentsPathSeparated[contentsPathSeparated.Length - 1];

            // These lines set the source-file variables and call importXML on the contents file
            // name while the head is parsed.
            buildJavaScript(writer, new string[] {  "indexSourceFile = \"" + indexPath + "\";",
                                                    "contentsSourceFile = \"" + contentsPath + "\";",
                                                    "contentsXMLdoc = importXML(contentsSourceFile, tocSourceFileParams);"});

            // The stylesheet link comes after the scripts and before the IE conditional blocks, so
            // the conditional rules come later in the cascade.
            buildCSSReference(writer, "navigation.css");
            // CSS Hack
            buildCSSHack(writer);
        
            writer.RenderEndTag();
            writer.WriteLine();
        }

        /// <summary>
        /// This method writes a specific bit of code in the html header that
        /// is found through extensive testing of IE 6 & 7 CSS rendering.
        /// </summary>
        private void buildCSSHack(HtmlTextWriter writer)
        {
            // The first conditional block applies only to IE versions below 7. It sizes the panes
            // with CSS expressions based on the body or parent height, and its ids match the divs
            // written for the panes.
            writer.WriteLine("<!--[if lt IE 7]>");
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/css");
            writer.RenderBeginTag(HtmlTextWriterTag.Style);
            
            writer.WriteLine("#contents, #index, #search{ height:expression(document.body.clientHeight-31); }");
            writer.WriteLine("#index { width:expression(document.body.clientWidth-4); }");
            writer.WriteLine("#indexRemainderDiv { height:expression(parentNode.clientHeight-45); }");
            writer.WriteLine("#remainderDiv { height:expression(parentNode.clientHeight-52); }");
            writer.WriteLine("#middleDiv { top: 0px; height:expression(parentNode.clientHeight*0.3-28); }");
            writer.WriteLine("#bottomDiv { bottom: 0px; height:expression(parentNode.clientHeight*0.7-28); }");

            writer.RenderEndTag();
            writer.WriteLine("<![endif]-->");

            // The second block applies to every IE version and gives the three search-pane titles
            // a top border.
            writer.WriteLine("<!--[if IE]>");
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/css");
            writer.RenderBeginTag(HtmlTextWriterTag.Style);
            
            writer.WriteLine("#middleTitle , #bottomTitle, #topTitle { border-top: 2px solid black; }");

            writer.RenderEndTag();
            writer.WriteLine("<![endif]-->");
        }

        
        /// <summary>
        /// Writes the body: a tab table, then the panes in tab order (Contents, Index, Search),
        /// with Index skipped in server mode. The last two RenderEndTag calls close the wrapper div
        /// and the body.
        /// </summary>
        private void buildNavigatorBody(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "body");
            // On load, the body sets the location of the parent's showframe frame to the parent's
            // targetPage value.
            writer.AddAttribute("onload", "parent.showframe.location.href=parent.targetPage");
            writer.RenderBeginTag(HtmlTextWriterTag.Body);
            // A full-height, relatively positioned wrapper holds the tabs and all panes.
            writer.AddAttribute(HtmlTextWriterAttribute.Style, "height:100%;position:relative;");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            buildJavaScriptReference(writer, "wz_tooltip.js");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "tabsI");
            writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            // Widths are pixel strings for the cells. Contents is the one tab marked selected,
            // matching the contents pane that starts visible.
            buildTabCells(writer, "70", "Contents");
            writer.WriteLine();

            if (!isServer) {
                buildTabCells(writer, "45", "Index");
                writer.WriteLine();
            }

            buildTabCells(writer, "60", "Search");
            // The filler cell takes the rest of the 100% wide table after the tab cells. The three
            // RenderEndTag calls that follow close this cell, the row and the table.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "fillerCell");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            writer.Write("&nbsp;");
            writer.RenderEndTag();
            writer.RenderEndTag();
            writer.RenderEndTag();
            writer.WriteLine();
            buildContentsDiv(writer);
            // The Index tab's changePage('index') target: the keyword index, read from the index
            // file.
            if (!isServer) {
                buildIndexDiv(writer);
            }
            // The search pane is written in every mode, after the optional index pane.
            buildSearchDiv(writer);
            writer.RenderEndTag();
            writer.RenderEndTag();
        }
        
        /// <summary>
        /// Emits an empty script element with a src attribute. NewLine and Indent are saved,
        /// cleared while the element is written, then restored, and a single line break follows the
        /// element.
        /// </summary>
        private void buildJavaScriptReference(HtmlTextWriter writer, string javaScriptFile)
        {
            // The ASP.NET page behind code already writes new lines and indents code lines. Do not write extra
            // lines or the code will be written to the client browser with double spacing.
            string newLine = writer.NewLine;
            writer.NewLine = string.Empty;
            int tabs = writer.Indent;
            
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
            writer.AddAttribute(HtmlTextWriterAttribute.Src, javaScriptFile);
            writer.RenderBeginTag(HtmlTextWriterTag.Script);
            writer.Indent = 0;
            writer.RenderEndTag();
            writer.NewLine = newLine;
            writer.Indent = tabs;
            writer.WriteLine();
        }

        /// <summary>
        /// Writes each string as its own line inside one script element. Lines are written as
        /// given, so callers supply any semicolons.
        /// </summary>
        private void buildJavaScript(HtmlTextWriter writer, string[] javaScriptCode)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
            writer.RenderBeginTag(HtmlTextWriterTag.Script);
            foreach (string javaScriptLine in javaScriptCode)
            {
                writer.Write(javaScriptLine);
                writer.WriteLine();
            }
            writer.RenderEndTag();
            writer.WriteLine();
        }
        
        /// <summary>
        /// Writes a link element for a stylesheet, followed by a line break.
        /// </summary>
        private void buildCSSReference(HtmlTextWriter writer, string cssFile)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Href, cssFile);
            writer.AddAttribute("rel", "stylesheet");
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/css");
            writer.RenderBeginTag(HtmlTextWriterTag.Link);
            writer.RenderEndTag();
            writer.WriteLine();
        }

        /// <summary>
        /// Builds one tab cell. The name gives its label, an id of tab_ plus the lower-cased name,
        /// and a changePage call with the same lower-cased name; for example, "Search" gives
        /// tab_search and changePage('search').
        /// </summary>
        private void buildTabCells(HtmlTextWriter writer, string width, string name)
        {
            // Attributes added before RenderBeginTag attach to the next tag, so the class must be
            // added here, before the cell opens.
            if (name == "Contents")
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "tab_selected");
            }
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "tab_" + name.ToLower());
            writer.AddAttribute(HtmlTextWriterAttribute.Width, width);
            writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "changePage('" + name.ToLower() + "')");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            writer.Write(name);
            writer.RenderEndTag();
        }

        /// <summary>
        /// The contents pane starts visible; the index and search panes start hidden.
        /// </summary>
        private void buildContentsDiv(HtmlTextWriter writer)
        {
            writer.AddStyleAttribute("display", "block");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "contents");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            buildTableOfContentsContent(writer);
            writer.RenderEndTag();
            writer.WriteLine();
        }
        /// <summary>
        /// Loads the contents file with no resolver, so a DTD reference is not fetched, and renders
        /// from the first Contents element at indent 0. If there is no such element, Item(0) gives
        /// null and the render throws.
        /// </summary>
        private void buildTableOfContentsContent(HtmlTextWriter writer)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(_pathToContentsFile);
            XmlNode root = xmlDoc.GetElementsByTagName("Contents").Item(0);
            writeTableOfContents(writer, root, 0);
        }
        /// <summary>
        /// Recursive walker: each call wraps one level's children in an inline div. Book children
        /// write a title and, unless in root-only mode, a hidden div holding the recursion at
        /// indent + 1. Page children write one link line, and other node types, such as comments,
        /// write nothing.
        /// </summary>
        private void writeTableOfContents(HtmlTextWriter writer, XmlNode rootNode, int indent)
        {
            writer.AddStyleAttribute("display", "inline");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);


            foreach (XmlNode childNode in rootNode.ChildNodes)
            {
                if (childNode.Name.Equals("Book"))
                {
                    // write out book
                    string bookTitle = childNode.FirstChild.InnerText;
                    // Post-increment keeps the value for this book and advances the shared counter
                    // before recursion, so IDs follow document order across levels.
                    int currentBookID = _bookID++;
                    writeBookTitle(writer, bookTitle, indent, currentBookID);
                    // In root-only mode nested books are never visited, so book numbers count only
                    // top-level books.
                    if (!_buildRootNodesOnly)
                    {
                        // The child div's id is the bare number, pairing with the title's b_N id
                        // and its showhide(N) handler; the div starts hidden.
                        writer.AddAttribute(HtmlTextWriterAttribute.Id, currentBookID.ToString());
                        writer.AddStyleAttribute("display", "none");
                        writer.RenderBeginTag(HtmlTextWriterTag.Div);
                        writeTableOfContents(writer, childNode, indent + 1);
                        writer.RenderEndTag();
                        writer.WriteLine();
                    }
                }
                else if (childNode.Name.Equals("Page"))
                {
                    string pageTitle = string.Empty; string pageLink = string.Empty;
                    // P-Title and P-Link may appear in any order. A missing one stays empty, and a
                    // repeated one keeps its last value.
                    foreach (XmlNode grandChildNode in childNode.ChildNodes)
                    {
                        if (grandChildNode.Name.Equals("P-Title"))
                        {
                            pageTitle = grandChildNode.InnerText;
                        }
                        else if (grandChildNode.Name.Equals("P-Link"))
                        {
                            pageLink = grandChildNode.InnerText;
                        }
                    }
                    writeTableOfContentsPage(writer, pageTitle, pageLink, indent);
                }
                else
                {
                    // Something has gone wrong since we shouldn't get here.
                }
            }
            writer.RenderEndTag();
        }
        /// <summary>
        /// Writes one page line: an empty named anchor pid_N, then a link opening pageLink in the
        /// showframe frame. The title sits in an abbr that carries the same text as its tooltip.
        /// </summary>
        private void writeTableOfContentsPage(HtmlTextWriter writer, string pageTitle, string pageLink, int indent)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "page");
            // Pages sit one step further in than their level: indent 0 gives 17px and indent 2
            // gives 51px, lining them up with the text of a book at the same level.
            writer.AddStyleAttribute("padding-left", (_indentWidth * indent + _indentWidth) + "px");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute(HtmlTextWriterAttribute.Name, "pid_" + (_pageID));
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.RenderEndTag();
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "page");
            writer.AddAttribute(HtmlTextWriterAttribute.Href, pageLink);
            writer.AddAttribute(HtmlTextWriterAttribute.Target, "showframe");
            // The same page number is written into the anchor name and this call, then advanced.
            // The first page gives pid_1 and swapCurrentPage(link, 1), and the next page gets 2.
            writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "swapCurrentPage('" + pageLink + "', " + _pageID++ + ")");
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            // This bit makes sure that the HTML is written on one-line only
            string newLine = writer.NewLine;
            int tabs = writer.Indent;
            writer.NewLine = "";
            writer.AddAttribute(HtmlTextWriterAttribute.Title, pageTitle);
            writer.RenderBeginTag("abbr");
            writer.Indent = 0;
            writer.Write(pageTitle);
            writer.RenderEndTag();
            writer.Indent = tabs;
            writer.NewLine = newLine;
            writer.RenderEndTag();
            writer.RenderEndTag();
            writer.WriteLine();
        }
        /// <summary>
        /// Writes the clickable book title row, with the chevron image placed in the left padding
        /// and the title text after it.
        /// </summary>
        private void writeBookTitle(HtmlTextWriter writer, string bookTitle, int indent, int currentBookID)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "b_" + currentBookID);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "book");
            writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "showhide(" + currentBookID + ")");
            // The chevron sits 3px past the level's start and the text one step further: at indent
            // 1 the image is at 20px and the text at 34px.
            writer.AddStyleAttribute("background", " transparent url(dnChev.bmp) no-repeat " + (3 + (_indentWidth*indent)) +"px 0pt");
            writer.AddStyleAttribute("padding-left", (_indentWidth*(indent+1)) + "px");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            // This bit makes sure that the HTML is written on one-line only
            string newLine = writer.NewLine;
            int tabs = writer.Indent;
            writer.NewLine = "";
            writer.AddAttribute(HtmlTextWriterAttribute.Title, bookTitle);
            writer.RenderBeginTag("abbr");
            writer.Indent = 0;
            writer.Write(bookTitle);
            writer.RenderEndTag();
            writer.Indent = tabs;
            writer.NewLine = newLine;
            writer.RenderEndTag();
            writer.WriteLine();
        }
        
        /// <summary>
        /// Hidden index pane: a keyword field that calls doIndexSearch on each key release, then
        /// the remainder div that holds the keyword tree.
        /// </summary>
        private void buildIndexDiv(HtmlTextWriter writer)
        {
            writer.AddStyleAttribute("Display", "none");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "index");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "indexTopDiv");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "instr");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.Write("Enter keywords here:");
            writer.RenderEndTag();
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "indexSearchField");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, "searchField");
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute("onkeyup", "doIndexSearch()");
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
            writer.RenderEndTag();
            writer.WriteLine();
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "indexRemainderDiv");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            buildIndexContent(writer);
            writer.RenderEndTag();
            writer.RenderEndTag();
            writer.WriteLine();
        }
        /// <summary>
        /// Wraps the keyword tree in rootIndex and renders it from the first Keywords element at
        /// level 0, loading the file with no resolver as the contents pane does.
        /// </summary>
        private void buildIndexContent(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "rootIndex");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(_pathToIndexFile);
            XmlNode root = xmlDoc.GetElementsByTagName("Keywords").Item(0);
            writeIndexWords(writer, root, 0);
            writer.RenderEndTag();
        }

        /// <summary>
        /// Writes each direct keyword child of rootNode, then recurses into its own keyword
        /// children. What a keyword shows depends on its entry count: none gives plain text, one
        /// gives a direct link, and more give a popup list.
        /// </summary>
        private void writeIndexWords(HtmlTextWriter writer, XmlNode rootNode, int level)
        {
            // The relative XPath matches only direct children named keyword, so nested keywords
            // are handled by the recursion, not here.
            XmlNodeList keyWordNodes = rootNode.SelectNodes("keyword");
            foreach (XmlNode keywordNode in keyWordNodes)
            {
                XmlNodeList entryNodes = keywordNode.SelectNodes("entry");
                int numOfKeyWordEntries = entryNodes.Count;
                XmlNode keywordNameNode = keywordNode.SelectSingleNode("name");
                if (numOfKeyWordEntries == 0)
                {
                    writeStartIndexDivWithCommonAttributes(writer, level);
                    writeAbbrTagForIndexDiv(writer, keywordNameNode.InnerText);
                    writeEndIndexDiv(writer);
                }
                else if (numOfKeyWordEntries == 1)
                {
                    // Only the first link of the single entry is used.
                    XmlNode entryLinkNode = entryNodes.Item(0).SelectNodes("link").Item(0);
                    writeStartIndexDivWithCommonAttributes(writer, level);
                    writeATagForIndexDiv(writer, entryLinkNode.InnerText, keywordNameNode.InnerText);
                    writeEndIndexDiv(writer);
                }
                else
                {
                    // Multiple entries are built into one HTML string for the Tip call, one anchor
                    // per entry.
                    string indexEntryDisplayString = string.Empty;
                    
                    foreach (XmlNode entryNode in entryNodes)
                    {
                        string entryTopicName = entryNode.SelectNodes("topicName").Item(0).InnerText;
                        string entryHref = entryNode.SelectNodes("link").Item(0).InnerText;
                        // Attribute values are not quoted, and a tab separates class from href.
                        string linkString = "<a class=page"
                            + "\thref=" + entryHref +" target=showframe>" + entryTopicName + "</a>";
                        // XmlNode compares by reference here, so every entry except the last is
                        // followed by a line break; three entries give two <br/>.
                        if (!entryNode.Equals(entryNodes.Item(entryNodes.Count - 1)))
                        {
                            linkString += "<br/>";
                        }
                        // Backslashes become forward slashes in the whole link string, topic name
                        // included; for example, a link help\page.xml becomes help/page.xml.
                        linkString = linkString.Replace("\\", "/");
                        indexEntryDisplayString += linkString;

                    }
                    // Single quotes become &apos; because the string is placed inside the
                    // single-quoted argument of Tip(...).
                    indexEntryDisplayString = indexEntryDisplayString.Replace("'", "&apos;");
                    writeStartIndexDivWithCommonAttributes(writer, level);
                    // The div's begin tag is already rendered, so this onclick and the cursor
                    // style attach to the abbr that writeAbbrTagForIndexDiv opens next.
                    writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "Tip('" + indexEntryDisplayString + "')");
                    writer.AddStyleAttribute("cursor", "pointer");
                    writeAbbrTagForIndexDiv(writer, keywordNameNode.InnerText);
                    writeEndIndexDiv(writer);
                }
                // Child keywords go in a plain div after the parent's own line, one level deeper,
                // which adds 17px of padding.
                XmlNodeList childKeywordNodes = keywordNode.SelectNodes("keyword");
                if (childKeywordNodes.Count > 0)
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Div);
                    writeIndexWords(writer, keywordNode, level + 1);
                    writer.RenderEndTag();
                    writer.WriteLine();
                }
            }
        }

        /// <summary>
        /// Opens the keyword div and leaves it open; each caller closes it with writeEndIndexDiv.
        /// Padding is 17px per level, so top-level keywords have none.
        /// </summary>
        private void writeStartIndexDivWithCommonAttributes(HtmlTextWriter writer, int level)
        {
            
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "keyword");
            writer.AddAttribute("classname", "keyword");
            writer.AddStyleAttribute("padding-left", (_indentWidth * level) + "px");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
        }
        /// <summary>
        /// Writes a link that opens the single entry's target in showframe, with the keyword as
        /// abbr text inside it.
        /// </summary>
        private void writeATagForIndexDiv(HtmlTextWriter writer, string entryHref, string keywordName)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "page");
            writer.AddAttribute(HtmlTextWriterAttribute.Target, "showframe");
            writer.AddAttribute(HtmlTextWriterAttribute.Href, entryHref);
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writeAbbrTagForIndexDiv(writer, keywordName);
            writer.RenderEndTag();
        }
        private void writeAbbrTagForIndexDiv(HtmlTextWriter writer, string keywordName)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Title, keywordName);
            writer.RenderBeginTag("abbr");
            writer.Write(keywordName);
            writer.RenderEndTag();
        }
        private void writeEndIndexDiv(HtmlTextWriter writer)
        {
            writer.RenderEndTag();
            writer.WriteLine();
        }
        
        /// <summary>
        /// Hidden search pane whose ids are used elsewhere in this page. searchField is read by
        /// doSearch on key release, searchLoading is hidden by loadSearchCache, and the div and
        /// title ids are sized or styled by the IE blocks.
        /// </summary>
        private void buildSearchDiv(HtmlTextWriter writer)
        {
            writer.AddStyleAttribute("Display", "none");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "search");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "topDiv");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "topTitle");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.Write("Type word(s) you wish to find");
            writer.RenderEndTag();
            writer.WriteLine();
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "searchField");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, "searchField");
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute("onkeyup", "doSearch()");
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
            writer.RenderEndTag();
            writer.WriteLine();
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "remainderDiv");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "middleDiv");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "searchLoading");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            // The loading message is written raw, with a literal <br/>, and stays until
            // loadSearchCache hides this div.
            writer.Write("Loading Cache Files...");
            writer.Write("<br/>");
            writer.Write("Please wait");
            writer.RenderEndTag();
            writer.WriteLine();
            writer.RenderEndTag();
            writer.WriteLine();
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "bottomDiv");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "middleTitle");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.Write("Select a word to narrow search");
            writer.RenderEndTag();
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "bottomTitle");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.Write("Select a topic to display");
            writer.RenderEndTag();
            // These two end tags close remainderDiv and then the search pane, so both titles sit
            // inside remainderDiv after bottomDiv.
            writer.RenderEndTag();
            writer.RenderEndTag();
        }
    }
}
