/*
 * Builds a keyword search index for the given module. It reads the file list from searchfiles.js
 * in the source folder, splits the text of each listed XML file into words, and also pulls in text
 * from reference.xml for Reference elements. It then writes each word, with the numbers of the
 * files that contain it, to searchindex.js. The constructor runs these steps in order. The fileID
 * field carries the current file's number from processFiles into processString, and the sorted
 * keywords list supplies the order that exportkeywords relies on to group words by their first
 * letter.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;

namespace etaxHelpUtility
{
	class SearchIndex
	{
		/// <summary>
		/// Maps each word to an ArrayList of file numbers. Words that differ only in case are
		/// separate keys.
		/// </summary>
		SortedList keywords;
		/// <summary>
		/// Entry 0 is the first line of searchfiles.js, not a file name, so file numbers start at 1
		/// and match the positions in this list.
		/// </summary>
		ArrayList files = new ArrayList();
		string sourcePath;
		int fileID;
		string module;
		bool first = true;


		public SearchIndex(string sourcePath, string module)
		{
			this.sourcePath = sourcePath;
			this.module = module;

			createIndex();

			keywords = new SortedList();
			processFiles();

			// A count of 1 means only the first line was read, so no index is written.
			if(files.Count == 1)
			{
				Console.WriteLine("Aborting processing of: " + module + "\nNo files exist in folder.");
				return;
			}
			else
				exportkeywords();
		}

		private void createIndex()
		{
			using TextReader input = new StreamReader(sourcePath + "searchfiles.js");
			string buffer;

			while((buffer = input.ReadLine()) != null)
			{
				if(first)
				{
					first = false;
					files.Add(buffer);
				}
				else
				{
					char[] delimiter = {'"'};
					// The text between the second pair of quotes lands in element 3. For example,
					// x"a","b.xml" splits into x, a, ",", b.xml and an empty string, which gives
					// b.xml.
					string[] record = buffer.Split(delimiter, 5);
					files.Add(record[3]);
				}
			}

			input.Close();
		}

		private string getFile(int index)
		{
			if(index < files.Count)
				return files[index].ToString();
			else
				return null;
		}

		private void processFiles()
		{
			// Starting at 1 skips the first line. Because fileID is a field, processString can tag
			// each word with the current file.
			for (fileID = 1; fileID < files.Count; fileID++)
			{
				string fileName = getFile(fileID);

				if (fileName == null)
				{
					Console.WriteLine("Index out of range");
					return;
				}

				try
				{
					using XmlTextReader xmlIn = new XmlTextReader(sourcePath + fileName);
					xmlIn.XmlResolver = null;

					while(xmlIn.Read())
					{
						if(xmlIn.IsStartElement())
						{
							if(xmlIn.IsEmptyElement)
							{
								// do nothing
							}
							else
							{
								if(xmlIn.Name == "Reference")
								{
									// Moves to the node after the Reference start tag and takes
									// its name. The text of the first start element with that name
									// in reference.xml, one folder above sourcePath, is indexed
									// under this file. That same node is then tested below as
									// Keywords or read as text.
									xmlIn.Read();
									string referenceName = xmlIn.Name;

									try
									{
										using XmlTextReader refIn = new XmlTextReader(sourcePath + @"../reference.xml");
										refIn.XmlResolver = null;
										while(refIn.Read())
										{
											if(refIn.IsStartElement())
											{
												if(refIn.Name == referenceName)
												{
													processString(refIn.ReadString());
													break;
												}
											}
										}
									}
									catch(Exception f)
									{
										Console.WriteLine(f.Message);
									}
								}

								if(xmlIn.Name == "Keywords")
								{
									// Skip drops the whole Keywords element, so its contents are
									// never indexed.
									xmlIn.Skip();
								}
								else
									processString(xmlIn.ReadString());
							}
						}
						else
						{
							processString(xmlIn.ReadString());
						}
					}

					xmlIn.Close();
					
				}
				catch(Exception e)
				{
					// A failure in one file is reported, and the loop goes on with the next file.
					Console.WriteLine(e.Message);
				}
			}
		}

		private void processString(string input)
		{
			char[] delimiters = {' ', '\n', '\t', '\r'};
			char[] leadingTrimers = {'\'', '"', '(', '{', '[', '-', '–', '_', '+', '=', '*'};
			char[] trailingTrimers = {'.', ',', '!', '?', '\'', '"', ')', '}', ']', '-', '–', '_', '+', '=', ';', ':', '*', '\\'};
			char[] apostrophe = {'\''};
			string[] stopwords = {""};

			// Consecutive delimiters produce empty strings, which are discarded below.
			string[] record = input.Split(delimiters);

			for(int i = 0; i < record.Length; i++)
			{
				record[i] = record[i].TrimStart(leadingTrimers);
				record[i] = record[i].TrimEnd(trailingTrimers);
				// These replacements run after trimming, so a curly quote at either end of a word
				// survives the trim and becomes a straight quote here.
				record[i] = record[i].Replace("—", "-");
				record[i] = record[i].Replace("–", "-");
				record[i] = record[i].Replace("–", "-");
				record[i] = record[i].Replace("’", "'");
				record[i] = record[i].Replace("“", "\"");
				record[i] = record[i].Replace("”", "\"");

				// Words with a bracket or a double quote anywhere, including curly double quotes
				// converted above, are dropped rather than cleaned.
				if(record[i] == string.Empty
					|| record[i].IndexOf("(") != -1
					|| record[i].IndexOf(")") != -1
					|| record[i].IndexOf("[") != -1
					|| record[i].IndexOf("]") != -1
					|| record[i].IndexOf("{") != -1
					|| record[i].IndexOf("}") != -1
					|| record[i].IndexOf("\"") != -1
					|| record[i].IndexOf("'") == 0) // this should remove empty and invalid cases
				{
					continue;
				}

				// Catches an apostrophe left at the end by the curly quote replacement. For
				// example, users’ becomes users', and since the apostrophe is itself in
				// trailingTrimers, the loop matches it and trims the word to users.
				if(record[i].IndexOf("'") == (record[i].Length - 1))
				{
					foreach(char test in trailingTrimers)
					{
						if(record[i].IndexOf(test) != -1)
						{
							record[i] = record[i].TrimEnd(apostrophe);
							break;
						}
					}
				}

				// For example, "is" is dropped.
				if (record[i].Length < 3) // toss resultin string shorter than 3 characters
				{
					continue;
				}

				if (!memberOf(record[i], stopwords))
				{
					if (keywords.ContainsKey(record[i])) // keyword already exists
					{
						// Each file number is added once per word. Files are processed in
						// ascending order, so each list stays ascending.
						if(!((ArrayList)keywords[record[i]]).Contains(fileID))
						{
							((ArrayList)keywords[record[i]]).Add(fileID);
						}
					}
					else // first time keyword has been seen
					{
						keywords.Add(record[i], new ArrayList());
						((ArrayList)keywords[record[i]]).Add(fileID);
					}
				}
			}
		}

		/// <summary>
		/// Uses an exact, case-sensitive comparison.
		/// </summary>
		private bool memberOf(string s, string[] target)
		{
			for(int i = 0; i < target.Length; i++)
			{
				if(s.Equals(target[i]))
					return true;
			}
			return false;
		}

		private void exportkeywords()
		{
			TextWriter output = new StreamWriter(sourcePath + Path.DirectorySeparatorChar + "searchindex.js");

			output.WriteLine("indexArray[\"" + module + "\"]=new Array();");

			// '1' means no letter array is open yet. Keys before the first key starting with "a"
			// go into a misc array, and if no key starts with "a", every key stays in misc.
			char currIndex = '1';

			bool noLetter = true;

			// Words are written into double-quoted strings, with any backslash in them escaped.
			foreach(DictionaryEntry item in keywords)
			{
				// Keys with an apostrophe are echoed to the console but still written.
				if (item.Key.ToString().IndexOf("'") != -1)
					Console.WriteLine(item.Key);

				if (currIndex == '1')
				{
					if (item.Key.ToString().ToLower().StartsWith("a"))
					{
						// The misc array is closed only when it was opened.
						if (!noLetter)
							output.WriteLine(");");
						currIndex = 'a';
						output.Write("indexArray[\"" + module + "\"][\"" + currIndex + "\"]=new Array(");
						output.Write("[\"" + item.Key.ToString().Replace("\\", "\\\\") + "\",[" + IntArrayListToString((ArrayList)item.Value) + "]]");
					}
					else
					{
						if (noLetter)
						{
							output.Write("indexArray[\"" + module + "\"][\"misc\"]=new Array(");
							noLetter = false;
						}
						else
						{
							output.Write(",");
						}

						output.Write("[\"" + item.Key.ToString().Replace("\\", "\\\\") + "\",[" + IntArrayListToString((ArrayList)item.Value) + "]]");
					}
				}
				else
				{
					// For example, after "about", the key "copy" closes the a array, opens an
					// empty b array and then a c array, and is written without a leading comma.
					bool newLetterArray = false;

					// Each skipped letter gets its own empty array, so every letter from a up to
					// the current key's first letter is defined. A key is compared with the next
					// letter in the list's own order, so one starting with another letter (such as
					// an accented one) stays with the letter it sorts beside, and z is the last.
					while (currIndex < 'z' && string.Compare(item.Key.ToString(), ((char)(currIndex + 1)).ToString(), true) >= 0)
					{
						newLetterArray = true;
						output.WriteLine(");");
						currIndex++;
						output.Write("indexArray[\"" + module + "\"][\"" + currIndex + "\"]=new Array(");
					}

					if (!newLetterArray)
					{
						output.Write(",");
					}
					output.Write("[\"" + item.Key.ToString().Replace("\\", "\\\\") + "\",[" + IntArrayListToString((ArrayList)item.Value) + "]]");
				}
			}
			// Closes whichever array was opened last.
			output.WriteLine(")");
			
			output.Close();
		}

		/// <summary>
		/// For example, file numbers 1 and 4 give "1,4", and an empty list gives an empty string.
		/// </summary>
		private string IntArrayListToString(ArrayList list)
		{
			string temp = string.Empty;
			bool first = true;
			foreach(object i in list)
			{
				if(first == false)
				{
					temp += ",";
				}
				else
				{
					first = false;
				}

				temp += i.ToString();
			}
			return temp;
		}
	}
}
