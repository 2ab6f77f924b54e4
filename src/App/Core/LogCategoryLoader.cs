/*
 * Decides which log categories are enabled at startup. It applies the settings array first,
 * matched to the LogCat enum by position. Outside the editor it then reads a per-platform text
 * source, whose contents set every category except All by a substring test and so override the
 * settings.
 */
using System;
using System.Linq;
using UnityEngine;

namespace App.Core
{
	public class LogCategoryLoader
	{		
		public LogCategoryLoader()
		{
		}
		
		public static void ApplyCategories()
		{
			LogCat[] cats = ((LogCat[])System.Enum.GetValues(typeof(LogCat)));
			// Entries map to categories by index, so the array is used only when its length equals
			// the enum's value count; otherwise it is skipped without a message.
			if(Global.Settings().GsLogCategories != null && (cats.Length == Global.Settings().GsLogCategories.Length)) 
			{
				for(int i = 0; i < cats.Length; i++) 
				{
					Global.SetLogCategoryEnabled(cats[i], Global.Settings().GsLogCategories[i]);
				}
			}
			
			string catString = null; 
			if(!UnityEngine.Application.isEditor) 
			{ 
				switch(Global.CurrentMagicPlatform()) 
				{ 
					case MagicPlatform.STANDALONE: 
						catString = Global.ReadTextFile2("logcategories.txt", false);
						if(catString != null) 
						{ 
							Global.LogInfo("Using logcategories.txt", null); 
						}
						break; 
						
					case MagicPlatform.WEBPLAYER: 
			            catString = Global.GetUrlParam("LogCategories"); 
						break; 
						
					case MagicPlatform.MOBILE: 
						break; 
						
					default: 
						Global.LogError("unexpected platform " + Global.CurrentMagicPlatform(), null); 
						break;
				}
			}
			
			// In the editor, on mobile, or when neither the file nor the URL parameter gave text,
			// the values taken from settings above stay in effect.
			if(catString == null) 
			{
				return;
			}
			
			foreach(LogCat cat in cats)
			{ 
				if(cat != LogCat.All) 
				{ 
					// This is a plain substring test, so a category is also enabled when its name
					// only appears inside a longer word in the text.
					Global.SetLogCategoryEnabled(cat, catString.Contains(cat.ToString())); 
				} 
			}
		}
	}
}
