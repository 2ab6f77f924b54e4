/*
 * Static facade that ties one set of XML configuration sections, keyed by the AppConfig2 type, to
 * the shared ConfigManager singleton. Load or LoadFromPath must run before GetSection, HasSection
 * or Save, because those look up the entry registered under typeof(AppConfig2).
 */
namespace App.Configuration
{
	public class AppConfig2
	{
		#region FIELDS 

		public const string AppConfigPath = "Assets/AppConfig";

		#endregion

		#region Static

		public static bool IsLoaded()
		{
			return ConfigManager.GetInstance().IsRegistered<AppConfig2>();
		}

		public static void Load( bool required = true )
		{
			ConfigManager.GetInstance().Register<AppConfig2>( AppConfigPath, "AppConfig", null, required );
		}

		public static T GetSection<T>() where T : XmlSection
		{
			return ConfigManager.GetInstance().FindSection<T>( typeof( AppConfig2 ) );
		}

		public static bool HasSection<T>() where T : XmlSection
		{
			return ConfigManager.GetInstance().HasSection<T>( typeof( AppConfig2 ) );
		}

		/// <summary>
		/// Unlike Load, this passes reLoad false, so it does nothing when AppConfig2 is already
		/// registered.
		/// </summary>
		public static void LoadIfMissing( bool required = true )
		{
			ConfigManager.GetInstance().RegisterOrUpdate<AppConfig2>( AppConfigPath, "AppConfig", null, required, false );
		}

		public static void LoadFromPath( string path, bool required )
		{
			ConfigManager.GetInstance().Register<AppConfig2>( path, null, null, required );
		}

		public static void Save<T>( T instance ) where T : XmlSection
		{
			ConfigManager.GetInstance().Save<AppConfig2>( instance );
		}

		#endregion
	}// class AppConfig2
}
