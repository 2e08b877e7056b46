using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;
using System.Xml;
using System.IO;
using System.Configuration;
using System.Web;
using System.Windows.Forms;

namespace etaxHelpUtility
{
    /// <summary>
    /// Entry point. With no arguments it opens the topic ID window, and with any arguments it runs
    /// the build for the client source path.
    /// </summary>
    class Program
    {
        private static SortedList searchFiles;
        private static string clientSourcePath;
        private static string clientMapFilePath;
        private static string etaxSourcePath;
        private static etaxModules modules;
        private static SortedList queries;
        private static importedMapIds impMapIds;
        private static string[] clientModules;
        private static string[] serverModules;
        private static string[] mtsModules;
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        private static void Main(string[] args)
        {
            clientSourcePath = ConfigurationManager.AppSettings["clientSourcePath"];
            clientMapFilePath = ConfigurationManager.AppSettings["clientMapFileName"];
            etaxSourcePath = ConfigurationManager.AppSettings["etaxSourcePath"];
            // Configuration sections are cast directly. A missing section returns null and throws
            // later, when it is first used.
            impMapIds = (importedMapIds)ConfigurationManager.GetSection(ImportedMapIdsSectionHandler.SECTION_NAME);
            modules = (etaxModules)ConfigurationManager.GetSection(EtaxModulesConfigSectionHandler.SECTION_NAME);
            otherConfig otherconfig = (otherConfig)ConfigurationManager.GetSection(OtherConfigSectionHandler.SECTION_NAME);
            queries = new SortedList();
            for (int i = 0; i < otherconfig.keywordQueries.Length; i++)
            {
                // Each keyword query's xpath is the key. A SortedList throws on a duplicate xpath,
                // so every configured query must be unique.
                queries.Add(otherconfig.keywordQueries[i].xpath, otherconfig.keywordQueries[i].heading);
            }
            clientModules = modules.client;
            serverModules = modules.server;
            mtsModules = modules.mts;
            if (args.Length == 0)
            {
                // Hide the DOS command window.
                hideConsoleWindow("ConsoleWindowClass");
                // No arguments passed, use formui
                Application.Run(new topicIDForm(clientSourcePath, clientModules, clientMapFilePath, etaxSourcePath));
            }
            else
            {
                // Arguments passed, use commandline
                // Start execution
                runBuildProcess();
            }
        }
        
           
        private static void runBuildProcess()
        {
            searchFiles = new SortedList();
            if (Directory.Exists(clientSourcePath))
            {
                // This name is both the file the contents cache builder writes and the script the
                // navigator references. Giving a non-empty name puts the navigator into root-only
                // mode.
                string clientContentCache = "content_cache.js";
                // Search files are built first because KeywordIndex receives the searchFiles list
                // that this step fills.
                searchIndexing(clientModules, clientSourcePath);
                new KeywordIndex(clientSourcePath, clientModules, searchFiles, queries, etaxApplications.Client);   
                HelpMapping cmapping = new HelpMapping(clientSourcePath, clientModules, clientMapFilePath, impMapIds);
                // The path is joined by plain concatenation, so clientSourcePath must end with a
                // backslash.
                NavigatorBuilder clientNavigator = new NavigatorBuilder(clientSourcePath + @"contents.xml", clientSourcePath + @"Client_index.xml",
                    clientSourcePath + @"client_nav.html", clientModules, clientContentCache);
                ContentsCacheBuilder ccbClient = new ContentsCacheBuilder(clientSourcePath + clientContentCache,
                    clientSourcePath + @"contents.xml");
            }
            else
            {
                Console.WriteLine(@"Invalid clientSourcePath!");
            }
        }

        

        public static void searchIndexing(string[] modules, string sourcePath)
        {
            for (int i = 0; i < modules.Length; i++)
            {
                string sPath = sourcePath + modules[i] + Path.DirectorySeparatorChar;
                // Module names are the keys, so a duplicate module in the config throws before its
                // index is built.
                searchFiles.Add(modules[i], new searchFileBuilder(sPath, modules[i]));
                new SearchIndex(sPath, modules[i]);
            }
        }

        public static void hideConsoleWindow(string className) {
            // The console window's text is this console's title, so a console window of another
            // program is not taken for it.
            IntPtr consoleHandle = FindWindow(className, Console.Title);
            if (consoleHandle != IntPtr.Zero) {
                //The command window has been found, hide it.
                ShowWindow(consoleHandle, 0);
            }
        }
    }
    class searchFileBuilder
    {
        public FileInfo[] files;
        public searchFileBuilder(string sourcePath, string module)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(sourcePath);
            files = dirInfo.GetFiles("*.xml");
            // The file is overwritten each build. The first line resets the module's entry, and
            // the rows below are numbered from 1. It is closed even when a heading cannot be read.
            using TextWriter tw = new StreamWriter(sourcePath + "searchfiles.js");
            // reset the file into a "clean" state
            tw.WriteLine("filesArray[\"" + module + "\"] = new Array;");

            for (int i = 0; i < files.Length; i++)
            {
                tw.Write("filesArray[\"" + module + "\"][" + (i + 1) + "]=new Array(\"");
                tw.Write(files[i].Name);
                tw.Write("\", \"");
                tw.Write(getHeading1(files[i].FullName));
                tw.WriteLine("\")");
            }
            tw.Close();
        }
        
        private string getHeading1(string file)
        {
            string output = string.Empty;
            using XmlTextReader reader = new XmlTextReader(file);

            // Turn off the xml resolver so that the document's DTD doesn't have to be located in order
            // to use the XmlTextReader
            reader.XmlResolver = null;
            
            while (reader.Read()) {
                if (reader.IsStartElement())
                {
                    if (reader.Name == "Heading1")
                    {
                        // A later Heading1 replaces earlier text. Each SubHeading1 is added after
                        // the heading with " - " between them.
                        output = reader.ReadString();
                    }
                    else if (reader.Name == "SubHeading1")
                    {
                        output = output + " - " + reader.ReadString();
                    }
                }
            }
            // Typographic dashes and quotes are turned into ASCII before escaping, so the curly
            // double quotes also get escaped on the next lines.
            output = output.Replace("—", "-");
            output = output.Replace("–", "-");
            output = output.Replace("’", "'");
            output = output.Replace("“", "\"");
            output = output.Replace("”", "\"");
            // Backslashes are escaped first, before the escapes below add their own, and line
            // breaks are escaped so that each row stays on one line.
            output = output.Replace("\\", "\\\\");
            output = output.Replace("\r", "\\r");
            output = output.Replace("\n", "\\n");
            output = output.Replace(")", "\\)");
            // Double quotes are escaped last because the title goes inside a double-quoted
            // JavaScript string.
            output = output.Replace("\"", "\\\"");

            return output;
        }
    }
}
