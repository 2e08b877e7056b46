/*
 * Reports whether any single line of a text file contains the given text, using a case-sensitive
 * search that stops at the first matching line. Text that spans a line break is never found.
 */
using System;
using System.IO;
using System.Xml.XPath;

namespace etaxHelpUtility;

public class SearchUtilities
{
    public static bool FileContainsStr(string file, string txtToSearch)
    {   
        StreamReader sr = File.OpenText(file);
        bool found=false;

        string s=null;
        int index=-1;
        while( (s = sr.ReadLine()) != null )
        {
            index = s.IndexOf(txtToSearch,0);
            if(index >= 0)
            {
                found=true;
                sr.Close();
                break;
            }
        }
        sr.Close();
        return found;
    }
}
