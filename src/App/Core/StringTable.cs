/*
 * Provides translation lookup as a singleton. String sets come either from XML spreadsheet files
 * in the editor or from a protobuf-serialized asset at runtime. Each set carries attribute
 * filters, which are checked against the runtime replacement dictionary to decide whether that set
 * is searched. Create or Recreate builds the instance, and AddSource appends SkinFile containers
 * that are searched after the sets. Translate resolves an id and expands bracketed references plus
 * the %0a and #n placeholders. SetValue and ClearTranslations edit the replacement dictionary,
 * which survives Recreate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using ProtoBuf;

namespace App.Core
{
	public class StringTable
	{
		/// <summary>
		/// Thrown while parsing worksheets and caught in AddWorksheet(string), which logs it and
		/// stops reading that file.
		/// </summary>
		private class StringTableException : App.Configuration.DecalException
		{
			public StringTableException(string info) : base(info)
			{ 
			}
		}
		
		/*
		 * Class members 
		 */
		
		private const string SerializedStringFilePath = "Strings/Serialized.bytes";
		/// <summary>
		/// SaveToAsset writes this path directly, while runtime loading reads
		/// SerializedStringFilePath through the asset bundle manager.
		/// </summary>
		private const string AssetSerializedStringFilePath = "Assets/Strings/Serialized.bytes";
		
		/* Singleton instance */
		private static StringTable sInst;
		
		/* main translations dictionary */
		private StringDatabase mStringContents;
		/* Xml object */
		private XmlNamespaceManager mXMLNamespace;
		
		/* list of external string container */
		private List<SkinFile> mStringTableContainers = new List<SkinFile>();
		/* runtime values, also used to pick the compatible string sets */
		private Dictionary<string,string> mStringReplacements = new Dictionary<string,string>();
		
		
		/*
		 * Class methods 
		 */
		
		private StringTable()
		{
			// Editor builds parse every .xml file in Assets/Strings on each construction, while
			// player builds only read the serialized database that SaveToAsset produces.
			if(UnityEngine.Application.isEditor)
			{
				mStringContents = new StringDatabase();
				
				// add all spreadsheets
				foreach(string fileName in Global.ListDirectoryEntries("Assets/Strings", false).Where(x => IsXmlFile(x)))
				{
					string content = Global.ReadText(fileName);
					
					AddWorksheet(content);
				}				
			}
			else
			{
				// An empty database is assigned before loading, so a failed load leaves lookups
				// working against no sets rather than a null database.
				mStringContents = new StringDatabase();
				UnityEngine.TextAsset ta = AssetBundleManager.LoadAssetForOwner(null, SerializedStringFilePath) as UnityEngine.TextAsset;
				
				if(ta == null)
				{
					Global.LogError("failed to initialize StringTable, asset " + SerializedStringFilePath + " could not be loaded", null);
					return;
				}
					
			    using(MemoryStream ms = new MemoryStream(ta.bytes))
				{
					try
					{
				        mStringContents = Serializer.Deserialize<StringDatabase>(ms);
					}
					catch(Exception e)
					{
						Global.LogErrorWithException("failed to initialize StringTable, deserialization of " + SerializedStringFilePath + " failed", e, null);
						return;
					}
				}
			}
		}
		
		/*
		 * static methods 
		 */		
		public static void AddSource(SkinFile table)
		{
			// Sources added before the instance exists are dropped. Recreate starts a fresh
			// container list, so sources have to be added again after it.
			if(table == null)
			{
				Global.Placeholder();
				return;
			}
			
			if(sInst == null)
			{
				Global.Placeholder();
				return;
			}
			
			sInst.mStringTableContainers.Add(table);
		}
		
		public static bool Create()
		{
			// check if it was already created
			if(sInst != null)
			{
				Global.Fail("StringTable.Create() called twice");
				return false;
			}
			
			Recreate();

			return true;
		}
		
		public static void Destroy()
		{
			sInst = null;
		}
		
		public static List<KeyValuePair<string,string>> FindMatchingEntries(string regexterm)
		{
			Regex regex = new Regex(regexterm);
			// Keys are matched with an unanchored regex and only compatible sets are searched;
			// values are expanded with Replace.
			var list = StringTable.sInst.mStringContents.Sets.Where(x => x.Attributes.IsCompatible(StringTable.sInst.mStringReplacements)).Select(x => x.Values).SelectMany(x => x).Where(x => regex.IsMatch(x.Key) ).ToList();
			
			// Each pair is removed and its expanded copy appended, which reverses the order: A,B,C
			// becomes C',B',A'.
			for(int i = list.Count-1; i > -1; i--)
			{
				KeyValuePair<string,string> pair = list[i];
				
				string strNew = Replace(pair.Value);
				list.RemoveAt(i);
				list.Add(new KeyValuePair<string, string>(pair.Key, strNew));
			}
			
			return list;
		}
		
		public static List<string> GetColumnValues(string key)
		{			
			// Builds the instance on demand unless the asset loader is busy; during loading this
			// returns null.
			if(sInst == null && !AppConfig.AssetLoader.IsLoading())
			{
				Recreate();
			}
			
			if(sInst == null) 
			{
				return null;
			}

			// Yields, per set, the value of its first filter with this key, leaving out sets that
			// have no such filter.
			return sInst.mStringContents.Sets.Select(x => x.Attributes.Filters.Where(f => f.Key.Equals(key)).Select(f => f.Value).FirstOrDefault()).Where(x => x != null).ToList();
		}

		public static string GetValue(string id)
		{
            // Reads only the runtime replacement dictionary, not the translations, and returns an
            // empty string for unknown ids.
            if (sInst.mStringReplacements.ContainsKey(id))
            {
                return sInst.mStringReplacements[id];
            }
            else
            {
                return string.Empty;    
            }
		}
		
		public static void Recreate()
		{
            // The replacement dictionary moves to the new instance, so runtime values and set
            // compatibility survive a rebuild.
            var dict = sInst != null ? sInst.mStringReplacements : null;
			sInst = new StringTable();
            sInst.mStringReplacements = dict ?? sInst.mStringReplacements;
            sInst.mStringTableContainers.Clear();
		}
		
		public static void ClearTranslations()
		{
			sInst.mStringReplacements.Clear();
		}
		
		/// <summary>
		/// Should only be used by external tools for making a preloaded strings list.
		/// </summary>
		/// <returns>The path of the written file, or null on failure.</returns>
		public static string SaveToAsset()
		{
            // Rebuilds first, so the written file reflects the spreadsheets as they are parsed now
            // in the editor.
            Recreate(); 

            using (FileStream ms = new FileStream(AssetSerializedStringFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
			{	
				try
				{
			        Serializer.Serialize(ms, sInst.mStringContents);
				}
				catch(System.Exception e)
				{
					Global.LogErrorWithException("StringTable.Serialize failed", e, null);
					return null;
				}
			}
			
			return AssetSerializedStringFilePath;
		}

		/// <summary> Add to run time string replacement map. </summary>
		public static void SetValue(string id, string newValue)
		{
            sInst.mStringReplacements[id] = newValue;
		}
		
		/*
		 * Global methods   
		 */
		/// <summary>
		/// Translate the specified Id.
		/// </summary>
		/// <param name='id'>
		/// Identifier.
		/// </param>
		public static string Translate(string id)
		{
		    // A missing id, or no instance at all, logs a warning and returns the id itself, so
		    // the result is never null.
		    string value = TranslateWithFallback(id, null);
		    if (value == null)
		    {
		        UnityEngine.Debug.LogWarning("Global.Translate: id '" + id + "' not found.");
		        return id;
		    }
		    return value;
		}
		
		private static string Replace(string value)
		{
			// The exact text [empty] stands for an intentionally empty translation.
			if(value == "[empty]")
			{
				return string.Empty;
			}
			
			int foundStart = value.IndexOf("[");
			
			while(foundStart >= 0)
			{
				int foundEnd = value.IndexOf("]", foundStart);
				
				if(foundEnd >= 0)
				{
					string intReplacement = value.Substring(foundStart+1, foundEnd-foundStart-1);
					
					// Each [name] is looked up like an id, expanded recursively, and then replaced
					// everywhere in the value. For example, Hi [user] with user mapped to Bob
					// gives Hi Bob.
					string insert = sInst.getKeysForThrusInContainerList(intReplacement);
					
					if(string.IsNullOrEmpty(insert))
					{
						Global.LogWarning("StringTable: internal replacement '[" + intReplacement + "]' not found", null);
						// An unknown or empty reference stays in the text, and the search
						// continues after its closing bracket.
						foundStart = foundEnd;
					}
					else
					{
						insert = Replace(insert);
						value = value.Replace("[" + intReplacement + "]", insert);
					}
				}
				else
				{
					Global.LogWarning("StringTable: replacement syntax error '" + value + "'", null);
					break;
				}
				
				int old = foundStart;
				foundStart = value.IndexOf("[", old);
				
				// Stops when the text now at the same position begins with [ again, as when an
				// expansion itself starts with an unresolved reference; otherwise the loop would
				// repeat forever.
				if(old == foundStart)
				{
					break;
				}
			}
			
			value = value.Replace("%0a", "\n");
		    // Turns #n into a format placeholder, so Score #0 becomes Score {0}.
		    value = Regex.Replace(value, @"\#(?<number>[0-9]+)", "{${number}}");

			return value;
		}

        /// <summary> Translate text, returning the defaultValue if the key is NOT found. </summary>
        /// <param name="id"> Id to translate </param>
        /// <param name="defaultValue"> Value to return is key is not found </param>
        public static string TranslateWithFallback(string id, string defaultValue)
        {		    
            if(sInst == null) 
			{
				Global.Placeholder();
                return defaultValue;
			}
			
			
     		// Compatible sets are searched first, then the added SkinFile containers in the order
     		// they were added.
     		string result = sInst.getKeysForThrusInContainerList(id);
			
			if(result != null)
			{
				return Replace(result);
			}

			return defaultValue;
        }

	
		/*
	     * private methods   
	     */
		
		private void AddWorksheet(XmlNode node)
		{
			XmlNodeList rowList = node.SelectNodes(".//ss:Row", mXMLNamespace);
			
			if(rowList == null)
			{
				throw new StringTableException("node ss:Row not found");
			}
			
		    // True while header rows are being read. The first row with no cells or an empty first
		    // cell switches it off, and later rows are read as data.
		    bool theWorksheetIsEmpty = true;
		    List<StringSet> instTables = new List<StringSet>();
			
			foreach(XmlNode row in rowList)
			{
				XmlNodeList nodes = row.SelectNodes(".//ss:Cell", mXMLNamespace);
				
				if(nodes == null)
				{
					throw new StringTableException("node ss:Cell not found");
				}
			
				if(nodes.Count < 1)
				{
					theWorksheetIsEmpty = false;
				}
				else
				{
					string key = GetData(nodes[0]);
					
					if(key.Length == 0)
					{
						theWorksheetIsEmpty = false;
					}
					// the first rows define the attributes of each column's string set
					else if(theWorksheetIsEmpty)
					{
						// first CELL in row contains key
						int it = 1;	
						int ic = 1;
						
						// for all cells in EACH row!
						while(it < nodes.Count)
						{										
							
							// ss:Index is 1-based and counts the key column, and
							// GetColumnNumberAttribute subtracts 1. So Index 3 gives ic 2, which
							// is the second set in spreadsheet column C, and sparse rows stay
							// aligned.
							int result = GetColumnNumberAttribute(nodes[it]);

							if(result >= 0)
							{
								ic = result;
							}
							
							// Grows the list so that set ic exists; a header row therefore defines
							// how many columns data rows may fill.
							while(instTables.Count <= ic - 1)
							{
								instTables.Add(new StringSet());
							}
							
							StringAttributes attributes = instTables[ic-1].Attributes;
							
							string value = GetData(nodes[it]);
							
							if(string.IsNullOrEmpty(value) == false)
							{
								attributes.AddFilter(key, value);
							}
									
							it++;
							ic++;
						}
					}
					// the following rows provide the key/value pairs of each column's string set
					else
					{
						int it = 1;
						// default index has to be 1
						int ic = 1;
						
						// for all cells in EACH row!
						while(it < nodes.Count)
						{										
							
							int result = GetColumnNumberAttribute(nodes[it]);

							if(result >= 0)
							{
								ic = result;
							}
							
							// ic is the column index
							// and is the index into the string set list

							if(ic > instTables.Count)
							{
								// Data cells beyond the columns defined by the header rows are
								// ignored for the rest of the row.
								break;
							}						
							
							string value = GetData(nodes[it]);
							
							if(string.IsNullOrEmpty(value) == false)
							{
								Dictionary<string, string> dict = instTables[ic-1].Values;
								
								try
								{
									// A duplicate key in the same set throws here; the error is
									// logged and the first value is kept.
									dict.Add(key, value);
								}
								catch(System.ArgumentException e)
								{
									Global.LogErrorWithException("StringTable.AddWorksheet: \"" + key + " | " + value + "\"", e, null);
								}
							}
								
							it++;														// We expect the columns to be in order
							ic++;
							
						} // while
					} // else
				} // else
			} // for row
				
			// A worksheet with no separator row never leaves header mode, so it fails and none of
			// its sets are added.
			if(theWorksheetIsEmpty)
			{
				Global.Fail("StringTable: invalid worksheet");
			}
			else
			{
				mStringContents.Sets.AddRange(instTables);
			}
		}
		
		private void AddWorksheet(string readContent)
		{
			try
			{				
				// load in file open test
				XmlDocument file = new XmlDocument();
				// With no resolver, the document loader does not fetch external resources that the
				// XML refers to.
				file.XmlResolver = null;
				file.Load(new StringReader(readContent));
				
				mXMLNamespace = new XmlNamespaceManager(file.NameTable);
				// The ss prefix maps to the SpreadsheetML namespace. This manager is shared with
				// AddWorksheet(XmlNode), GetData and GetColumnNumberAttribute, so it must be set
				// before they run.
				mXMLNamespace.AddNamespace("ss","urn:schemas-microsoft-com:office:spreadsheet");
				
				XmlNodeList nodes = file.SelectNodes("//ss:Worksheet", mXMLNamespace);
				
				if(nodes == null)
				{
					throw new StringTableException("node ss:Worksheet not found");	
				}
				
				foreach(XmlNode node in nodes) 
				{
				    XmlNode worksheetNameNode = node.SelectSingleNode("@ss:Name", mXMLNamespace);
					
					if(worksheetNameNode == null)
					{
						throw new StringTableException("attribute @ss:Name not found");
					}
					
					string worksheetName = worksheetNameNode.InnerText;
					
					/* 
					  * Skip the worksheet if its corresponding tab has it name prefix 
					  * with with an underscore. 
					  */
					if(!worksheetName.StartsWith("_"))
					{
						AddWorksheet(node);
					}
				}
				
			}
			catch(App.Configuration.DecalException e)
			{
				Global.LogErrorWithException("error during StringTable creation", e, null);
				return;
			}
		}
		
		private string GetData(XmlNode npro)
		{
			XmlNode data = npro.SelectSingleNode("./ss:Data", mXMLNamespace);
			
			if(data != null)
			{
				return data.InnerText;
			}
			
			// A cell without Data reads as empty, which counts as an empty key or a skipped value.
			return string.Empty;
		}
		
		private int GetColumnNumberAttribute(XmlNode node)
		{
			XmlNode index = node.SelectSingleNode("@ss:Index", mXMLNamespace);

			if(index == null)
			{
				// -1 means the cell has no explicit position and follows the previous one.
				return -1;
			}
			
			return System.Convert.ToInt32(index.InnerText) - 1;
		}

	    private string getKeysForThrusInContainerList(string searchKey)
	    {
	        string searchedString = null;
    
	        // look in the compatible string sets first
	        if(mStringContents.Sets.Where(x => x.Attributes.IsCompatible(mStringReplacements)).Any(x => x.Values.TryGetValue(searchKey, out searchedString)))
	        {
	            return searchedString;
	        }

	        foreach(SkinFile table in sInst.mStringTableContainers)
			{
			    searchedString = table.Get(searchKey);
				
				if(searchedString != null)
				{
				    return searchedString;
				}
			}
	        
	        return null;
	    }

        private static bool IsXmlFile(string path)
		{
			// The test is case-sensitive, so a file ending in .XML is not loaded.
			return path.EndsWith(".xml");
		}
	}
}
