/*
 * Keeps a singleton registry that maps a loader type to the configuration sections loaded for it,
 * and answers lookups of a section by its type. Registering creates a ConfigSource and fills it at
 * once: in the editor from the .xml files of a folder (and, while playing, its .protobuf.bytes
 * files); in a player from an asset bundle's contents and from a manifest of resource files; or
 * from raw UTF-8 XML byte arrays. FindSection and HasSection scan one loader type's entries for a
 * section assignable to the requested type. Save writes a changed section back to its files, and
 * does so only in the editor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using App.Core;
using UnityEngine;

namespace App.Configuration
{
	public class ConfigManager
	{
		/// <summary>
		/// One registered loader type's source settings plus the sections last loaded from them;
		/// LoadEntry clears and refills Entries on every load.
		/// </summary>
		private class ConfigSource
		{
			public string FolderPath;
			public List<SectionEntry> Entries = new List<SectionEntry>();
			public string BundleName;
			public string ManifestPath;
		}

		/// <summary>
		/// A loaded section and the files it came from; both paths stay null for sections read from
		/// bundles, manifests or byte arrays, so Save rewrites no file for those.
		/// </summary>
		private class SectionEntry
		{
			public string XmlPath;
			public string ProtobufPath;
			public XmlSection Section;
		}

		private static ConfigManager mInstance;
		/// <summary>
		/// Keyed by the loader type passed as T, such as AppConfig2 or ProjectConfig, so each such
		/// type has at most one source.
		/// </summary>
		private Dictionary<Type, ConfigSource> mEntries = new Dictionary<Type, ConfigSource>();

		public static ConfigManager GetInstance()
		{
			// Created on the first call and reused afterwards.
			return mInstance ?? ( mInstance = new ConfigManager() );
		}

		/// <param name="path"> Path where all xml files from are loaded from </param>
		/// <param name="assetBundle"> Asset bundle where all xml files are stored </param>
		/// <param name="xmlAssetBundleContent"> Path of the generated XmlAssetBundleContent that lists all files contained in the asset bundle </param>
		public void Register<T>( string path, string assetBundle = null, string xmlAssetBundleContent = null, bool required = true )
		{
			// reLoad true means an already registered type gets its folder replaced and its
			// sections reloaded instead of being left as is.
			RegisterOrUpdate<T>( path, assetBundle, xmlAssetBundleContent, required, true );
		}

		public SECTION FindSection<SECTION>( Type loaderType ) where SECTION : XmlSection
		{
			// fatal true makes a missing section log an error; HasSection passes false so a probe
			// only logs when the loader type itself is not registered.
			return GetSectionFromEntry<SECTION>( loaderType, true );
		}

		public bool HasSection<LOADED>( Type loaderType ) where LOADED : XmlSection
		{
			return ( GetSectionFromEntry<LOADED>( loaderType, false ) != null );
		}

		/// <summary>
		/// Hashes the UTF-8 bytes of the string with DigestTransform and returns its Hash.
		/// </summary>
		public static byte[] ComputeHash( string pString )
		{
			byte[] stringBytes = Encoding.UTF8.GetBytes( pString );

			var md5 = new DigestTransform();
			md5.Update( stringBytes );
			return md5.Hash;
		}

		public bool IsRegistered<LOADED>()
		{
			return mEntries.ContainsKey( typeof( LOADED ) );
		}

		public void RegisterOrUpdate<T>( string path, string assetBundle = null, string xmlAssetBundleContent = null, bool required = true, bool reLoad = false )
		{
			ConfigSource entry;

			// The first registration stores folder, bundle and manifest, then loads. Later calls
			// with reLoad change only FolderPath, keeping the bundle and manifest from the first
			// call; without reLoad they do nothing.
			if ( !mEntries.TryGetValue( typeof( T ), out entry ) )
			{
				entry = new ConfigSource {FolderPath = path, BundleName = assetBundle, ManifestPath = xmlAssetBundleContent};
				mEntries.Add( typeof( T ), entry );

				LoadEntry( entry, required );
			}
			else if ( reLoad )
			{
				entry.FolderPath = path;
				LoadEntry( entry, required );
			}
		}

		/// <summary>
		/// Unlike RegisterOrUpdate, both branches reload, so an existing entry's sections are
		/// replaced by those parsed from files.
		/// </summary>
		public void LoadFromBytes<T>( IEnumerable<byte[]> files, bool required = true )
		{
			ConfigSource entry;

			if ( !mEntries.TryGetValue( typeof( T ), out entry ) )
			{
				entry = new ConfigSource();
				mEntries.Add( typeof( T ), entry );

				LoadEntry( entry, files, required );
			}

			else
			{
				LoadEntry( entry, files, required );
			}
		}

		/// <summary>
		/// This function is supposed to be called after xml is loaded and
		/// changed by code (e.g. after randomizing bundle dependencies). It is neccessary to make sure the
		/// code is saived, otherwise in runtime, old xml would be provided and temporary changes would be ignored.
		/// Warning! if assets are bundled, the config must have been loaded from project's Assets
		/// </summary>
		public void Save<T>( XmlSection section )
		{
			// Outside the editor the call returns without writing or storing anything.
			if ( !Application.isEditor )
			{
				return;
			}

			ConfigSource entry;

			if ( !mEntries.TryGetValue( typeof( T ), out entry ) )
			{
				Global.LogError( "ConfigManager.Save<" + typeof( T ).Name + "> failed, config not initialized (Load must be called before)", null );
				return;
			}

			// Looked up by the section's runtime type; when no loaded section matches, the section
			// is written as a new XML file in the folder, named from its XML type name, and added
			// to the entries.
			SectionEntry sectionEntry = GetSectionEntry( typeof( T ), section.GetType() );
			if ( sectionEntry == null )
			{
				string fileName = entry.FolderPath + "/" + XmlTools.GetXmlTypeName( section.GetType() ) + ".xml";
				XmlTools.SaveXml( fileName, section );
				entry.Entries.Add( new SectionEntry {XmlPath = fileName, Section = section} );
			}
			else
			{
				// Replacing the in-memory section first means later FindSection calls return this
				// instance even when no file path is set.
				sectionEntry.Section = section;

				// A section loaded from protobuf also carries its XML twin's path, so both files
				// are rewritten and neither is left stale.
				if ( !string.IsNullOrEmpty( sectionEntry.ProtobufPath ) )
				{
					byte[] content = MagicSerializer.Serialize( section );
					Global.WriteFile2( sectionEntry.ProtobufPath, content );
				}

				if ( !string.IsNullOrEmpty( sectionEntry.XmlPath ) )
				{
					XmlTools.SaveXml( sectionEntry.XmlPath, section );
				}
			}
		}

		private void LoadEntry( ConfigSource entry, bool required = true )
		{
			// Clearing first means a reload drops sections whose files have gone.
			entry.Entries.Clear();

			// In the editor only the folder is read; bundle and manifest settings are not used.
			if ( Application.isEditor )
			{
				LoadEntryFromFileSystem( entry, required );
				return;
			}

			// In a player the bundle and the manifest are both read when both are set, and their
			// sections are added together.
			if ( entry.BundleName != null )
			{
				var manager = State.GetManager<AssetBundleManager>();
				string[] contentFiles = manager.GetBundleContents( entry.BundleName, required );

				if ( contentFiles == null )
				{
					Global.LogError( "ConfigManager.ForceLoad failed, could not obtain content of bundle " + entry.BundleName, null );
				}
				else
				{
					foreach ( string file in contentFiles )
					{
						// When LoadAsset returns bytes for a file, that copy is used in place of
						// the bundle's copy.
						byte[] contentAsset = LiveAssetManager.LoadAsset( file );
						DataSource assetDataPath;
						if ( contentAsset != null )
						{
							assetDataPath = new MemoryDataSource( file, contentAsset, required );
						}
						else
						{
							assetDataPath = new AssetBundleDataSource( file, required, null );
						}

						// Files that yield no section are skipped.
						XmlSection section = LoadValueFromIAssetPath( assetDataPath );
						if ( section != null )
						{
							entry.Entries.Add( new SectionEntry {Section = section} );
						}
					}
				}
			}

			if ( entry.ManifestPath != null )
			{
				XmlAssetBundleContent content = XmlTools.LoadXml<XmlAssetBundleContent>( entry.ManifestPath, true );

				if ( content != null )
				{
					foreach ( string file in content.Names )
					{
						byte[] contentAsset = LiveAssetManager.LoadAsset( file );
						DataSource assetDataPath;
						if ( contentAsset != null )
						{
							assetDataPath = new MemoryDataSource( file, contentAsset, required );
						}
						else
						{
							// Manifest names not found through LoadAsset are read as resources,
							// not from a bundle.
							assetDataPath = new ResourceDataSource( file, required );
						}

						XmlSection section = LoadValueFromIAssetPath( assetDataPath );
						if ( section != null )
						{
							entry.Entries.Add( new SectionEntry {Section = section} );
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns null when no entry matches; the cast always succeeds otherwise, since
		/// GetSectionEntry only matches sections assignable to SECTION.
		/// </summary>
		private SECTION GetSectionFromEntry<SECTION>( Type requestingType, bool fatal ) where SECTION : XmlSection
		{
			SectionEntry sectionEntry = GetSectionEntry( requestingType, typeof( SECTION ) );

			if ( fatal && sectionEntry == null )
			{
				Global.LogError( "ConfigManager.GetSectionEntry: Section " + typeof( SECTION ).Name + " not found", null );
			}

			return sectionEntry == null ? null : sectionEntry.Section as SECTION;
		}


		private SectionEntry GetSectionEntry( Type requestingType, Type sectionType )
		{
			ConfigSource entry;

			if ( !mEntries.TryGetValue( requestingType, out entry ) )
			{
				Global.LogError( "ConfigManager.GetSectionEntry(" + requestingType.Name + ") failed, config not loaded", null );
				return null;
			}

			// Matches subclasses too, so asking for XmlSection returns any loaded section. Every
			// add site either checks Section for null or has already called GetType on it, so
			// Section is never null here.
			List<SectionEntry> results = entry.Entries.Where( pEntry => sectionType.IsAssignableFrom( pEntry.Section.GetType() ) ).ToList();

			if ( results.Count <= 0 )
			{
				return null;
			}

			// Duplicates only warn; the first match in load order wins, which in the editor puts
			// protobuf sections ahead of XML ones.
			if ( results.Count > 1 )
			{
				string path = requestingType.ToString();
				// Only a loader type named exactly ConfigApp gets the literal folder path in the
				// hint; any other type is shown by its ToString.
				if ( requestingType.Name == "ConfigApp" )
				{
					path = "Assets/AppConfig";
				}

				Global.LogWarning( "Found mutliple xml sections of the type " + sectionType + ". Make sure there is no copy of a file in the " + path + " folder.", null );
			}

			return results[0];
		}

		/// <summary>
		/// Each array is decoded as UTF-8 XML text; arrays that do not yield an XmlSection are
		/// skipped.
		/// </summary>
		private void LoadEntry( ConfigSource entry, IEnumerable<byte[]> files, bool required )
		{
			entry.Entries.Clear();

			foreach ( byte[] file in files )
			{
				XmlSection section;
				{ section = XmlTools.LoadXmlFromString( Encoding.UTF8.GetString( file ), null, required, null ) as XmlSection; }

				if ( section != null )
				{
					entry.Entries.Add( new SectionEntry {Section = section} );
				}
			}
		}

		private void LoadEntryFromFileSystem( ConfigSource entry, bool required = true )
		{
			if ( !Application.isEditor )
			{
				Global.LogError( "ConfigApp.LoadFromFileSystem('" + entry.FolderPath + "') can only be called in the editor mode", null );
				return;
			}

			// A missing folder is created and nothing is loaded; the assertion only fails when the
			// folder still does not exist and required is true.
			if ( !Directory.Exists( entry.FolderPath ) )
			{
				Global.EnsureDirectory( entry.FolderPath );
				Global.AssertWithMessage( Directory.Exists( entry.FolderPath ) || !required, "ConfigApp.LoadFromFileSystem('" + entry.FolderPath + "'): Path does not exist" );

				return;
			}

			//protobuf
			if ( Application.isPlaying )
			{
				foreach ( string file in Global.ListDirectoryEntries( entry.FolderPath, false ).Where( IsProtobufConfig ) )
				{
					XmlSection section = MagicSerializer.DeserializeAsset<XmlSection>( new FileDataSource( file, required ) );

					if ( section == null )
					{
						continue;
					}

					entry.Entries.Add( new SectionEntry {Section = section, ProtobufPath = file, XmlPath = MagicSerializer.GetCachedString( file )} );
				}
			}

			//xml
			foreach ( string file in Global.ListDirectoryEntries( entry.FolderPath, false ).Where( IsXmlConfig ) )
			{
				// In play mode an XML file listed in the cached strings is skipped because its
				// protobuf twin was loaded above; outside play mode every XML file is loaded.
				if ( Application.isPlaying && MagicSerializer.GetCachedStrings().Contains( file ) )
				{
					//that is orphaned xml next to its protobuf twin - do not use it now
				}
				else
				{
					XmlSection section = XmlTools.LoadXml<XmlSection>( file, required );
					if ( section == null )
					{
						continue;
					}

					entry.Entries.Add( new SectionEntry {Section = section, XmlPath = file} );
				}
			}
		}

		private XmlSection LoadValueFromIAssetPath( DataSource assetDataPath )
		{
			// This suffix check is case-sensitive, unlike IsProtobufConfig.
			if ( assetDataPath.Location.EndsWith( ".protobuf.bytes" ) )
			{
				return MagicSerializer.DeserializeAsset<XmlSection>( assetDataPath );
			}

			string xmlContents = assetDataPath.GetText();

			// A null text yields no section rather than a parse error.
			if ( xmlContents == null )
			{
				return null;
			}

			// Parsing here always passes required true, whatever flag the data source was created
			// with.
			return XmlTools.LoadXmlFromString( xmlContents, null, true, null ) as XmlSection;
		}

		private static bool IsProtobufConfig( string path )
		{
			return path.EndsWith( ".protobuf.bytes", StringComparison.OrdinalIgnoreCase );
		}

		private static bool IsXmlConfig( string path )
		{
			return path.EndsWith( ".xml", StringComparison.OrdinalIgnoreCase );
		}
	} // class ConfigManager
}
