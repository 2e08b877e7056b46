/*
 * Builds a usage report for the XML content files found directly inside each module folder. The
 * report's constructor creates one FileUsageStats per file, and GetFileUsageReport then runs any
 * of three searches that fill fields on those same objects: a text search of the table of contents
 * for the bare file name, a search of the other XML files under each module folder, and a search
 * of .dfm files under the application source for the help IDs that the map file assigns to the
 * file. The two list searches append, so running them again records their matches again.
 */
using System;

namespace etaxHelpUtility;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.XPath;

internal class FileUsageReport
{
    string sourcePath;
    string mapFilePath;
    string etaxSourcePath;
    string tableOfContents;
    string[] modules;
    /// <summary>
    /// This is filled by the constructor. GetAllContentFiles is public, and calling it again adds a
    /// second entry for every file.
    /// </summary>
    public ArrayList ContentFiles;
    public FileUsageReport(string sourcePath,string[] modules,string mapFilePath,string appSourcePath)
    {
        this.sourcePath=sourcePath;  // directory to the xml content
        this.modules=modules;
        this.mapFilePath=mapFilePath;  //map file, read for each file's help IDs
        etaxSourcePath=appSourcePath;  //directory of etax v2008 source
        // The platform's separator here but "/" for module folders below; both work on Windows.
        tableOfContents=sourcePath+Path.DirectorySeparatorChar+"contents.xml"; //where the table of contents is
        ContentFiles = new ArrayList();
        GetAllContentFiles();
    }

    /// <summary>
    /// Gets a list of all xml files in content dir
    /// </summary>
    public void GetAllContentFiles()
    {
        foreach(string s in modules)
        {
            // Only the top level of each module folder is listed. A module with no folder makes
            // DirectoryInfo.GetFiles throw DirectoryNotFoundException.
            DirectoryInfo dir = new DirectoryInfo(sourcePath+"/"+s);
            FileInfo[] files = dir.GetFiles("*.xml");
            foreach(FileInfo file in files)
            {
                // The bare name and the module are kept apart, so FullName can rebuild the
                // "module/name" form that the map file's urls use.
                ContentFiles.Add ( new FileUsageStats(file.Name,s) );
            }
        }
    }

    public void GetUsageInTOC()
    {
        foreach(FileUsageStats f in ContentFiles)
        {
            f.SearchContentsFile(tableOfContents);
        }
    }

    public void GetUsageInApp()
    {
        foreach(FileUsageStats f in ContentFiles)
        {
            // Usage in the application is found through the map file, which must already exist at
            // mapFilePath.
            f.SearchApplication(etaxSourcePath, mapFilePath);
        }
    }

    public void GetUsageInContentFiles()
    {
        foreach(FileUsageStats f in ContentFiles)
        {
            foreach(string s in modules)
            {
                // Every module folder is searched recursively for every file, so a file in one
                // module can be found referenced in another.
                f.SearchContentFiles(sourcePath+"/"+s);
            }
        }
    }

    /// <summary>
    /// Each flag turns on one search, and the searches fill fields on the same objects, so their
    /// order doesn't matter. The list that is returned is ContentFiles itself, not a copy.
    /// </summary>
    public ArrayList GetFileUsageReport(bool TOC, bool Content, bool App)
    {
        if(TOC)
        {
            GetUsageInTOC();
        }
        if(Content)
        {
            GetUsageInContentFiles();
        }
        if(App)
        {
            GetUsageInApp();
        }
        return ContentFiles;
    }
}

public class FileUsageStats
{
    public string FileName;
    public string Module;
    public bool UsageTOC;  //bool value
    public ArrayList HelpIds; //array of ids in this files 
    public ArrayList UsageContentFiles;  //array of file names containing usage
    public ArrayList UsageApplication;

    public FileUsageStats(string filename, string module)
    {
        FileName=filename;
        Module=module;
        UsageTOC=false;
        HelpIds = new ArrayList();
        UsageContentFiles =new ArrayList();
        UsageApplication =new ArrayList();
    }

