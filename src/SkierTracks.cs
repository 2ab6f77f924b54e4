/*
 * Lays ski tracks as coloured decal stripes inside a shared DecalMesh that Start finds by object
 * name. While Paused is false, LateUpdate records the transform's pose each frame, and RecordPoint
 * extends the newest stripe or starts a new one joined to the last when it fills. Colours combine
 * an intensity from a FeatureMapModulator and an alpha from a GhostAlphaBlender, each found on
 * this object or an ancestor. TrimTail removes recent vertices, and Reset drops stripes that are
 * not kept alive.
 */
using System.Collections.Generic;
using UnityEngine;

[ObfuscatorSkipMonoBehaviour]
public class SkierTracks : MonoBehaviour
{
	public float AlphaLeft = 1f;

	public float AlphaRight = 1f;

	public Material Material;

	public bool Paused = true;

	public float SkiWidth = 0.1f;

	public bool WrapUVs = true;

	private DecalMesh _Mesh;

	private FeatureMapModulator _featureMapModulator;

	private List<DecalStripe> _stripes = new List<DecalStripe>();

	private GhostAlphaBlender _slowMotion;

	/// <summary>
	/// This does nothing until Start has found the mesh. The limits and fade settings are fixed
	/// here, and only width, UV wrapping, reset and keep-alive come from fields or the caller.
	/// </summary>
	public void AddStripe(bool p_locked = false, bool doReset = false)
	{
		if (this._Mesh == null)
		{
			return;
		}
		int stripeDataLimit = 50;
		int vertexLimit = 50;
		float alpha = 0.5f;
		float highAlpha = 10f;
		float lowAlpha = 2f;
		float angleAlpha = 1f;
		bool addFalloffAlphaFade = true;
		bool addAngleAlphaFade = true;
		bool addMovementAlphaFade = true;
		bool makeSticky = true;
		DecalStripe _stripe = new DecalStripe(stripeDataLimit, vertexLimit, this.SkiWidth, alpha, highAlpha, lowAlpha, angleAlpha, doReset, addFalloffAlphaFade, addAngleAlphaFade, addMovementAlphaFade, makeSticky, this.WrapUVs)
		{
			KeepAlive = p_locked
		};
		this._stripes.Add(_stripe);
		this._Mesh.AddDecal(_stripe);
	}

	public void TrimTail(float deltaTime)
	{
		if (this._stripes.Count < 1)
		{
			return;
		}
		// The budget is deltaTime squared because each step returns a squared distance, so
		// deltaTime 0.1 allows 0.01 of summed squared length.
		float limit = deltaTime * deltaTime;
		float removed = 0f;
		// The loop walks from the newest stripe backwards and trims one vertex pair from each
		// stripe it visits. It stops when the budget is reached or the stripes run out.
		for (int i = this._stripes.Count - 1; i >= 0 && removed < limit; i--)
		{
			DecalStripe decal = this._stripes[i];
			removed += this.CheckForShortDistanceMovement(decal);
		}
	}

	public void LateUpdate()
	{
		if (this.Paused)
		{
			return;
		}
		Transform transform = base.transform;
		Matrix4x4 matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
		// Column 1 of this rotation-translation matrix is the transform's up direction.
		Vector3 p_up = matrix.GetColumn(1);
		this.RecordPoint(transform.position, p_up, transform.rotation);
	}

	public void OnDestroy()
	{
		this.Reset(false);
		this._Mesh = null;
	}

	public void Reset(bool resetLocked = false)
	{
		if (this._Mesh != null)
		{
			foreach (DecalStripe current in this._stripes)
			{
				// Stripes flagged KeepAlive stay in the mesh unless resetLocked is set. The list
				// is cleared either way, so kept stripes are no longer tracked here.
				if (!current.KeepAlive || resetLocked)
				{
					this._Mesh.RemoveDecal(current);
				}
			}
		}
		this._stripes.Clear();
	}

