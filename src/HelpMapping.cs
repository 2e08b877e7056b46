using System;
using System.Collections;
using System.Xml;
using System.IO;

namespace etaxHelpUtility;

internal class HelpMapping
{
	SortedList allMaps;
	private string sourcePath;
	private string targetFilePath;
	private string[] modules;
	private importedMapIds impMapIds;
	
	public HelpMapping(string sourcePath, string[]modules, string targetFilePath)
	{
		this.sourcePath=sourcePath;      //directory to the xml
		this.modules=modules;            //subdirectorys
		this.targetFilePath=targetFilePath;  //destination for output file
		createMapFile();  //process files and create mapping file.
	}
	
	public HelpMapping(string sourcePath, string[]modules, string targetFilePath,importedMapIds importMap)
	{
		this.sourcePath=sourcePath;      //directory to the xml
		this.modules=modules;            //subdirectorys
		this.targetFilePath=targetFilePath;  //destination for output file
		impMapIds=importMap;            //imported maps.
		createMapFile();  //process files and create mapping file.
	}
	
	/// <summary>
	/// Creates the map file.
	/// </summary>
	private void createMapFile()
	{
		//Create destination stream for mapping file.
		using XmlTextWriter outPutMapNav = new XmlTextWriter(targetFilePath,null);
		
		//fmt
		outPutMapNav.Formatting=Formatting.Indented;
		
		//XML declaration
		outPutMapNav.WriteStartDocument();
		
		//Document Heading
		outPutMapNav.WriteStartElement("mapping");
		
		foreach(string module in modules)
		{
			//grouping of map id
			outPutMapNav.WriteStartElement("module");

			//Set module type
			outPutMapNav.WriteAttributeString("module",module);		
			
			//Create a directory based on the modules[] and sourcePath.
			DirectoryInfo dir = new DirectoryInfo(sourcePath+"/"+module);
			
			//We are only after content files so just find xml.
			FileInfo[] files = dir.GetFiles("*.xml");
			
			//Hold string value of file
			string filename,mapID;
			
			foreach(FileInfo file in files)
			{
				//set filename
				filename=module+"/"+file.Name;
					
				//create stream to read files
				using XmlTextReader reader = new XmlTextReader(file.FullName);
				// A null resolver stops external DTDs and entities from being fetched while
				// reading content files.
				reader.XmlResolver =null;
					
				while(reader.Read())
				{
					//Check if start of element
					if(reader.IsStartElement())
					{
						mapID=reader.GetAttribute("topicID");
						
						//If string is not empty 
						if( (mapID != null) && (mapID != string.Empty))
						{
							//Add to mappings as param/value  mapID/[file]anchor
							outPutMapNav.WriteStartElement("map");
							outPutMapNav.WriteAttributeString("id",mapID);
							// The anchor is the topicID itself, so each ID must be unique in its
							// file for the link to land correctly.
							outPutMapNav.WriteAttributeString("url",filename+"#"+mapID);
							outPutMapNav.WriteEndElement();
						}
					}
				}
				//Close stream after usage.
				reader.Close();
			}
			if (impMapIds != null && impMapIds.fileList != null)
			{
				foreach(ImportSourceFile iFile in impMapIds.fileList)
				{
					// Imported files are read from their source module but listed under the target
					// module, so one ID may appear twice in the map.
					if(iFile.toModule == module)
					{
						filename=iFile.fromModule+"/"+iFile.filename;
						using XmlTextReader reader = new XmlTextReader(sourcePath+"/"+iFile.fromModule+"/"+iFile.filename);
						reader.XmlResolver =null;

						while(reader.Read())
						{
							//Check if start of element
							if(reader.IsStartElement())
							{
								mapID=reader.GetAttribute("topicID");
						
								//If string is not empty 
								if( (mapID != null) && (mapID != string.Empty))
								{
									if(mapID == iFile.mapId)
									{
										//Add to mappings as param/value  mapID/[file]anchor
										outPutMapNav.WriteStartElement("map");
										outPutMapNav.WriteAttributeString("id",mapID);
										outPutMapNav.WriteAttributeString("url",filename+"#"+mapID);
										outPutMapNav.WriteEndElement();
									}
								}
							}
						}
						//Close stream after usage.
						reader.Close();

					}
				}
			}

			//close module grouping
			outPutMapNav.WriteEndElement();
		}

		//close mapping element
		outPutMapNav.WriteEndDocument();
		outPutMapNav.Close();
	}
	public void createSystemArray(bool throwWhenNotInt)
	{
		//Create stream
		XmlTextReader reader = new XmlTextReader(targetFilePath);
		reader.XmlResolver =null;
		
		allMaps = new SortedList();
		
		while(reader.Read())
		{
			//Check if start of element
			if(reader.IsStartElement() && reader.Name=="map")
			{
				// Non-numeric IDs are skipped unless throwWhenNotInt is set; then the offending
				// map element is thrown as the message.
				try
				{
					int mapId=int.Parse(reader.GetAttribute("id"));
					try
					{
						// Duplicate IDs throw ArgumentException, which is caught so each ID is
						// kept once.
						allMaps.Add(mapId,true);
					}
					catch (System.ArgumentException)
					{
					}
				}
				catch (System.Exception)
				{
					if (throwWhenNotInt)
					{
						string msg = reader.ReadOuterXml();
						reader.Close();
						throw new Exception(msg);
					}
				}
			}
		}
		reader.Close();
	}
	/// <summary>
	/// Returns count unused IDs at or above fromID, filling gaps first. Example: used 1,2,5 from 1,
	/// count 3, gives 3,4,6.
	/// </summary>
	public int[] getNextMapIDs(int fromID, int count)
	{
		// Zero is never handed out; the search starts at 1.
		if (fromID==0)
			fromID++;
		// Reads the map file, so createMapFile must have run first.
		createSystemArray(false);
		int lastID = fromID-1;
		int cur = 0;
		
		int found = 0;
		int[] nextIds = new int[count];
		IDictionaryEnumerator mapEn = allMaps.GetEnumerator();
		
		while (mapEn.MoveNext() && found < count)
		{
			cur = (int) mapEn.Key;
			// IDs below fromID never open a gap, since lastID starts at fromID-1.
			if ( cur > lastID+1)
			{
				int missing = lastID + 1;
				for (; missing < cur && found < count; missing++)
				{
					nextIds[found++] = missing;
				}
				lastID = cur;
			}
			else
			{
				if (lastID<cur)
				{
					//cur is same or greather than id adding 1 will not be a lie.
					lastID = cur;
				}
			}
		}
		// Once gaps run out, IDs continue after the highest used ID.
		int i = lastID + 1;
		for (; found < count; i++)
		{
			nextIds[found++] = i;
		}
		return nextIds;

	}

}
