/*
 * Copies the image effect chain's final texture to the screen just before this camera renders, and
 * turns itself off on systems without render texture support.
 */
using UnityEngine;
using App.Core;

public class FinalBlitToScreen : MonoBehaviour
{
	public ImageEffectChain ImageEffectChain = null;

	public void Start()
	{
		if (!SystemInfo.supportsRenderTextures) {
			Global.LogWarning ("System does not support RenderTextures.", this);
			enabled = false;
			return;
		}
	}
	
	public void OnPreRender()
	{
		if (ImageEffectChain == null ||
			!ImageEffectChain.enabled ||
		    ImageEffectChain.TargetTexture == null)
			return;

		RenderTexture dest = null;

		ImageEffectChain.TargetTexture.MarkRestoreExpected();
		// A null destination makes Graphics.Blit draw to the screen.
		Graphics.Blit( ImageEffectChain.TargetTexture, dest );
	}
}
