/*
 * Holds inspector-assigned transforms for a skier's camera target, mount point and sound nodes for
 * other components to read. It has no behaviour of its own.
 */
using UnityEngine;

[AddComponentMenu("Skier/Skier Base Setup")]
[ObfuscatorSkipMonoBehaviour]
public class SkierBaseSetup : MonoBehaviour
{
	public Transform CamTarget;

	public Transform SkierMountPoint;

	public Transform SoundBaseNode;

	public Transform SoundCrashing;

	public Transform SoundFlagHit;

	public Transform SoundLanding;

	public Transform SoundSki;

	public Transform SoundSkiDesktopHard;

	public Transform SoundSkiDesktopSoft;

	public Transform SoundWindDesktop;
}
