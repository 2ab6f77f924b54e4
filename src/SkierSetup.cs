/*
 * Holds inspector-assigned references for a skier model: feet, rig and animation roots, models,
 * shadow blob material objects, renderers hidden in first-person mode and snow particle emitters.
 * It has no logic.
 */
using UnityEngine;

[AddComponentMenu("Skier/Skier Setup")]
[ObfuscatorSkipMonoBehaviour]
public class SkierSetup : MonoBehaviour
{
	public Transform CamTargetRoot;

	public Transform LeftFoot;

	public Material ShadowBlobMaterial;

	public GameObject ShadowBlobMaterialSwitcher;

	public Transform MeshesRoot;

	public Transform[] Models;

	public Renderer[] RenderersToDisableForFirstPersonMode;

	public Transform RightFoot;

	public Transform SkierAnimationRoot;

	public Transform SkierRig;

	public ParticleEmitter[] SkierSnowParticles;

	public ParticleEmitter[] SkierLargeSnowParticles;
}
