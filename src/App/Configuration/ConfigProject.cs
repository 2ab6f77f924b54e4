/*
 * Static facade for project-wide option sections, registered in ConfigManager under the
 * ProjectConfig type. In a player the sections come from the manifest at ProjectConfigPath; in the
 * editor ConfigManager reads the folder given as SectionName. GetOrCreateSection registers on
 * demand and returns an existing section, or creates, saves and returns a default one.
 */
using System;
using System.Collections.Generic;

namespace App.Configuration
{
	public class ProjectConfig
	{
		#region FIELDS

		public const string SectionName = "ProjectOptions";
		/// <summary>
		/// Built from ProjectConfigBasePath declared below; const fields resolve regardless of
		/// declaration order.
		/// </summary>
		public const string ProjectConfigPath = ProjectConfigBasePath + ".xml";
		public const string ProjectConfigBasePath = "Assets/Resources/__CONFIG_PROJECT__";

		#endregion

		public static void Load( bool required = true )
		{
			ConfigManager.GetInstance().Register<ProjectConfig>( SectionName, null, ProjectConfigPath, required );
		}

		public static T GetOrCreateSection<T>() where T : XmlSection
		{
			ConfigManager.GetInstance().RegisterOrUpdate<ProjectConfig>( SectionName, null, ProjectConfigPath, true, false );

			T section;

			if ( ConfigManager.GetInstance().HasSection<T>( typeof( ProjectConfig ) ) )
			{
				section = ConfigManager.GetInstance().FindSection<T>( typeof( ProjectConfig ) );
			}
			else
			{
				// T needs a public parameterless constructor. Save stores it only in the editor,
				// so in a player each call returns a fresh default.
				section = Activator.CreateInstance( typeof( T ) ) as T;
				Save( section );
			}

			return section;
		}

		public static void LoadFromBytes( IEnumerable<byte[]> pContents, bool required = true )
		{
			ConfigManager.GetInstance().LoadFromBytes<ProjectConfig>( pContents, required );
		}

		public static void Save( XmlSection section )
		{
			ConfigManager.GetInstance().Save<ProjectConfig>( section );
		}

		public static void SaveLocalSettings()
		{
			Save( ProjectConfig.GetOrCreateSection<XmlLocalSettingsAppShared>() );
		}
	}
}
