// Stand-in for the rigid-body physics engine that the game embedded (namespaces Geometry and Results):
// a small working replacement written from the game's calls. This file: the two indexes of a triangle
// mesh that find the triangles near a box: an octree (cells split in eight while they hold many
// triangles) and a uniform grid of cubic cells of a given size.
using System;
using System.Collections.Generic;

namespace Geometry
{
    /// <summary>The triangles of a mesh and a way to find those whose boxes touch a box.</summary>
    internal interface ITriangleIndex
    {
        Vector32[] Vertices { get; }

        Octree.TriangleIndices[] Triangles { get; }

        BoundingBox Bounds { get; }

        /// <summary>Adds each triangle whose box touches the box, once.</summary>
        void Query(ref BoundingBox box, List<int> result);
    }

    public class Octree : ITriangleIndex
    {
        /// <summary>The three vertex indices of a triangle.</summary>
        public struct TriangleIndices
        {
            public int I0;

            public int I1;

            public int I2;

            public TriangleIndices(int i0, int i1, int i2)
            {
                this.I0 = i0;
                this.I1 = i1;
                this.I2 = i2;
            }
        }

        private const int MaxTrianglesPerCell = 8;

        private const int MaxDepth = 6;

        private sealed class Cell
        {
            internal BoundingBox Box;

            internal List<int> Triangles = new List<int>();

            internal Cell[] Children;
        }

        private readonly Vector32[] vertices;

        private readonly TriangleIndices[] triangles;

        private readonly BoundingBox[] triangleBoxes;

        private readonly Cell root;

        public Octree(List<Vector32> vertices, List<TriangleIndices> triangles)
        {
            if (vertices == null || triangles == null)
            {
                throw new ArgumentNullException(vertices == null ? "vertices" : "triangles");
            }
            this.vertices = vertices.ToArray();
            this.triangles = triangles.ToArray();
            this.triangleBoxes = TriangleGrid.BoxesOf(this.vertices, this.triangles);
            this.root = new Cell();
            this.root.Box = TriangleGrid.BoundsOf(this.triangleBoxes);
            for (int i = 0; i < this.triangles.Length; i++)
            {
                this.root.Triangles.Add(i);
            }
            this.Split(this.root, 0);
        }

        private void Split(Cell cell, int depth)
        {
            if (cell.Triangles.Count <= MaxTrianglesPerCell || depth >= MaxDepth)
            {
                return;
            }
            Vector32 min = cell.Box.Min;
            Vector32 max = cell.Box.Max;
            Vector32 mid = (min + max) * 0.5f;
            cell.Children = new Cell[8];
            for (int i = 0; i < 8; i++)
            {
                Cell child = new Cell();
                child.Box.Min = new Vector32((i & 1) == 0 ? min.X : mid.X, (i & 2) == 0 ? min.Y : mid.Y, (i & 4) == 0 ? min.Z : mid.Z);
                child.Box.Max = new Vector32((i & 1) == 0 ? mid.X : max.X, (i & 2) == 0 ? mid.Y : max.Y, (i & 4) == 0 ? mid.Z : max.Z);
                foreach (int t in cell.Triangles)
                {
                    if (this.triangleBoxes[t].Intersects(ref child.Box))
                    {
                        child.Triangles.Add(t);
                    }
                }
                cell.Children[i] = child;
            }
            int parentCount = cell.Triangles.Count;
            cell.Triangles = null;
            foreach (Cell child in cell.Children)
            {
                // a cell that gained nothing by splitting stops here
                if (child.Triangles.Count < parentCount)
                {
                    this.Split(child, depth + 1);
                }
            }
        }

        Vector32[] ITriangleIndex.Vertices
        {
            get { return this.vertices; }
        }

        TriangleIndices[] ITriangleIndex.Triangles
        {
            get { return this.triangles; }
        }

        BoundingBox ITriangleIndex.Bounds
        {
            get { return this.root.Box; }
        }

        void ITriangleIndex.Query(ref BoundingBox box, List<int> result)
        {
            HashSet<int> seen = new HashSet<int>();
            this.Query(this.root, ref box, result, seen);
        }

        private void Query(Cell cell, ref BoundingBox box, List<int> result, HashSet<int> seen)
        {
            if (!cell.Box.Intersects(ref box))
            {
                return;
            }
            if (cell.Children != null)
            {
                foreach (Cell child in cell.Children)
                {
                    this.Query(child, ref box, result, seen);
                }
                return;
            }
            foreach (int t in cell.Triangles)
            {
                if (this.triangleBoxes[t].Intersects(ref box) && seen.Add(t))
                {
                    result.Add(t);
                }
            }
        }
    }

    public class TriangleGrid : ITriangleIndex
    {
        private readonly Vector32[] vertices;

        private readonly Octree.TriangleIndices[] triangles;

        private readonly BoundingBox[] triangleBoxes;

        private readonly BoundingBox bounds;

        private readonly float cellSize;

        private readonly Dictionary<long, List<int>> cells = new Dictionary<long, List<int>>();

