/*
 * Keeps a polygon as parallel lists of UV coordinates and 3D positions, can merge a neighbouring
 * polygon into it, and projects a rectangle onto it. MergeFrom grows the lists only when both
 * polygons lie in the same integer UV cell and share a vertex, so a merged polygon stays in one
 * cell. CalcWorldRect fits an affine UV-to-3D map over all vertices and evaluates it at four
 * corners given relative to that same cell.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;
using UnityEngine;

namespace AdGeometry
{
    public class AdPolygon
    {
        /// <summary>
        /// Entry i pairs with Points3D[i]; the methods read both lists by the same index, so the
        /// two lists must stay the same length.
        /// </summary>
        public List<Vector2> Points2D = new List<Vector2>();

        public List<Vector3> Points3D = new List<Vector3>();

        /// <summary>
        /// Fits x, y and z each as c0 + c1*u + c2*v by least squares. This needs at least three
        /// vertices whose UVs do not lie on one line, otherwise A^T A is singular.
        /// </summary>
        public List<Vector3> CalcWorldRect(Vector2[] corners)
        {
            App.Core.Global.AssertWithMessage(corners.Length == 4, "VTPoly.CalcWorldRect(): AdRect does not have 4 corners.");
            GMatrix design = new GMatrix(0, 0);
            GVector values = new GVector(0);
            values.Resize(Points3D.Count);
            design.Resize(Points3D.Count, 3);
            GVector row = new GVector(0);
            row.Resize(3);
            GVector coeffX = new GVector(0);
            GVector coeffY = new GVector(0);
            GVector coeffZ = new GVector(0);
            coeffX.Resize(3);
            coeffY.Resize(3);
            coeffZ.Resize(3);
            for (int i = 0; i < Points3D.Count; i++)
            {
                row.Set(0, 1.0);
                row.Set(1, Points2D[i].x);
                row.Set(2, Points2D[i].y);
                design.SetRow2(i, row);
            }

            // Builds the pseudo-inverse (A^T A)^-1 A^T once and reuses it for all three axes.
            GMatrix transposed = design.Transpose();
            GMatrix inverse = new GMatrix(0, 0);
            (transposed * design).Invert(ref inverse);
            GMatrix pseudoInverse = inverse * transposed;
            double centerU = 0.0;
            double centerV = 0.0;
            for (int i = 0; i < Points3D.Count; i++)
            {
                centerU += Points2D[i].x;
                centerV += Points2D[i].y;
            }

            centerU /= Points3D.Count; 
            centerV /= Points3D.Count; 
            // Casting truncates toward zero, so negative values are stepped down by one: 2.7 gives
            // cell 2, while -0.3 casts to 0 and becomes cell -1.
            int cellU = (int)centerU;
            if (centerU < 0.0)
            {
                cellU--;
            }

            int cellV = (int)centerV;
            if (centerV < 0.0)
            {
                cellV--;
            }

            // The same values vector is refilled for each axis, so each product must be taken
            // before the next refill overwrites it.
            for (int i = 0; i < Points3D.Count; i++)
            {
                values.Set(i, Points3D[i].x);
            }

            coeffX = pseudoInverse * values;
            for (int i = 0; i < Points3D.Count; i++)
            {
                values.Set(i, Points3D[i].y);
            }

            coeffY = pseudoInverse * values;
            for (int i = 0; i < Points3D.Count; i++)
            {
                values.Set(i, Points3D[i].z);
            }

            coeffZ = pseudoInverse * values;
            List<Vector3> result = new List<Vector3>();
            // Corners are cell-local: a corner (0.5, 0.5) in cell (2, -1) is evaluated at UV (2.5,
            // -0.5).
            for (int i = 0; i < 4; i++)
            {
                result.Add(new Vector3((float)(coeffX.Get(0) + (coeffX.Get(1) * (corners[i].x + cellU)) + (coeffX.Get(2) * (corners[i].y + cellV))), (float)(coeffY.Get(0) + (coeffY.Get(1) * (corners[i].x + cellU)) + (coeffY.Get(2) * (corners[i].y + cellV))), (float)(coeffZ.Get(0) + (coeffZ.Get(1) * (corners[i].x + cellU)) + (coeffZ.Get(2) * (corners[i].y + cellV)))));
            }

            return result;
        }

        /// <summary>
        /// On success this appends copies of all of other's vertices, including the shared one,
        /// which then appears twice. On false neither polygon is changed.
        /// </summary>
        public bool MergeFrom(ref AdPolygon other)
        {
            Vector2 center = GetCenter2D();
            Vector2 otherCenter = other.GetCenter2D();
            int cellX = (int)center.x;
            if (center.x < 0f)
            {
                cellX--;
            }

            int cellY = (int)center.y;
            if (center.y < 0f)
            {
                cellY--;
            }

            int otherCellX = (int)otherCenter.x;
            if (otherCenter.x < 0f)
            {
                otherCellX--;
            }

            int otherCellY = (int)otherCenter.y;
            if (otherCenter.y < 0f)
            {
                otherCellY--;
            }

            if (cellX != otherCellX || cellY != otherCellY)
            {
                return false;
            }

            bool shared = false;
            for (int i = 0; i < Points3D.Count; i++)
            {
                for (int k = 0; k < other.Points3D.Count; k++)
                {
                    if (IsSamePoint(Points3D[i], other.Points3D[k], Points2D[i], other.Points2D[k]))
                    {
                        shared = true;
                        break;
                    }
                }

                if (shared)
                {
                    break;
                }
            }

            if (!shared)
            {
                return false;
            }

            for (int i = 0; i < other.Points3D.Count; i++)
            {
                Points3D.Add(new Vector3(other.Points3D[i].x, other.Points3D[i].y, other.Points3D[i].z));
                Points2D.Add(new Vector2(other.Points2D[i].x, other.Points2D[i].y));
            }

            return true;
        }

        /// <summary>
        /// Unity's == on vectors compares with a small tolerance, not bit for bit.
        /// </summary>
        private bool IsSamePoint(Vector3 point, Vector3 otherPoint, Vector2 uv, Vector2 otherUv)
        {
            return point == otherPoint && uv == otherUv;
        }

        /// <summary>
        /// An empty polygon gets the centre (0, 0), so it counts as lying in cell (0, 0).
        /// </summary>
        private Vector2 GetCenter2D()
        {
            if (Points2D.Count == 0)
            {
                return new Vector2(0f, 0f);
            }

            Vector2 sum = Points2D[0];
            for (int i = 1; i < Points2D.Count; i++)
            {
                sum += Points2D[i];
            }

            return sum / (float)Points2D.Count;
        }
    }
}
