/*
 * Tracks how much of a four-cornered ad quad is on screen each tick and turns that into impression
 * and exposure data on an AdStatistics. The constructor derives a visibility range from the quad's
 * own area. Tick moves the corners into world space, once for static quads and every tick
 * otherwise, and rejects the quad by distance and by a bounds-versus-planes test. It then clips
 * the quad against each plane to get the visible fraction and its viewport area. A quad counts as
 * showing only while its clipped-to-full area ratio exceeds 0.8 and its viewport area exceeds
 * 0.001; each new showing records one impression, and area-times-time accumulates only for the
 * first 30 seconds of a showing.
 */
using System.Collections.Generic;
using System.Linq;
using App.Core;
using UnityEngine;

namespace AdGeometry
{
	public class AdRectTracker
	{
		/// <summary>
		/// MaxDistance is set between MinMaxDistance and this value, according to the quad's area;
		/// see the constructor.
		/// </summary>
		private const float MaxMaxDistance = 300f;

		private const float AreaRange = 100f;

		private const float MinMaxDistance = 50f;

		private const float MinArea = 10f;

		public const float RefreshDelay = 30f;

		private const float MinVisibleRatio = 0.8f;

		private const float MinVisibleArea = 0.001f;

		/// <summary>
		/// Points closer than this to a clipping plane are classified On and kept, with no
		/// intersection point added.
		/// </summary>
		private const float PlaneTolerance = 0.001f;

		public AdStatistics Creative;

		public Vector3 Center;

		/// <summary>
		/// Squared distance from the bounds center to the camera, refreshed each Tick and compared
		/// with MaxDistance squared.
		/// </summary>
		public float SqrDistance;

		public bool IsPlaneFacing;

		/// <summary>
		/// Local-space corners; WorldVertices holds the same points after transformation, index for
		/// index.
		/// </summary>
		public List<Vector3> Vertices;

		public float MaxDistance;

		public bool IsShowing;

		public List<Vector3> WorldVertices;

		private Camera camera;

		private Transform cameraTransform;

		private bool isStatic;

		private float showStartTime;

		private float lastDeltaTime;

		private Plane[] frustumPlanes;

		private Bounds bounds;

		public AdRectTracker(Vector3 vertex1, Vector3 vertex2, Vector3 vertex3, Vector3 vertex4, bool isStaticRect)
		{
			List<Vector3> vertices = new List<Vector3>(4)
			{
				vertex1,
				vertex2,
				vertex3,
				vertex4
			};
			isStatic = isStaticRect;
			Global.AssertWithMessage(vertices.Count == 4, "AdRect has an invalid number of vertices (" + vertices.Count + ")");
			Vertices = vertices;
			WorldVertices = new List<Vector3>(Vertices.Count);
			WorldVertices.AddRange(Vertices);
			Creative = new AdStatistics();
			float num = ComputeWorldArea(Vertices);
			float num2 = (num - MinArea) / AreaRange;
			// Mathf.Lerp clamps its factor to 0..1, so local areas of 10 or less give 50, 110 or
			// more give 300, and an area of 60 gives (60-10)/100 = 0.5 and a range of 175. The
			// area is measured on local vertices, so the object's scale is not included.
			MaxDistance = Mathf.Lerp(MinMaxDistance, MaxMaxDistance, num2);
		}

		/// <summary>
		/// Viewport area times deltaTime for the last Tick; zero when not showing or past
		/// RefreshDelay.
		/// </summary>
		public float Area { get; private set; }

		public void UpdateCreative(int index)
		{
			// Area and lastDeltaTime are reset only in Tick, so calling this twice between ticks
			// adds the same values twice.
			Creative.AddIntegral(Area, index);
			Creative.AddTime(lastDeltaTime, index);
		}

		public void CacheCamera(Transform transform)
		{
			camera = Camera.current;
			cameraTransform = camera.transform;
			// Static quads are transformed only here, so their world corners, bounds and Center
			// stay fixed after the camera is first cached.
			if (isStatic)
			{
				TransformVertices(transform);
			}
		}