    /// <summary>
    /// For example, Module "ftb" and FileName "a.xml" give "ftb/a.xml". That matches the part
    /// before '#' in a map url such as "ftb/a.xml#12".
    /// </summary>
    public string FullName()
    {
        return Module + '/' + FileName;
    }

    /// <summary>
    /// The result is pipe-separated, with a comma after every entry. For example:
    /// "ftb/a.xml|True|x.xml,y.xml,|p.dfm,".
    /// </summary>
    public string ToString()
    {
        string output = FullName()+'|';
        output+=UsageTOC.ToString()+'|';
        foreach(string f in UsageContentFiles)
        {
            output+=f + ',';
        }
        output+='|';
        foreach(string f in UsageApplication)
        {
            output+= f + ',';
        }
        return output;
    }

    public void AddUsageTOC()
    {
        UsageTOC=true;
    }

    public void AddUsageContentFiles(string s)
    {
        UsageContentFiles.Add(s);
    }

    public void AddUsageApplication(string s)
    {
        UsageApplication.Add(s);
    }

    public void SearchContentsFile(string tableOfContents)
    {
        // The test looks for the bare file name without its module, as plain text on any single
        // line. Any line that contains that text counts.
        if(  SearchUtilities.FileContainsStr(tableOfContents, FileName) )
        {
            AddUsageTOC();
        }
    }

    public void SearchContentFiles(string dir)
    {
        DirectoryInfo contents = new DirectoryInfo(dir);
        // Files are skipped by name alone. A file with the same name in another folder or module
        // is never searched.
        FileInfo[] searchFiles = contents.GetFiles("*.xml",SearchOption.AllDirectories);
        foreach(FileInfo searchFile in searchFiles)
        {
            if(searchFile.Name!=this.FileName)
            {
                if(  SearchUtilities.FileContainsStr(searchFile.FullName, this.FileName) )
                {
                    AddUsageContentFiles(searchFile.FullName);
                }
            }
        }
    }

    public void SearchApplication(string dir, string helpMappingsFile)
    {
        // HelpIds is rebuilt from the map file first, so the search uses the file's current IDs.
        GetHelpIds(helpMappingsFile);
        foreach(string id in HelpIds)
        {
            // The folder is listed again for each ID. A .dfm file that matches several IDs is
            // added once per ID.
            DirectoryInfo searchDir = new DirectoryInfo(dir);
            FileInfo[] searchFiles = searchDir.GetFiles("*.dfm",SearchOption.AllDirectories);
            foreach(FileInfo searchFile in searchFiles)
            {
                if(searchFile.Name!=this.FileName)
                {
                    // The ID has to be followed by '>' or ';'. For example, with id "12", "J12>"
                    // and "J12;" match, but "J123;" does not, because '3' follows "J12".
                    if (SearchUtilities.FileContainsStr(searchFile.FullName,'J'+ id+'>') ||
                    SearchUtilities.FileContainsStr(searchFile.FullName,'J'+id+';'))
                    {
                        AddUsageApplication(searchFile.FullName);
                    }
                }
            }
        }
    }
    public void GetHelpIds(string helpMappingsFile)
    {
        // The list is cleared first, so repeated calls replace the IDs instead of adding to them.
        HelpIds.Clear();
        string url=null;
        XmlTextReader helpReader = new XmlTextReader(helpMappingsFile);
        // With no resolver, external DTDs and entities referenced by the map file are not fetched.
        helpReader.XmlResolver =null;

        while(helpReader.Read())
        {
            if(helpReader.IsStartElement())
            {
                // Any element that carries a url attribute is checked, whatever its name.
                url=helpReader.GetAttribute("url");

                //If string is not empty 
                if( (url!=null) && (url!= ""))
                {
                    // For the url "ftb/a.xml#12", the part before '#' is compared with FullName(),
                    // and "12" is taken as the help ID.
                    if(( url.Substring(0,url.IndexOf('#'))==this.FullName()))
                    {
                        HelpIds.Add(url.Substring(url.IndexOf('#')+1));
                    }
                }
            }
        }
        helpReader.Close();
    }
}
