/*
 * Renders the listed cameras into an offscreen texture the size of the screen, runs the enabled
 * effects over it in list order after rendering, and publishes the result as TargetTexture for
 * FinalBlitToScreen to draw. Update recreates the texture whenever the screen size changes and
 * points every camera at it.
 */
using System.Collections.Generic;
using UnityEngine;

using App.Core;


public abstract class ImageEffectBase : MonoBehaviour
{
	/// <summary>
	/// The default passes the texture through unchanged; each effect in the chain receives the
	/// previous effect's output.
	/// </summary>
	public virtual RenderTexture Process( RenderTexture texture )
	{
		return texture;
	}
}

public class ImageEffectChain : MonoBehaviour
{
	public List<ImageEffectBase> PostFx;
	public List<Camera> Cameras;

	public RenderTexture TargetTexture { get; private set; }
	private RenderTexture _targetTexture;
	
	public void Start()
	{
		if (!SystemInfo.supportsRenderTextures) {
			Global.LogWarning ("System does not support RenderTextures.", this);
			enabled = false;
			return;
		}
	}

	public void OnDisable()
	{
		// Cameras are sent back to the screen before their texture is destroyed.
		SetCameraTargetTexture( null );
		DestroyImmediate( _targetTexture );
	}

	public void OnDestroy()
	{
		DestroyImmediate( _targetTexture );
	}

	private void SetCameraTargetTexture( RenderTexture texture )
	{
		foreach( var camera in Cameras ) {
			camera.targetTexture = texture;
		}
	}

	public void Update()
	{
		// destroy if size changed
		if (_targetTexture == null || _targetTexture.width != Screen.width || _targetTexture.height != Screen.height) {
			DestroyImmediate( _targetTexture );

			_targetTexture = new RenderTexture( Screen.width, Screen.height, 16 );	// We need the depth or else the 3d objects won't be occluded by each other
			// HideAndDontSave keeps Unity from unloading the texture on its own, which is why
			// OnDisable and OnDestroy destroy it explicitly.
			_targetTexture.hideFlags = HideFlags.HideAndDontSave;
			SetCameraTargetTexture( _targetTexture );
		}
	}

	public void OnPostRender()
	{
		RenderTexture src = _targetTexture;
		if( src == null )
			return;

		// apply effect chain
		foreach( var fx in PostFx )
		{
			if( !fx.enabled )
				continue;

			src = fx.Process( src );

			if( src == null ) {
				Global.LogError( "Postprocessing effect returned null RenderTexture", null );
			}
		}

		// published final texture for blitting.
		TargetTexture = src;
	}
}