		public void Tick(Transform transform, Plane[] planes, float deltaTime)
		{
			// Reset first so every path that does not reach the showing branch leaves zero
			// exposure for this tick.
			Area = 0f;
			lastDeltaTime = 0f;
			if (camera == null)
			{
				CacheCamera(transform);
			}
			if (!isStatic)
			{
				TransformVertices(transform);
			}
			float num = 0f;
			float num2 = 0f;
			SqrDistance = (Center - cameraTransform.position).sqrMagnitude;
			// Cheap rejections first; failing either leaves num at 0, which ends any current
			// showing below.
			if (SqrDistance < MaxDistance * MaxDistance && GeometryUtility.TestPlanesAABB(planes, bounds))
			{
				frustumPlanes = planes;
				ComputeVisibleArea(out num, out num2);
				// Viewport coordinates run from 0 to 1 across the screen, so an area above 1 is
				// larger than the whole view.
				if (num > 1f)
				{
					Global.LogCategoryMessage(LogCat.DIGA, "adInstance ERROR, size = " + num);
				}
			}
			if (num > MinVisibleArea && num2 > MinVisibleRatio)
			{
				if (!IsShowing)
				{
					IsShowing = true;
					showStartTime = Global.FocusedAppTimeSeconds();
					Creative.RecordImpression();
				}
				// Exposure counts only for RefreshDelay seconds after the showing began;
				// afterwards Area stays 0 until the quad leaves view and a new showing starts.
				if (showStartTime + RefreshDelay > Global.FocusedAppTimeSeconds())
				{
					Area = num * deltaTime;
					lastDeltaTime = deltaTime;
					if (deltaTime > 1f || deltaTime < 0f || num * deltaTime > 0.5f)
					{
						Global.LogCategoryMessage(LogCat.DIGA, "adInstance WARNING, deltaTime = " + deltaTime + " integral = " + num * deltaTime);
					}
				}
			}
			else
			{
				IsShowing = false;
			}
		}

		public void TransformVertices(Transform transform)
		{
			for (int i = 0; i < Vertices.Count; i++)
			{
				WorldVertices[i] = transform.localToWorldMatrix.MultiplyPoint(Vertices[i]);
			}
			// Also refreshes Center, which the distance test in Tick reads.
			ComputeBounds(WorldVertices, ref bounds);
		}

		private void ComputeVisibleArea(out float viewportArea, out float visibleRatio)
		{
			visibleRatio = 0f;
			viewportArea = 0f;
			if (IsFullyInside())
			{
				viewportArea = ComputeViewportArea(WorldVertices);
				visibleRatio = 1f;
				return;
			}
			// Clip a copy against each plane in turn; fewer than three remaining points means
			// nothing is visible, and both outputs stay 0.
			List<Vector3> list = new List<Vector3>(WorldVertices);
			float num = ComputeWorldArea(list);
			Plane[] array = frustumPlanes;
			foreach (Plane plane in array)
			{
				list = ClipPolygon(list, plane);
				if (list.Count < 3)
				{
					return;
				}
			}
			float num2 = ComputeWorldArea(list);
			// A 2 by 1 quad clipped to 1.7 square units gives 0.85, just above MinVisibleRatio.
			visibleRatio = num2 / num;
			viewportArea = ComputeViewportArea(list);
		}

		/// <summary>
		/// Adds half the length of a cross product per piece: quads p0, pk, pk+1, pk+2 via their
		/// diagonals while four or more points remain, then one triangle p0, pk, pk+1 if three
		/// remain. For the unit square the diagonals (1,1,0) and (-1,1,0) cross to (0,0,2), giving
		/// 1. Pieces add as magnitudes, so this is the polygon's area for a planar convex polygon
		/// with ordered points.
		/// </summary>
		private float ComputeWorldArea(IList<Vector3> points)
		{
			float num = 0f;
			int num2 = points.Count;
			int num3 = 1;
			while (0 < num2)
			{
				if (4 <= num2)
				{
					Vector3 vector = Vector3.Cross(points[num3 + 1] - points[0], points[num3 + 2] - points[num3]);
					Vector3 normalized = vector.normalized;
					num += Vector3.Dot(normalized, vector) * 0.5f;
					num3 += 2;
					num2 -= 2;
					continue;
				}
				if (num2 == 3)
				{
					Vector3 vector2 = Vector3.Cross(points[num3 + 1] - points[0], points[num3 + 1] - points[num3]);
					Vector3 normalized2 = vector2.normalized;
					num += Vector3.Dot(normalized2, vector2) * 0.5f;
				}
				break;
			}
			return num;
		}

