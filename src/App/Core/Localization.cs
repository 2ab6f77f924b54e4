/*
 * Resolves a CultureInfo from an explicit culture name or a two-letter language code, falling back
 * to English, and exposes the Unity SystemLanguage to language code table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace App.Core
{
	public class CultureProvider
	{
		/// <summary>
		/// These codes are the keys of cultureNames; a code with no entry there makes GetCulture
		/// fall back to en-GB.
		/// </summary>
		private static Dictionary< SystemLanguage, string > languageCodes = new Dictionary< SystemLanguage, string >
		{
			{ SystemLanguage.English, "en" },
			{ SystemLanguage.German, "de" },
			{ SystemLanguage.French, "fr" },
			{ SystemLanguage.Italian, "it" },
			{ SystemLanguage.Czech, "cs" },
			{ SystemLanguage.Hugarian, "hu" },
			{ SystemLanguage.Norwegian, "no" },
			{ SystemLanguage.Polish, "pl" },
			{ SystemLanguage.Romanian, "ro" },
			{ SystemLanguage.Slovenian, "sl" },
			{ SystemLanguage.Slovak, "sk" },
			{ SystemLanguage.Spanish, "es" },
			{ SystemLanguage.Swedish, "sv" },
			{ SystemLanguage.Russian, "ru" },
			{ SystemLanguage.SerboCroatian, "hr" },
		};

		private static Dictionary< string, string > cultureNames = new Dictionary< string, string >
		{
			{ "en", "en-GB" },
			{ "de", "de-DE" },
			{ "fr", "fr-FR" },
			{ "it", "it-IT" },
			{ "cs", "cs-CZ" },
			{ "hu", "hu-HU" },
			{ "no", "nb-NO" },
			{ "pl", "pl-PL" },
			{ "ro", "ro-RO" },
			{ "sl", "sl-SI" },
			{ "sk", "sk-SK" },
			{ "es", "es-ES" },
			{ "sv", "sv-SE" },
			{ "ru", "ru-RU" },
			{ "hr", "hr-HR" },
		};

		/// <summary>
		/// A non-empty cultureName is used as is, then the culture mapped from languageCode, then
		/// en-GB; for example (null, "de") gives de-DE and (null, "xx") gives en-GB.
		/// </summary>
		public static CultureInfo GetCulture( string cultureName, string languageCode )
		{
			if( !String.IsNullOrEmpty( cultureName ) )
				return new CultureInfo( cultureName );

			string name = String.Empty;
			if( cultureNames.TryGetValue( languageCode, out name ) )
				return new CultureInfo( name );

			return new CultureInfo( cultureNames[ DefaultLanguageCode() ] );
		}

		public static string DefaultLanguageCode()
		{
			return "en";
		}

		/// <summary>
		/// Returns the shared static dictionary itself, so a caller's changes affect every later
		/// lookup.
		/// </summary>
		public static Dictionary< SystemLanguage, string > GetLanguageCodes()
		{
			return languageCodes;
		}

		public class LocaleTag
		{
		}
	}
}
