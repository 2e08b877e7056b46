/*
 * Entry point that builds a NavigatorBuilder from fixed paths for the table of contents, index and
 * output page, three module names and a script file name.
 */
namespace etaxHelpUtility;


internal class Testing
{
	
	private static void Main(string[] args)
	{
		
		string tempToc =@"C:\Projects\etax2008_R1_dev\Tax_Client\Source\Help\contents.xml";
		string tempIndex =@"C:\Projects\etax2008_R1_dev\Tax_Client\Source\Help\index.xml";
		string tempOutput =@"C:\Projects\etax2008_R1_dev\Tax_Client\Source\Help\clientRootOnly_nav.html";
		
		NavigatorBuilder nav = new NavigatorBuilder(tempToc,tempIndex,tempOutput,new string[] {"etax","ftb","cgt"},"content_cache.js");
		
		
		
	}
}
