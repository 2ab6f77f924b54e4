/*
 * Base MonoBehaviour for build post-processing steps: subclasses may override the compatibility
 * text and step label, use ReadFile and WriteFile for whole-file text, and collect messages in
 * mErrors for WriteErrorReport.
 */
using System.Collections.Generic;
using System.IO;
using App.Core;
using UnityEngine;

[ObfuscatorSkipMonoBehaviour]
public class BuildPostProcessorBase : MonoBehaviour
{
	protected List<string> mErrors;

	public virtual string CompatibilityWarning
	{
		get
		{
			return "OK";
		}
	}

	public virtual string GetStepLabel()
	{
		return GetType().FullName + ".Do()";
	}

	public virtual string DescribeCompatibility( bool forceRedo = false )
	{
		return CompatibilityWarning;
	}

	protected string ReadFile( string fileName )
	{
		return File.ReadAllText( fileName );
	}

	protected void WriteFile( string fileName, string content )
	{
		File.WriteAllText( fileName, content );
	}

	/// <summary>
	/// mErrors must be set before this runs. The report file is always written, holding only the
	/// header line when there are no errors; otherwise each error is appended and also logged.
	/// </summary>
	protected void WriteErrorReport( string pName, string pErrorFile )
	{
		string textErrors = "Errors for generation with " + pName + "\n";

		if ( mErrors.Count == 0 )
		{
			Global.LogCategoryInfo( LogCat.BUILD, "There were no \"" + this.GetType().Name + "\"errors, good job :)", null );
		}
		else
		{
			foreach ( string error in mErrors )
			{
				textErrors += "\n" + error;
				Global.LogCategoryError( LogCat.BUILD, error, null );
			}
		}

		WriteFile( pErrorFile, textErrors );
	}
}// class BuildPostProcessorBase
