/*
 * Draws a shadow blob under a Source transform as a four-vertex quad inside a shared DecalMesh
 * found by object name, and switches off this object's own renderer once the quad is placed. In
 * automatic mode LateUpdate casts a ray straight down against the colliders given to
 * SetTrackColliders. In ManualMode a caller feeds poses through RecordPose, and ApplyInterpolated
 * blends the previous and current pose. Both paths end in UpdateMesh, which rotates the quad,
 * scales it by height and writes its vertices. OnEnable and OnDisable add and remove the quad, and
 * updates wait until Start has fetched the renderer.
 */
using System.Collections.Generic;
using Achievements;
using App.Configuration;
using App.Core;
using UnityEngine;

[ObfuscatorSkipMonoBehaviour]
public class ShadowBlobCaster : MonoBehaviour
{
	public float DistanceMax = 10f;

	public float DistanceMin = 0.5f;

	public bool ManualMode;

	public Transform Source;

	private DecalBuffer _ShadowBlobDecal;

	private DecalMesh _ShadowBlobDecalMesh;

	private bool _Stop;

	private float _currentDistance;

	/// <summary>
	/// _data and _lastData hold the pose values from RecordPose that ApplyInterpolated blends
	/// between.
	/// </summary>
	private CameraTransition _data = new CameraTransition(true);

	private Renderer _renderer;

	private float _lastDistance;

	private CameraTransition _lastData = new CameraTransition(true);

	private List<Collider> _Colliders;

	public bool Stop
	{
		get
		{
			return this._Stop;
		}
		set
		{
			this._Stop = value;
		}
	}

	/// <summary>
	/// Each call replaces the collider list with every collider under the given objects and their
	/// children. A null argument leaves the previous list in place, and an empty result keeps
	/// LateUpdate idle because it needs a non-empty list.
	/// </summary>
	public void SetTrackColliders(List<GameObject> trackSetup)
	{
		if (trackSetup != null)
		{
			Global.LogCategoryInfo(LogCat.PHYSICS, "ShadowBlobCaster: found TrackSetup", null);
			this._Colliders = new List<Collider>();
			foreach (GameObject current in trackSetup)
			{
				if (!(current == null))
				{
					Collider[] componentsInChildren = current.GetComponentsInChildren<Collider>();
					if (componentsInChildren != null && componentsInChildren.Length > 0)
					{
						this._Colliders.AddRange(componentsInChildren);
						for (int i = 0; i < componentsInChildren.Length; i++)
						{
							Collider collider = componentsInChildren[i];
							Global.LogCategoryInfo(LogCat.PHYSICS, "add collider: " + collider.name, null);
						}
					}
				}
			}
		}
		else
		{
			Global.LogCategoryInfo(LogCat.PHYSICS, "ShadowBlobCaster: TrackSetup == null", null);
		}
	}

	public void LateUpdate()
	{
		if (this.ManualMode)
		{
			return;
		}
		if (this._Stop)
		{
			return;
		}
		if (this._Colliders == null)
		{
			return;
		}
		if (this.Source == null)
		{
			return;
		}
		if (this._Colliders.Count <= 0)
		{
			return;
		}
		if (this._renderer == null)
		{
			return;
		}
		Ray ray = new Ray(this.Source.position, new Vector3(0f, -1f, 0f));
		RaycastHit raycastHit = default(RaycastHit);
		bool hasHit = false;
		// The loop stops at the first collider that the 100-unit downward ray hits, so raycastHit
		// holds that hit. Colliders are tried in list order, not nearest first.
		for (int i = 0; i < this._Colliders.Count && !hasHit; i++)
		{
			hasHit |= this._Colliders[i].Raycast(ray, out raycastHit, 100f);
		}
		if (hasHit)
		{
			this.UpdateMesh(raycastHit.point, raycastHit.normal, raycastHit.distance);
		}
	}

	public void OnDisable()
	{
		if (this._ShadowBlobDecalMesh == null)
		{
			return;
		}
		this._ShadowBlobDecalMesh.RemoveDecal(this._ShadowBlobDecal);
		// Clearing the field lets the next OnEnable build a fresh quad and register it again.
		this._ShadowBlobDecal = null;
	}

	public void OnEnable()
	{
		this.Initialize();
	}

	public void ApplyInterpolated(float factor)
	{
		if (!this.ManualMode)
		{
			return;
		}
		if (this._Stop)
		{
			return;
		}
		if (this._Colliders == null)
		{
			return;
		}
		if (this.Source == null)
		{
			return;
		}
		if (this._Colliders.Count <= 0)
		{
			return;
		}
		if (this._renderer == null)
		{
			return;
		}
		// The blended _lastData value becomes UpdateMesh's p_rotation argument, which UpdateMesh
		// uses as the quad's centre point, and the blended _data value becomes its up vector.
		// Distance blends linearly, so factor 0.25 between 2 and 6 gives 3.
		Vector3 p_rotation = this._lastData.GetLerped(factor).GetValue();
		Vector3 p_up = this._data.GetLerped(factor).GetValue();
		float p_distance = Mathf.Lerp(this._lastDistance, this._currentDistance, factor);
		this.UpdateMesh(p_rotation, p_up, p_distance);
	}

	public void Start()
	{
		this.Stop = false;
		// The renderer is fetched only here, so every update returns early on the null check until
		// Start runs. Unity runs OnEnable before Start, so Initialize has normally built the quad
		// already and this call returns at once.
		this._renderer = base.renderer;
		this.Initialize();
	}

