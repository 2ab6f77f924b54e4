/*
 * Settings of a build post-processing step that generates Obfuscar rule sets: which assemblies to
 * process, how verbose the rules are and which conditions count as errors. Through
 * CompatibilityWarning it reports that it cannot be used with the Webplayer target.
 */
using System.Collections.Generic;

namespace BuildPostProcessors
{
	public class AutomaticObfuscarRules : BuildPostProcessorBase
	{
		public enum ERulesVerbosityLevel
		{
			Minimum,
			Export_type_by_namespace_skips_as_comments
		}

		public enum EAssemblyTreatMode
		{
			Process_all_assemblies,
			Process_only_the_listed,
			Exclude_the_listed
		}

		public enum EErrorsLevel
		{
			Silent,
			Serializable_error,
			Missing_Mono_error,
			Obfuscated_attribute_error,
			Obfuscated_XML_entries
		}

		public static string OBFUSCAR_STEP_NOT_COMPATIBLE_WITH_WEBPLAYER = "Automatic Obfuscar rule set generation is not compatible with Webplayer target";

		public ERulesVerbosityLevel RulesVerbosityLevel;

		/// <summary>
		/// By default only the assemblies in AssemblyList are processed, and that list starts with
		/// Assembly-CSharp alone.
		/// </summary>
		public EAssemblyTreatMode HowToTreatAssembliesInTheList = EAssemblyTreatMode.Process_only_the_listed;

		public List<string> AssemblyList = new List<string>
		{
			"Assembly-CSharp"
		};

		/// <summary>
		/// Defaults to the last member of EErrorsLevel.
		/// </summary>
		public EErrorsLevel ErrorsLevel = EErrorsLevel.Obfuscated_XML_entries;

		public override string CompatibilityWarning => OBFUSCAR_STEP_NOT_COMPATIBLE_WITH_WEBPLAYER;
	}
}
