/*
 * Plain component holding a feature map texture, a blend colour and factor, and an optional
 * ambient colour.
 */
using UnityEngine;

public class FeatureMapTexture : MonoBehaviour
{
	public Texture2D FeatureMap;

	public Color BlendColor;

	public float BlendFactor;

	public Color Ambient;

	public bool UseAmbient;
}