        public TriangleGrid(Vector32[] vertices, Octree.TriangleIndices[] triangles, float cellSize)
        {
            if (vertices == null || triangles == null)
            {
                throw new ArgumentNullException(vertices == null ? "vertices" : "triangles");
            }
            if (!(cellSize > 0f))
            {
                throw new ArgumentOutOfRangeException("cellSize", "TriangleGrid: the cell size must be above 0, not " + cellSize);
            }
            this.vertices = vertices;
            this.triangles = triangles;
            this.cellSize = cellSize;
            this.triangleBoxes = BoxesOf(vertices, triangles);
            this.bounds = BoundsOf(this.triangleBoxes);
            for (int t = 0; t < triangles.Length; t++)
            {
                int x0, y0, z0, x1, y1, z1;
                this.CellRange(ref this.triangleBoxes[t], out x0, out y0, out z0, out x1, out y1, out z1);
                for (int x = x0; x <= x1; x++)
                {
                    for (int y = y0; y <= y1; y++)
                    {
                        for (int z = z0; z <= z1; z++)
                        {
                            long key = Key(x, y, z);
                            List<int> list;
                            if (!this.cells.TryGetValue(key, out list))
                            {
                                list = new List<int>();
                                this.cells.Add(key, list);
                            }
                            list.Add(t);
                        }
                    }
                }
            }
        }

        internal Vector32[] Vertices
        {
            get { return this.vertices; }
        }

        internal Octree.TriangleIndices[] Triangles
        {
            get { return this.triangles; }
        }

        internal float CellSize
        {
            get { return this.cellSize; }
        }

        Vector32[] ITriangleIndex.Vertices
        {
            get { return this.vertices; }
        }

        Octree.TriangleIndices[] ITriangleIndex.Triangles
        {
            get { return this.triangles; }
        }

        BoundingBox ITriangleIndex.Bounds
        {
            get { return this.bounds; }
        }

        void ITriangleIndex.Query(ref BoundingBox box, List<int> result)
        {
            if (this.triangles.Length == 0 || !this.bounds.Intersects(ref box))
            {
                return;
            }
            BoundingBox clipped = box;
            BoundingBox all = this.bounds;
            Vector32.MaxInto(ref clipped.Min, ref all.Min, out clipped.Min);
            Vector32.MinInto(ref clipped.Max, ref all.Max, out clipped.Max);
            int x0, y0, z0, x1, y1, z1;
            this.CellRange(ref clipped, out x0, out y0, out z0, out x1, out y1, out z1);
            HashSet<int> seen = new HashSet<int>();
            for (int x = x0; x <= x1; x++)
            {
                for (int y = y0; y <= y1; y++)
                {
                    for (int z = z0; z <= z1; z++)
                    {
                        List<int> list;
                        if (!this.cells.TryGetValue(Key(x, y, z), out list))
                        {
                            continue;
                        }
                        foreach (int t in list)
                        {
                            if (this.triangleBoxes[t].Intersects(ref box) && seen.Add(t))
                            {
                                result.Add(t);
                            }
                        }
                    }
                }
            }
        }

        private void CellRange(ref BoundingBox box, out int x0, out int y0, out int z0, out int x1, out int y1, out int z1)
        {
            x0 = (int)Math.Floor(box.Min.X / this.cellSize);
            y0 = (int)Math.Floor(box.Min.Y / this.cellSize);
            z0 = (int)Math.Floor(box.Min.Z / this.cellSize);
            x1 = (int)Math.Floor(box.Max.X / this.cellSize);
            y1 = (int)Math.Floor(box.Max.Y / this.cellSize);
            z1 = (int)Math.Floor(box.Max.Z / this.cellSize);
        }

        private static long Key(int x, int y, int z)
        {
            return ((long)(x & 0x1FFFFF) << 42) | ((long)(y & 0x1FFFFF) << 21) | (long)(z & 0x1FFFFF);
        }

        internal static BoundingBox[] BoxesOf(Vector32[] vertices, Octree.TriangleIndices[] triangles)
        {
            BoundingBox[] boxes = new BoundingBox[triangles.Length];
            for (int t = 0; t < triangles.Length; t++)
            {
                Octree.TriangleIndices tri = triangles[t];
                if (tri.I0 < 0 || tri.I1 < 0 || tri.I2 < 0 || tri.I0 >= vertices.Length || tri.I1 >= vertices.Length || tri.I2 >= vertices.Length)
                {
                    throw new ArgumentException("triangle " + t + " names a vertex that is not there (" + vertices.Length + " vertices)");
                }
                BoundingBox box = new BoundingBox(vertices[tri.I0], vertices[tri.I0]);
                box.Extend(vertices[tri.I1]);
                box.Extend(vertices[tri.I2]);
                boxes[t] = box;
            }
            return boxes;
        }

        internal static BoundingBox BoundsOf(BoundingBox[] boxes)
        {
            if (boxes.Length == 0)
            {
                return new BoundingBox(Vector32.Zero, Vector32.Zero);
            }
            BoundingBox all = boxes[0];
            foreach (BoundingBox box in boxes)
            {
                all.Extend(box.Min);
                all.Extend(box.Max);
            }
            return all;
        }
    }
}
