/*
 * Measures how much of an ad area on this object's mesh the player sees. ResetVisibility scans the
 * mesh for triangles inside the ad group's UV rectangle, merges them per UV tile, and stores four
 * corners per merged polygon in AdRects. OnEnable turns a random sample of those rectangles into
 * trackers. Each render by an accepted camera ticks the trackers near the camera, adds their area
 * to VisibleArea, and parks far, hidden trackers until a staggered distance check brings them
 * back. CollectAdData sums the per-creative integrals and times, scaled to stand for every
 * rectangle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Core;
using AppConfig;
using AdGeometry;
using UnityEngine;

[AddComponentMenu("Ad Slot")]
public class AdSlot : AdSlotBase
{
	/// <summary>
	/// Every sampled tracker; rebuilt only in OnEnable.
	/// </summary>
	protected List<AdRectTracker> mAdInstances = new List<AdRectTracker>();
	private Transform mCamTransform;
	/// <summary>
	/// Round-robin offset from 0 to 9 used by IdentifyClosestGeometries.
	/// </summary>
	private int mCounter;
	/// <summary>
	/// The subset ticked on each render; trackers leave it when far and hidden, and rejoin it
	/// through IdentifyClosestGeometries.
	/// </summary>
	private LinkedList<AdRectTracker> mNearAdInstances = new LinkedList<AdRectTracker>();
	/// <summary>
	/// Frame of the last accepted or reset sample, used to detect skipped frames.
	/// </summary>
	private int mLastFrame;
	private Transform mTransform;
	/// <summary>
	/// Flat list holding four consecutive corners per rectangle, in this object's local space, as
	/// OnDrawGizmos maps them through localToWorldMatrix.
	/// </summary>
	public List<Vector3> AdRects = new List<Vector3>();
	private Material mDebugLineMaterial;
	private int mLayerAds;

	public override void Awake()
	{
		base.Awake();

		// Vertex-colored, alpha-blended line material for the debug outlines, hidden and not saved
		// with the scene.
		mDebugLineMaterial = new Material( "Shader \"Lines/Colored Blended\" {SubShader { Pass {" +
			"     Blend SrcAlpha OneMinusSrcAlpha" +
			"     ZWrite Off Cull Off Fog { Mode Off }" +
			"     BindChannels {" +
			"      Bind \"vertex\", vertex Bind \"color\", color }} } }" );
		mDebugLineMaterial.hideFlags = HideFlags.HideAndDontSave;
		mDebugLineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;

		this.mTransform = this.transform;

		this.mLayerAds = UnityEngine.LayerMask.NameToLayer("Ads");
	}

	public override void NotifyNearInstances(int adId)
	{
		// Only trackers currently showing switch to the new creative id.
		foreach (AdRectTracker adInstance in this.mNearAdInstances.Where(item => item.IsShowing))
		{
			adInstance.UpdateCreative(adId);
		}
	}

	public override void ResetAdSamples()
	{
		foreach (AdRectTracker i in this.mAdInstances)
		{
			i.Creative.Reset();
		}
	}

	public override int GetAdRectCount()
	{
		// Four points per rectangle; for example, 12 points give 3.
		return this.AdRects.Count / 4;
	}

	public override AdStatistics CollectAdData()
	{
		AdStatistics ad = new AdStatistics();
		
		// scale up to compensate for the share of ads that are evaluated
		float synthScaling = 1.0f / PercentageOfAdsEvaluated;
		// Only a share of rectangles gets trackers, so each value is divided by that share. With a
		// share of 0.1, every value is multiplied by 10.
		foreach (AdRectTracker adInstance in this.mAdInstances)
		{
			// Indexes 0 to 4 of each tracker's creative are summed into the same index of the
			// result.
			for( int a= 0; a<5; a++ )
			{
				ad.AddIntegral(adInstance.Creative.GetIntegral(a) * synthScaling, a );
				ad.AddTime(adInstance.Creative.GetTime(a) * synthScaling, a );
			}
		}
		
		return ad;
	}

	public override void OnEnable()
	{
		base.OnEnable();

		this.mAdInstances.Clear();
		this.mNearAdInstances.Clear();
		// mRandom draws a new value on each read, so each rectangle is kept on its own with chance
		// equal to the share. For example, 20 rectangles at 0.1 give about 2 trackers.
		for (int i = 0; i < this.AdRects.Count; i += 4)
		{
			if (mRandom <= PercentageOfAdsEvaluated)
			{
				AdRectTracker adSlotInstance = new AdRectTracker(this.AdRects[i], this.AdRects[i + 1], this.AdRects[i + 2],
					this.AdRects[i + 3], gameObject.isStatic);
				// Corners are mapped through this transform once, at enable time.
				adSlotInstance.TransformVertices(this.mTransform);
				this.mAdInstances.Add(adSlotInstance);
				this.mNearAdInstances.AddLast(adSlotInstance);
			}
		}
	}


	/// <summary>
	/// Tests whether the midpoint of two UVs lies inside closed ranges given as (min, max).
	/// </summary>
	protected bool IsCenterInside( Vector2 uv1, Vector2 uv2, Vector2 uRange, Vector2 vRange )
	{
		Vector2 vCenter = (uv1+uv2) * 0.5f;
		if( vCenter.x < uRange.x || vCenter.x > uRange.y ) return false;
		if( vCenter.y < vRange.x || vCenter.y > vRange.y ) return false;
		return true;
	}

	/// <summary>
	/// Clears AdRects and leaves it empty when there is no AdGroup or no mesh.
	/// </summary>
	public new void ResetVisibility()
	{
		this.AdRects.Clear();
		
		if (this.AdGroup == null)
		{
			return;
		}
		
		Mesh mesh = null;
		
		MeshFilter mf = this.GetComponent<MeshFilter>();
		if (mf != null)
		{
			mesh = mf.sharedMesh;				
		}
		else
		{
			SkinnedMeshRenderer smr = this.GetComponent<SkinnedMeshRenderer>();
			if (smr != null)
			{
				mesh = smr.sharedMesh;
			}
		}
		
		if (mesh == null)
		{
			Global.LogError("AdSlot on " + this.gameObject.name + " does not have a mesh!", this.gameObject);
			return;
		}
		
		Global.LogCategoryInfo(
			LogCat.DIGA,
			"CreateInstances from: " + mesh.name + " triangles=" + mesh.triangles.Length +
			" on GameObject " + this.gameObject.name,
			null
		);
		
		int[] t = mesh.triangles;
		Vector2[] u = mesh.uv;
		Vector3[] v = mesh.vertices;
		// The group's UV rectangle as four corners, in the order (u0,v0), (u1,v0), (u1,v1),
		// (u0,v1).
		Vector2[] r = new Vector2[4] { 
				new Vector2(this.AdGroup.AdrectUv0.x, this.AdGroup.AdrectUv0.y), 
				new Vector2(this.AdGroup.AdrectUv1.x, this.AdGroup.AdrectUv0.y), 
				new Vector2(this.AdGroup.AdrectUv1.x, this.AdGroup.AdrectUv1.y), 
				new Vector2(this.AdGroup.AdrectUv0.x, this.AdGroup.AdrectUv1.y) 
			};
		
		int minU = int.MaxValue;
		int maxU = int.MinValue;
		int minV = int.MaxValue;
		int maxV = int.MinValue;
		for (int i = 0; i < v.Length; ++i)
		{
			// Rounds negative UVs down to their tile; for example, u = -0.3 truncates to 0 and
			// becomes -1.
			int iu = (int) u[i].x;
			if( u[i].x < 0 ) --iu;
			
			int iv = (int) u[i].y;
			if( u[i].y < 0 ) --iv;
			
			if (iu < minU) minU = iu;
			if (iu > maxU) maxU = iu;
			if (iv < minV) minV = iv;
			if (iv > maxV) maxV = iv;
		}
		// Tile grid size; for example, u tiles from -1 to 1 give numU = 3.
		int numU = (maxU - minU + 1);
		int numV = (maxV - minV + 1);
		// One polygon list per UV tile, indexed iu + numU * iv; the loop below fills it up to its
		// capacity.
		List<List<AdPolygon>> creators = new List<List<AdPolygon>>(numU * numV);
		for(int i=0; i<creators.Capacity; ++i )
		{
			creators.Add( new List<AdPolygon>() );
		}
		
		// Starts inverted as (1, 0), so the corners pull it out to the rectangle's min and max.
		Vector2 uRange = new Vector2( 1f, 0 );
		Vector2 vRange = new Vector2( 1f, 0 );
		for( int i = 0; i < 4; ++i )
		{
			if( uRange.x > r[i].x ) uRange.x = r[i].x;
			if( uRange.y < r[i].x ) uRange.y = r[i].x;
			if( vRange.x > r[i].y ) vRange.x = r[i].y;
			if( vRange.y < r[i].y ) vRange.y = r[i].y;
		}
		
		for (int a = 0, ats = t.Length / 3; a < ats; ++a)
		{
			AdPolygon t0 = new AdPolygon();
			
			// Check if instance belongs into this AdSlot, figure out which one 
			// it is for, by that performance can be greatly improved.
			int t00 = t[a * 3];
			int t01 = t[a * 3 + 1];
			int t02 = t[a * 3 + 2];
			
			// Wraps the centroid UV into its tile; for example, 2.3 becomes 0.3 and -0.25 becomes
			// 0.75.
			Vector2 uv = (u[t00] + u[t01] + u[t02]) / 3;
			float uaTemp = uv.x - (int) uv.x;
			float vaTemp = uv.y - (int) uv.y;
			if( 0 > uaTemp ) uaTemp += 1;
			if( 0 > vaTemp ) vaTemp += 1;
			// A triangle whose centroid lies outside the rectangle is still kept if the midpoint
			// of its centroid and any one vertex lies inside.
			if( uaTemp < uRange.x || uaTemp > uRange.y || vaTemp < vRange.x || vaTemp > vRange.y )
			{
				bool found = false;
				found |= IsCenterInside( u[t00], uv, uRange, vRange );
				found |= IsCenterInside( u[t01], uv, uRange, vRange );
				found |= IsCenterInside( u[t02], uv, uRange, vRange );
				if( !found ) continue;
			}
			
			t0.Points3D.Clear();
			t0.Points3D.Add( v[t00] );
			t0.Points3D.Add( v[t01] );
			t0.Points3D.Add( v[t02] );
			
			t0.Points2D.Clear();
			t0.Points2D.Add( u[t00] );
			t0.Points2D.Add( u[t01] );
			t0.Points2D.Add( u[t02] );
			
			// Tile of the centroid relative to the grid minimums, rounded down the same way as
			// above.
			int iu = (int) uv.x - minU;
			if( 0 > uv.x ) iu -= 1;
			int iv = (int) uv.y - minV;
			if( 0 > uv.y ) iv -= 1;
			
			int creatorIndex = iu + numU * iv;

			// An index past the grid means the UVs do not match the mesh, so the triangle is
			// skipped.
			if( creatorIndex >= creators.Count )
			{
				// If the uvs do not match with the mesh, the creatorIndex does index the wrong spot within the list of AdPolygon
				continue;
			}
            
            bool isAlreadyMember = false;
            for (int cit = 0; cit < creators[creatorIndex].Count; ++cit)
            {
                AdPolygon t1 = creators[creatorIndex][cit]; 
				// The triangle is absorbed into the first polygon of its tile that accepts it;
				// otherwise it starts a new polygon.
				if( t1.MergeFrom(ref t0) )
				{
					isAlreadyMember = true;
					break;
				}
            }

            if( !isAlreadyMember )
            {
				creators[creatorIndex].Add(t0);
			}
		}

		// make zero size triangles for triangles that are inside other
		foreach( List<AdPolygon> gridBox in creators )
		{
			// A second pass merges polygons within a tile pairwise. Absorbed ones are emptied so
			// the next loop skips them as having fewer than 3 points.
			for (int i = 0; i < gridBox.Count; ++i)
			{
				for (int j = i + 1; j < gridBox.Count; ++j)
				{
					if( gridBox[j].Points3D.Count <= 2 ) continue;
					AdPolygon other = gridBox[j];
					if (gridBox[i].MergeFrom(ref other))
					{
						gridBox[j].Points3D.Clear();
						gridBox[j].Points2D.Clear();
					}
				}
			}
		}
		
		// create instances for remaining triangles
		foreach (List<AdPolygon> gridBox in creators)
		{
			foreach (AdPolygon i in gridBox)
			{
				// degenerate triangle
				if (i.Points3D.Count < 3)
				{
					continue;
				}

				// Maps the UV rectangle onto this polygon's 3D points, giving four corners.
				List<Vector3> rPos = i.CalcWorldRect(r);
				
				Global.Assert(rPos.Count == 4);
				
				foreach (Vector3 v0 in rPos)
				{
					this.AdRects.Add(v0);
				}
			}
		}
	}

	/// <summary>
	/// Draws the four corners as a closed outline of line pairs, with an identity matrix so the
	/// corners must already be in world space.
	/// </summary>
	public void DrawRect(List<Vector3> adRectWorld, Color col)
	{
		this.mDebugLineMaterial.SetPass(0);
		GL.PushMatrix();
		GL.MultMatrix(Matrix4x4.identity);
		
		GL.Begin(GL.LINES);

		GL.Color(col);
		GL.Vertex(adRectWorld[0]);
		GL.Vertex(adRectWorld[1]);
		GL.Vertex(adRectWorld[1]);
		GL.Vertex(adRectWorld[2]);
		GL.Vertex(adRectWorld[2]);
		GL.Vertex(adRectWorld[3]);
		GL.Vertex(adRectWorld[3]);
		GL.Vertex(adRectWorld[0]);

		GL.End();
		GL.PopMatrix();
	}

	public void OnBecameInvisible()
	{
		foreach (AdRectTracker i in this.mNearAdInstances)
		{
			// Marks every near tracker hidden, which lets the next accepted render park those that
			// are far.
			i.IsShowing = false;
		}
	}

	public void OnDrawGizmos()
	{
		// Editor outlines are drawn only when the debug flag is set.
		if (this.DebugDrawAdRects == false)
		{
			return;
		}

		List<Vector3> adRectsTransformed = new List<Vector3>(this.AdRects.Count);
		for (int i = 0; i < this.AdRects.Count; i += 4)
		{
			adRectsTransformed.Add(this.transform.localToWorldMatrix.MultiplyPoint(this.AdRects[i + 0]));
			adRectsTransformed.Add(this.transform.localToWorldMatrix.MultiplyPoint(this.AdRects[i + 1]));
			adRectsTransformed.Add(this.transform.localToWorldMatrix.MultiplyPoint(this.AdRects[i + 2]));
			adRectsTransformed.Add(this.transform.localToWorldMatrix.MultiplyPoint(this.AdRects[i + 3]));

			Gizmos.color = new Color(1, 0, 0);
			Gizmos.DrawLine(adRectsTransformed[i + 0], adRectsTransformed[i + 1]);
			Gizmos.DrawLine(adRectsTransformed[i + 1], adRectsTransformed[i + 2]);
			Gizmos.DrawLine(adRectsTransformed[i + 2], adRectsTransformed[i + 3]);
			Gizmos.DrawLine(adRectsTransformed[i + 3], adRectsTransformed[i + 0]);
		}
	}
	
	public void OnRenderObject()
	{
		// Guard rails: As OnRenderObject is called repeatedly, we check first if we are showing ads at all
		if (this.DebugDrawAdRects == false || !this.ShouldCountAndRenderForThisCamera())
		{
			return;
		}
		
		foreach (AdRectTracker instance in this.mNearAdInstances)
		{
			Renderer mr = this.gameObject.GetComponent<Renderer>();
			
			if (mr != null && mr.enabled)
			{
				// Red for trackers with positive area, blue otherwise.
				Color col = instance.Area > 0 ? new Color(1, 0, 0) : new Color(0, 0, 1);
				
				this.DrawRect(instance.WorldVertices, col);
			}
		}
	}

	public void OnWillRenderObject()
	{
		// because its called on every camera each frame its important that is gets called only when needed!
		
		if (!this.ShouldCountAndRenderForThisCamera())
		{
			return;
		}

		if (this.AdGroup == null)
		{
			return;
		}

		// A removable group with banner id 0 is not measured.
		if (this.AdGroup.BannerId == 0 && this.AdGroup.Removeable == true)
		{
			return;
		}								   

		// The camera transform is cached on the first accepted render, and each tracker's
		// CacheCamera is called with this slot's transform at that time.
		if (this.mCamTransform == null)
		{
			this.mCamTransform = Camera.current.transform;
			foreach (AdRectTracker instance in this.mAdInstances)
			{
				instance.CacheCamera(this.mTransform);
			}
		}

		float time = Global.FocusedAppTimeSeconds();
		int frame = Time.frameCount;
		float dt = time - this.mLastTime;
		// The sample is dropped and the clock reset when there is no previous time, the time went
		// backwards, a frame was skipped, or the gap exceeds 10 s. For example, renders at frames
		// 100 and 102 make 102 a reset, and only 103 counts its dt.
		if ((this.mLastTime == 0) || this.mLastTime > time || (this.mLastFrame != frame - 1) || dt > 10)
		{
			this.mLastFrame = frame;
			this.mLastTime = time;
			//If dt is too big then ignore timer to prevent using advantage of unlimited PC FPS
			return;
		}
		
		// close items that left
		this.IdentifyClosestGeometries();
		
		// frustum test on near instances
		Plane[] planes = GeometryUtility.CalculateFrustumPlanes(Camera.current);	
		
		List<AdRectTracker> entrules = new List<AdRectTracker>();
		
		foreach (AdRectTracker ai in this.mNearAdInstances)
		{			
			// Each near tracker advances by dt against the frustum, and its Area adds to
			// VisibleArea, which the base ResetVisibility sets to 0.
			ai.Tick(this.mTransform, planes, dt);
			
			this.VisibleArea += ai.Area;
			// A tracker is parked when hidden and its squared distance exceeds 2 * MaxDistance²,
			// that is beyond about 1.41 × MaxDistance. IsPlaneFacing = true is the mark
			// IdentifyClosestGeometries looks for.
			if (!ai.IsShowing && ai.SqrDistance > ai.MaxDistance * ai.MaxDistance * 2)
			{
				ai.IsPlaneFacing = true;
				entrules.Add(ai);			
			}
		}
		
		// remove from near instances and put them into standby, this increases performance by a lot
		foreach (AdRectTracker ai in entrules)
		{
			// Trackers are removed after the loop, because the linked list cannot change while it
			// is being enumerated.
			this.mNearAdInstances.Remove(ai);
		}
		
		this.mLastTime = time;
		this.mLastFrame = frame;
	}
	
	private bool ShouldCountAndRenderForThisCamera()
	{
		// if ad and cam same layer we look at cam.layer
		// if ad and camera different we ignore this camera
		
		// take from ad that is rendered by camera with different (higher) layer because of special stacking
		
		if (this.gameObject.layer == this.mLayerAds)
		{
			if (Camera.current.gameObject.layer != this.mLayerAds)
			{
				return false;
			}
		}
		else
		{
			// all in tfx is rendered with higher camera that has all layers
			if (this.gameObject.layer == UnityEngine.LayerMask.NameToLayer("TransparentFX"))
			{
				// Objects on TransparentFX count for any camera whose culling mask includes that
				// layer.
				if ((Camera.current.cullingMask & (1 << this.gameObject.layer)) != 0)
				{
					return true;
				}
				return false;
			}
			else
			{
				// Objects on any other layer count only for the main camera.
				if (Camera.current != Camera.main)
				{
					return false;
				}
			}
		}
						
		return true; // take from all in all other cases
	}

	private void IdentifyClosestGeometries()
	{
		if (!this.gameObject.isStatic)
		{
			// For non-static objects, every tracker is near on every call.
			this.mNearAdInstances = new LinkedList<AdRectTracker>(this.mAdInstances);
			return;
		}

		Vector3 pos = this.mCamTransform.position;

		int uLoopSize = 10; // Update closest geometries on a select 1/uLoopSize step
		int tCount = this.mAdInstances.Count;
		int num = tCount / uLoopSize + 1;
		for (int i = 0; i <= num; i++)
		{
			// Each call checks indexes counter, counter + 10 and so on, with the counter cycling
			// from 0 to 9, so every tracker is checked once per 10 calls. For example, with 25
			// trackers and counter 3, indexes 3, 13 and 23 are checked.
			int t = i * uLoopSize + this.mCounter;
			if (t >= tCount)
			{
				break;
			}

			AdRectTracker ai = this.mAdInstances[i * uLoopSize + this.mCounter];
			
			if (ai.IsPlaneFacing)
			{
				float maxRange = ai.MaxDistance * ai.MaxDistance;
				float dist = (ai.Center - pos).sqrMagnitude;

				// Uses the same threshold as parking, so a tracker rejoins once it is back inside.
				if (dist < maxRange * 2)
				{
					ai.IsPlaneFacing = false;
					this.mNearAdInstances.AddLast(ai);
				}
			}
		}

		this.mCounter++;
		if (this.mCounter >= uLoopSize)
		{
			this.mCounter = 0;
		}
	}
}