		/// <summary>
		/// Shoelace formula on viewport x and y; the sum is minus twice the signed area, so one
		/// winding order returns the area and the reverse winding returns 0.
		/// </summary>
		private float ComputeViewportArea(IEnumerable<Vector3> points)
		{
			List<Vector3> list = points.Select(WorldToViewport).ToList();
			float num = 0f;
			for (int i = 1; i <= list.Count; i++)
			{
				int num2 = i - 1;
				int index = i % list.Count;
				int index2 = (i + 1) % list.Count;
				num += list[index].x * (0f - list[index2].y + list[num2].y);
			}
			if (num > 0f)
			{
				return 0f;
			}
			return (0f - num) * 0.5f;
		}

		private void ComputeBounds(IEnumerable<Vector3> points, ref Bounds result)
		{
			Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			foreach (Vector3 point in points)
			{
				min = Vector3.Min(min, point);
				max = Vector3.Max(max, point);
			}
			result.SetMinMax(min, max);
			Center = result.center;
		}

		/// <summary>
		/// Above is the side the plane normal points to.
		/// </summary>
		private PointSide ClassifyPoint(Vector3 point, Plane plane)
		{
			float distanceToPoint = plane.GetDistanceToPoint(point);
			if (PlaneTolerance < distanceToPoint)
			{
				return PointSide.Above;
			}
			if (-PlaneTolerance > distanceToPoint)
			{
				return PointSide.Below;
			}
			return PointSide.On;
		}

		/// <summary>
		/// Moves from `from` along the unit direction by the signed distance needed to reach the
		/// plane; callers use it only when the ends lie strictly on opposite sides, so the dot
		/// product is not zero.
		/// </summary>
		private Vector3 IntersectPlane(Vector3 from, Vector3 to, Plane plane)
		{
			Vector3 normalized = (to - from).normalized;
			float num = Vector3.Dot(plane.normal, normalized);
			float num2 = (0f - plane.GetDistanceToPoint(from)) / num;
			return from + num2 * normalized;
		}

		/// <summary>
		/// Plane.GetSide is true on the normal's side; the first corner off that side of any plane
		/// ends the check.
		/// </summary>
		private bool IsFullyInside()
		{
			bool flag = true;
			Plane[] array = frustumPlanes;
			foreach (Plane plane in array)
			{
				foreach (Vector3 item in WorldVertices)
				{
					Vector3 point = item;
					flag &= plane.GetSide(point);
					if (!flag)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Sutherland-Hodgman clip against one plane: Above and On points are kept, Below points
		/// dropped, and an intersection is added where an edge crosses strictly from one side to
		/// the other. Starting with the last vertex as previous closes the loop.
		/// </summary>
		private List<Vector3> ClipPolygon(List<Vector3> polygon, Plane plane)
		{
			// The 32-point limit is only asserted in the editor; the list itself can grow past it.
			int maxCount = 32;
			List<Vector3> list = new List<Vector3>(32);
			Vector3 previous = polygon[polygon.Count - 1];
			PointSide previousSide = ClassifyPoint(previous, plane);
			foreach (Vector3 item in polygon)
			{
				PointSide side = ClassifyPoint(item, plane);
				if (side == PointSide.Above)
				{
					if (previousSide == PointSide.Below)
					{
						Vector3 vector = IntersectPlane(previous, item, plane);
						if (UnityEngine.Application.isEditor)
						{
							Global.Assert(PointSide.On == ClassifyPoint(vector, plane));
							Global.Assert(list.Count < maxCount);
						}
						list.Add(vector);
					}
					list.Add(item);
				}
				else if (side == PointSide.Below)
				{
					if (previousSide == PointSide.Above)
					{
						Vector3 vector2 = IntersectPlane(previous, item, plane);
						if (UnityEngine.Application.isEditor)
						{
							Global.Assert(PointSide.On == ClassifyPoint(vector2, plane));
							Global.Assert(list.Count < maxCount);
						}
						list.Add(vector2);
					}
				}
				else
				{
					if (UnityEngine.Application.isEditor)
					{
						Global.Assert(list.Count < maxCount);
					}
					list.Add(item);
				}
				previous = item;
				previousSide = side;
			}
			return list;
		}

		private Vector3 WorldToViewport(Vector3 point)
		{
			return camera.WorldToViewportPoint(point);
		}

		private enum PointSide
		{
			Above,
			Below,
			On
		}
	}
}
