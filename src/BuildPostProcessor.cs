/*
 * MonoBehaviour, also run in edit mode, whose DoTheSteps logs each post-processor in mProcessors
 * with its compatibility description under the build category, or logs a warning instead when
 * called outside the editor.
 */
using System.Collections.Generic;
using App.Core;
using UnityEngine;

[ExecuteInEditMode]
public class BuildPostProcessor : BuildPostProcessorBase
{
	private List<BuildPostProcessorBase> mProcessors;

	#region Unity

	public void Awake()
	{
	}

	public void OnValidate()
	{
	}

	#endregion

	private void DoTheSteps()
	{
		if (!Application.isEditor)
		{
			Global.LogCategoryWarning( LogCat.BUILD, "This should have not happened, that BuildPostProcessor.DoTheSteps() was called from a non-editor player!", null );
			return;
		}

		foreach ( var postProcessor in mProcessors )
		{
			Global.LogCategoryInfo( LogCat.BUILD, postProcessor.GetType().FullName + ":" + postProcessor.DescribeCompatibility( false ), null );
		}
	}
}// class BuildPostProcessor