	public void Start()
	{
		if (this._Mesh == null)
		{
			DecalMesh[] decalMeshes = UnityEngine.Object.FindObjectsOfType(typeof(DecalMesh)) as DecalMesh[];
			if (decalMeshes != null)
			{
				for (int i = 0; i < decalMeshes.Length; i++)
				{
					DecalMesh decalMesh = decalMeshes[i];
					if (decalMesh.gameObject.name.Equals("SkierTracks (DecalMesh)"))
					{
						this._Mesh = decalMesh;
						break;
					}
				}
			}
			if (this._Mesh != null)
			{
				this._Mesh.renderer.material = this.Material;
			}
		}
		Transform parent = base.transform;
		// Each walk checks this object first, then each parent in turn, and stops at the first
		// component found.
		while (this._slowMotion == null && parent != null)
		{
			this._slowMotion = parent.gameObject.GetComponent<GhostAlphaBlender>();
			parent = parent.parent;
		}
		parent = base.transform;
		while (this._featureMapModulator == null && parent != null)
		{
			this._featureMapModulator = parent.gameObject.GetComponent<FeatureMapModulator>();
			parent = parent.parent;
		}
	}

	public void RecordPoint(Vector3 skierMeshPosition, Vector3 up, Quaternion skierRotation)
	{
		if (this._Mesh == null)
		{
			return;
		}
		if (this._stripes.Count == 0)
		{
			this.AddStripe(false, false);
		}
		else
		{
			if (this._stripes[this._stripes.Count - 1].IsFull())
			{
				// The new stripe inherits KeepAlive and gets copies of the full stripe's last two
				// vertices, so the track continues without a gap.
				this.AddStripe(this._stripes[this._stripes.Count - 1].KeepAlive, true);
				DecalStripe previousStripe = this._stripes[this._stripes.Count - 2];
				DecalStripe newStripe = this._stripes[this._stripes.Count - 1];
				newStripe.CopyVertex(previousStripe, previousStripe.VertexCount - 2);
				newStripe.CopyVertex(previousStripe, previousStripe.VertexCount - 1);
			}
		}
		DecalStripe stripe = this._stripes[this._stripes.Count - 1];
		stripe.Update(skierMeshPosition, up, skierRotation);
		float intensity = 1f;
		if (this._featureMapModulator != null)
		{
			intensity = this._featureMapModulator.Intensity;
		}
		float alpha = 1f;
		if (this._slowMotion && this._slowMotion.Target != null)
		{
			alpha = this._slowMotion.Alpha;
		}
		// The byte cast truncates, so intensity 0.5 gives shade 127, and alpha 1 with AlphaLeft
		// 0.5 gives alpha 127.
		byte shade = (byte)(255f * intensity);
		Color32 p_color = new Color32(shade, shade, shade, (byte)(alpha * this.AlphaLeft * 255f));
		Color32 p_color2 = new Color32(shade, shade, shade, (byte)(alpha * this.AlphaRight * 255f));
		// Only the final vertex pair is recoloured: the first vertex with AlphaLeft and the second
		// with AlphaRight.
		stripe.SetVertexColor(stripe.VertexCount - 2, p_color);
		stripe.SetVertexColor(stripe.VertexCount - 1, p_color2);
	}

	private float CheckForShortDistanceMovement(DecalStripe decal)
	{
		// Stripes with no more than one vertex pair or six indices are left alone and count as
		// zero length.
		if (decal.VertexCount - 2 <= 0)
		{
			return 0f;
		}
		if (decal.IndexCount - 6 <= 0)
		{
			return 0f;
		}
		Vector3 lastVertex = decal.GetVertices()[decal.VertexCount - 1];
		// Lowering the counts drops the last vertex pair and its six indices. The result is the
		// squared distance between the dropped last vertex and the new last vertex.
		decal.VertexCount -= 2;
		decal.IndexCount -= 6;
		Vector3 newLastVertex = decal.GetVertices()[decal.VertexCount - 1];
		Vector3 delta = newLastVertex - lastVertex;
		return delta.sqrMagnitude;
	}
}
