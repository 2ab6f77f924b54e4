/*
 * Loads a line-based key=value text asset from the Strings/gamebase folder of the asset bundles
 * and serves its values by key.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace App.Core
{
	public class SkinFile
	{
		private string FileName;
		private Dictionary< string, string > Dictionary = new Dictionary< string, string >();

		private SkinFile()
		{
		}

		/// <summary>
		/// Returns null, after logging, when the asset is missing or is not a TextAsset, so callers
		/// must check the result.
		/// </summary>
		public static SkinFile Load( string fileName )
		{
			SkinFile translation = new SkinFile{ FileName = "Strings/gamebase/" + fileName + ".txt" };

			TextAsset textAsset = AssetBundleManager.LoadAssetForOwner( null, translation.FileName ) as TextAsset;
			if( textAsset == null ) {
				Global.LogError( "failed to load skinfile '" + translation.FileName + "'", null );
				return null;
			}

			translation.Parse( textAsset.text );
			return translation;
		}
		
		/// <summary>
		/// Returns null for unknown keys.
		/// </summary>
		public string Get( string path )
		{
			string val;
			if( !Dictionary.TryGetValue( path, out val ) )
				return null;

			return val;
		}

		private void Parse( string fileData )
		{
			using( var data = new StringReader( fileData ) )
			{
				string line;
				while( ( line = data.ReadLine() ) != null )
				{
					ParseLine( line );
				}
			}
		}
		
		/// <summary>
		/// Splits at the first "=" without trimming, so "a=b=c" stores key "a" and value "b=c".
		/// Lines without "=", blank lines included, are logged and skipped; a repeated key is
		/// logged and the first value kept.
		/// </summary>
		private void ParseLine( string line )
		{
			int separator = line.IndexOf('=');
			if (separator < 0) {
				Global.LogError( "SkinFile '" + FileName + "', failed to parse line '" + line + "'", null );
				return;
			}

			string key = line.Substring( 0, separator );
			string val = line.Substring( separator + 1 );
			if( Dictionary.ContainsKey( key ) ) {
				Global.LogError( "SkinFile '" + FileName + "', key '" + key + "' defined twice", null );
				return;
			}

			Dictionary[ key ] = val;
		}
	}
}