	public void RecordPose(Vec3 newRaycastHitPoint, Vec3 newRaycastHitNormal, float newRaycastHitDistance)
	{
		Quat rotation;
		rotation = new Quat();
		// The hit point goes into _lastData and the normal into _data, each paired with a default
		// Quat. The old distance moves to _lastDistance, so the first call blends from an initial
		// distance of zero.
		this._lastData.GetSet(newRaycastHitPoint, rotation);
		this._data.GetSet(newRaycastHitNormal, rotation);
		this._lastDistance = this._currentDistance;
		this._currentDistance = newRaycastHitDistance;
	}

	private void Initialize()
	{
		// The quad is built only when none exists, so repeated calls do no extra work.
		if (this._ShadowBlobDecal != null)
		{
			return;
		}
		this._ShadowBlobDecal = new DecalBuffer(4, 2, false, true, true, false);
		// These two triangles over the four corners below form a square from -1 to 1 on x and z,
		// with UVs mapped corner to corner.
		this._ShadowBlobDecal.AddTriangle(1, 0, 2);
		this._ShadowBlobDecal.AddTriangle(2, 3, 0);
		this._ShadowBlobDecal.AddVertex(new Vector3(-1f, 0f, -1f), null, new Color32(255, 255, 255, 255), new Vector2(0f, 0f), null);
		this._ShadowBlobDecal.AddVertex(new Vector3(1f, 0f, -1f), null, new Color32(255, 255, 255, 255), new Vector2(1f, 0f), null);
		this._ShadowBlobDecal.AddVertex(new Vector3(1f, 0f, 1f), null, new Color32(255, 255, 255, 255), new Vector2(1f, 1f), null);
		this._ShadowBlobDecal.AddVertex(new Vector3(-1f, 0f, 1f), null, new Color32(255, 255, 255, 255), new Vector2(0f, 1f), null);
		// The mesh is known only after UpdateMesh has found it, as when the object is re-enabled
		// after OnDisable removed the quad.
		if (this._ShadowBlobDecalMesh != null)
		{
			this._ShadowBlobDecalMesh.AddDecal(this._ShadowBlobDecal);
		}
	}

	private void UpdateMesh(Vector3 p_rotation, Vector3 p_up, float p_distance)
	{
		if (this._renderer.enabled)
		{
			// The object's own renderer is switched off as soon as the blob quad is positioned.
			this._renderer.enabled = false;
		}
		// This tilts world up onto the surface normal, then spins about that normal by the
		// Source's yaw, so the quad turns with the Source.
		Quaternion rotation = Quaternion.AngleAxis(this.Source.rotation.eulerAngles.y, p_up) * Quaternion.FromToRotation(new Vector3(0f, 1f, 0f), p_up);
		// The quad is lifted 0.1 units above the surface along world y.
		Vector3 center = p_rotation + new Vector3(0f, 0.1f, 0f);
		// Lerp clamps its factor to 0..1. With the defaults 0.5 and 10, a distance of 5.5 gives
		// factor 0.5 and half size, 0.5 or less gives full size, and 10.5 or more shrinks the quad
		// to nothing.
		float scale = Mathf.Lerp(1f, 0f, (p_distance - this.DistanceMin) / this.DistanceMax);
		if (this._ShadowBlobDecal == null)
		{
			return;
		}
		if (this._ShadowBlobDecalMesh == null)
		{
			// The shared mesh is looked up lazily by object name. If none matches, a warning is
			// logged and the search repeats on the next update.
			DecalMesh[] decalMeshes = UnityEngine.Object.FindObjectsOfType(typeof(DecalMesh)) as DecalMesh[];
			if (decalMeshes != null)
			{
				for (int i = 0; i < decalMeshes.Length; i++)
				{
					DecalMesh decalMesh = decalMeshes[i];
					if (decalMesh.gameObject.name.Equals("ShadowBlobs (DecalMesh)"))
					{
						this._ShadowBlobDecalMesh = decalMesh;
						break;
					}
				}
			}
			if (this._ShadowBlobDecalMesh != null)
			{
				this._ShadowBlobDecalMesh.AddDecal(this._ShadowBlobDecal);
				// The decal mesh gets its own copy of this renderer's material with _Color set to
				// white, while the vertex colours below take this renderer's _Color.
				this._ShadowBlobDecalMesh.renderer.material = new Material(this._renderer.sharedMaterial);
				this._ShadowBlobDecalMesh.renderer.material.SetColor("_Color", Color.white);
			}
			else
			{
				Global.LogWarning("Could not find 'ShadowBlobs (DecalMesh)'", null);
			}
		}
		// The vertices keep the corner order from Initialize, each one scaled about the centre and
		// rotated into the surface frame.
		Color32 color = (Color32)this._renderer.sharedMaterial.GetColor("_Color");
		this._ShadowBlobDecal.SetVertex(0, center + rotation * (new Vector3(-1f, 0f, -1f) * scale), color, null);
		this._ShadowBlobDecal.SetVertex(1, center + rotation * (new Vector3(1f, 0f, -1f) * scale), color, null);
		this._ShadowBlobDecal.SetVertex(2, center + rotation * (new Vector3(1f, 0f, 1f) * scale), color, null);
		this._ShadowBlobDecal.SetVertex(3, center + rotation * (new Vector3(-1f, 0f, 1f) * scale), color, null);
	}
}
