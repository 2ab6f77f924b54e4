/*
 * Places objects on an XZ grid of CellSize squares and switches which level of detail is rendered
 * in each cell. Rebuild sorts direct children into a single container (objects whose children are
 * LOD levels) and a merged container (meshes whose names carry grid position and LOD index), then
 * fills the grid from one of them. X and Y map world coordinates to cell indices through an offset
 * that keeps indices non-negative, and CellCenter inverts that mapping. SetStateAll picks each
 * cell's LOD from camera distance and facing, and SetState toggles the renderers.
 */
using UnityEngine;
using System.Collections.Generic;
using App.Core;

public class LodGrid : MonoBehaviour 
{
	public static Transform CameraTransform;

	/// <summary>
	/// The radii are measured to cell centres; SetStateAll widens both by half a cell before
	/// comparing.
	/// </summary>
	public float HighRadius = 300.0f;
	public float LowRadius = 800.0f;
	public float CellSize = 100.0f;
	
	SparseGrid mGrid = new SparseGrid();
	bool mVerbose = false;
	Transform merged;
	Transform single;
	/// <summary>
	/// Added to the truncated world/CellSize so that negative coordinates land on index 0 or above.
	/// </summary>
	int mOffsetX;
	int mOffsetY;

	public void InsertItem(Transform go)
	{
		GridItem2 info;
		info = new GridItem2();
		info.position = new Vector2(go.position.x, go.position.z);
		// A child whose name ends in digit n becomes LOD n; children without a trailing digit are
		// ignored.
		info.lodObjects = new GameObject[go.childCount];
		info.rootObject = go.gameObject;
		List<GameObject> childeren = new List<GameObject>();
		for(int i = 0; i < go.childCount; i++)
		{
			int childIndex = 0;
			Transform child = go.GetChild(i);
			string indexString = go.GetChild(i).name.Substring(go.GetChild(i).name.Length - 1, 1);
			if(int.TryParse(indexString, out childIndex))
			{
				if(childIndex < info.lodObjects.Length)
					info.lodObjects[childIndex] = child.gameObject;
				while(childeren.Count < childIndex+1)
					childeren.Add(null);
				childeren[childIndex] = child.gameObject;
			}
		}
		// The array is sized by child count, so a gap in the digits switches to the list: children
		// rock0 and rock2 give three entries with a null at 1. If no child parses, the result is
		// empty.
		if( childeren.Count != go.childCount )
		{
			info.lodObjects = childeren.ToArray();
		}
		// An object with no children acts as its own LOD 0.
		if(go.childCount == 0 && childeren.Count == 0)
		{
			childeren.Add(go.gameObject);
			info.lodObjects = childeren.ToArray();
		}
		int x = X(info.position.x);
		int y = Y(info.position.y);
		// For a negative index, the grid is widened first so Shift loses nothing off the far edge,
		// then the contents move by the overflow and the offset rises by it. With CellSize 100 and
		// offset 0, x = -150 gives -1: the width grows by 1, the offset becomes 1 and the item
		// lands in cell 0.
		if(x < 0 || y < 0)
		{
			if(x < 0)
			{
				mGrid.SetWidth(mGrid.GetWidth() - x);
				mGrid.Shift(-x, 0);
				mOffsetX = mOffsetX - x;
			}
			if(y < 0)
			{
				mGrid.SetHeight(mGrid.GetHeight() - y);
				mGrid.Shift(0, -y);
				mOffsetY = mOffsetY - y;
			}
			x = X(info.position.x);
			y = Y(info.position.y);
		}
		if(x >= mGrid.GetWidth()) mGrid.SetWidth(x+1);
		if(y >= mGrid.GetHeight()) mGrid.SetHeight(y+1);
		GridCell content = mGrid.Get(x, y) as GridCell;
		if(content == null)
		{
			content = new GridCell();
			content.currentLod = 0; 
			mGrid.Set(x, y, content);
		}
		content.Singles.Add(info);
	}

	public void ApplyNameFilter(string name)
	{
	}
	
	public Vector2 CellCenter(int CellX, int CellY)
	{
		// Inverts X and Y and adds half a cell: with CellSize 100 and offset 2, index 3 gives
		// (3-2)*100+50 = 150.
		return new Vector2( (float)(CellX-mOffsetX)*CellSize + CellSize * 0.5f, (float)(CellY-mOffsetY)*CellSize + CellSize * 0.5f);
	}
	public float GetCellSize()
	{
		return CellSize;
	}
	public List<GameObject> QueryRadius(Vector2 pos, float Radius)
	{
		// Visits the cell rectangle around the circle and keeps single items strictly inside the
		// radius by squared distance; merged buckets are not searched. Indices outside the grid
		// make Get log an error and return null, and those cells are skipped.
		List<GameObject> Objects = new List<GameObject>();
		int minX = X(pos.x - Radius);
		int maxX = X(pos.x + Radius);
		int minY = Y(pos.y - Radius);
		int maxY = Y(pos.y + Radius);
		float radSqrt = Radius*Radius;
		for(int x = minX; x <= maxX; x++)
		{
			for(int y = minY; y <= maxY; y++)
			{
				GridCell content = mGrid.Get(x, y) as GridCell;
				if(content == null) continue;
				foreach(GridItem2 info in content.Singles)
				{
					if((pos-info.position).SqrMagnitude() < radSqrt)
					{
						Objects.Add(info.rootObject);
					}
				}
			}
		}
		return Objects;
	}
	public Transform GetMergedRoot()
	{
		return merged;
	}

	public CellInfo ParseCellName(GameObject obj)
	{
		CellInfo info = new CellInfo();
		// Expects exactly four underscore-separated parts; if any number fails to parse, the
		// result is null.
		string[] parts = obj.name.Split(new char[]{'_'});
		if(parts.Length != 4)
		{
			Global.LogError("naming does not match convention", null);
			return null;
		}
		// Drops the first five characters and the last character of the first part, leaving x-y
		// for the split below.
		string gridTag = parts[0].Substring(5, parts[0].Length-6);
		string[] xyG =  gridTag.Split(new char[]{'-'});
		string vTag = parts[1].Remove(0, 3);
		string colTag = parts[2].Remove(0, 4);
		string groupTag = parts[3].Remove(0, 3);

		if(!int.TryParse(xyG[0], out info.gridX)) return null;
		if(!int.TryParse(xyG[1], out info.gridY)) return null;
		if(!int.TryParse(vTag, out info.variant)) return null;
		if(!int.TryParse(colTag, out info.slot)) return null;
		if(!int.TryParse(groupTag, out info.lodIndex)) return null;
		info.cellObject = obj;
		return info;
	}
	public void Rebuild(bool intoAllDiffMats = false)
	{
		mGrid = new SparseGrid();
		List<Transform> mStuffFromOldCells = new List<Transform>();
		for(int i = 0; i < gameObject.transform.childCount; i++)
		{
			Transform child = gameObject.transform.GetChild(i);
			bool keepForNow = false;
			if(child.name.Equals("single"))
			{
				single = child;
				keepForNow = true;
			}
			if(child.name.Equals("merged"))
			{
				merged = child;
				keepForNow = true;
			}
			if(!keepForNow)
			{
				mStuffFromOldCells.Add(child);
			}
				
			// LevelOfDetail and LODGroup components are stripped from every direct child,
			// including the two containers.
			LevelOfDetail lod = child.gameObject.GetComponent<LevelOfDetail>();
			if(lod != null)
				DestroyImmediate(lod);
			LODGroup g = child.gameObject.GetComponent<LODGroup>();
			if(g != null)
				DestroyImmediate(g);
		}
		if(single == null)
		{
			GameObject s = new GameObject("single");
			s.transform.parent = gameObject.transform;
			single = s.transform;
		}
		if(merged == null)
		{
			GameObject m = new GameObject("merged");
			m.transform.parent = gameObject.transform;
			merged = m.transform;
		}
		foreach (Transform child in mStuffFromOldCells)
		{
			// Names beginning with grid go under merged; everything else goes under single.
			if(child.name.StartsWith("grid"))
			{
				child.parent = merged;
			}
			else
			{
				child.parent = single;
			}
		}
		// Outside play mode, singles are used unless intoAllDiffMats is set; otherwise merged
		// cells are used whenever any exist.
		if(!Application.isPlaying && !intoAllDiffMats)
		{
			mVerbose = true;
			CategorizeSingles();
		}
		else if(merged.childCount > 0)
		{
			CategorizeMerged();
		}
		else
		{
			CategorizeSingles();
		}
	}
	
	public void ClearMerged()
	{
		// DestroyImmediate detaches the child at once, so index 0 always refers to the next one.
		while(merged.childCount > 0)
		{
			DestroyImmediate(merged.GetChild(0).gameObject);
		}
	}

	public void SetLowDetailVisible( bool highLodEnabled)
	{
		for(int xx = 0; xx < mGrid.GetWidth(); xx++)
		{
			for(int yy = 0; yy < mGrid.GetHeight(); yy++)
			{
				GridCell content = mGrid.Get(xx, yy) as GridCell;
				if(content == null) continue;
				if(content.Singles == null)
				{
					continue;
				}
				content.currentLod = 0;
				foreach(GridItem2 info in content.Singles)
				{
					for(int mi = 0; mi < info.lodObjects.Length; mi++)
					{
						if(info.lodObjects[mi] != null)
						{						
							// Only LOD 0 may stay visible, and only when the argument is true;
							// merged buckets are not touched.
							info.lodObjects[mi].renderer.enabled = (mi == 0 && highLodEnabled);
						}
					}
				}
			}
		}
	}

	void CategorizeMerged()
	{
		List<CellInfo> infos = new List<CellInfo>();
		Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
		Vector2 max = new Vector2(float.MinValue, float.MinValue);
		int xDis = 0;
		for (int i = merged.childCount-1; i >= 0; i--)
		{
			CellInfo info = ParseCellName(merged.GetChild(i).gameObject);
			if(info == null)
			{
				Global.LogError("error, could not parse merged cell name "+merged.GetChild(i).name, null);
				continue;
			}
			// The extent comes from each renderer's bounds centre widened by half a cell; xDis
			// ends as the highest LOD index plus one and is the bucket count for every cell.
			min.x = Mathf.Min(min.x, info.cellObject.renderer.bounds.center.x - CellSize*0.5f);
			min.y = Mathf.Min(min.y, info.cellObject.renderer.bounds.center.z - CellSize*0.5f);
			max.x = Mathf.Max(max.x, info.cellObject.renderer.bounds.center.x + CellSize*0.5f);
			max.y = Mathf.Max(max.y, info.cellObject.renderer.bounds.center.z + CellSize*0.5f);
			xDis = System.Math.Max(xDis, info.lodIndex+1);
			infos.Add(info);
		}
		// With CellSize 100, centres from -200 to 200 give min -250 and max 250, an offset of
		// (int)2.5 = 2 and a width of (500/100)+1 = 6.
		mOffsetX = (int)(-min.x/CellSize);
		mOffsetY = (int)(-min.y/CellSize);
		int sizeX = (int)((max.x - min.x)/CellSize)+1;
		int sizeY = (int)((max.y - min.y)/CellSize)+1;
		mGrid.SetWidth(sizeX);
		mGrid.SetHeight(sizeY);
		foreach (CellInfo info in infos)
		{
			// Cell indices come straight from the parsed name, not from the computed position.
			int x = info.gridX;
			int y = info.gridY;
			GridCell content = mGrid.Get(x, y) as GridCell;
			if(content == null)
			{
				content = new GridCell();
				content.Buckets = new LodBucket[xDis];
				for(int i = 0; i < xDis; i++)
				{
					content.Buckets[i] = new LodBucket();
					content.Buckets[i].objects = new List<GameObject>();
				}
				content.currentLod = 0;
			}
			content.Buckets[info.lodIndex].objects.Add(info.cellObject);
			mGrid.Set(x, y, content);
		}
	}

	void CategorizeSingles()
	{
		Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
		Vector2 max = new Vector2(float.MinValue, float.MinValue);
		for (int i = single.childCount-1; i >= 0; i--)
		{
			Transform child = single.GetChild(i);
			min.x = Mathf.Min(min.x, child.position.x);
			min.y = Mathf.Min(min.y, child.position.z);
			max.x = Mathf.Max(max.x, child.position.x);
			max.y = Mathf.Max(max.y, child.position.z);
		}
		mOffsetX = (int)(-min.x/CellSize);
		mOffsetY = (int)(-min.y/CellSize);
		int sizeX = (int)((max.x - min.x)/CellSize)+1;
		int sizeY = (int)((max.y - min.y)/CellSize)+1;
		mGrid.SetWidth(sizeX);
		mGrid.SetHeight(sizeY);
		// InsertItem still grows and shifts the grid if an item falls outside the size set above.
		for (int i = single.childCount-1; i >= 0; i--)
		{
			Transform child = single.GetChild(i);
			InsertItem(child);
		}
	}

	void DestroySingles()
	{
		while(single.childCount > 0)
		{
			while(single.GetChild(0).childCount > 0)
			{
				DestroyImmediate(single.GetChild(0).GetChild(0).gameObject);
			}
			DestroyImmediate(single.GetChild(0).gameObject);
		}
	}

	void SetState(GridCell cell, int state)
	{
		if(cell.Buckets != null && cell.Buckets.Length > 0)
		{
			for(int lod = 0; lod < cell.Buckets.Length; lod++)
			{
				for(int j = 0; j < cell.Buckets[lod].objects.Count; j++)
				{
					// Only the bucket equal to state is shown, only bucket 0 casts shadows, and
					// none receives them; a state past the last bucket hides the whole cell.
					cell.Buckets[lod].objects[j].renderer.enabled = (lod == state);
					cell.Buckets[lod].objects[j].renderer.castShadows = lod == 0;
					cell.Buckets[lod].objects[j].renderer.receiveShadows = false;
				}
			}				
		}
		else if(cell.Singles != null)
		{
			foreach (GridItem2 info in cell.Singles)
			{
				// Singles follow the same rule: a state with no matching LOD object hides the
				// item.
				for(int lod = 0; lod < info.lodObjects.Length; lod++)
				{
					if(info.lodObjects[lod] != null)
						info.lodObjects[lod].renderer.enabled = lod == state;
				}
			}
		}
		else
		{
			Global.LogMessage("cell contains no single or merged items");
		}
	}

	void SetStateAll(Vector2 camPos, Vector2 camFacing, bool force = false)
	{
		// Half a cell is added because distance is taken to the cell centre, and squaring lets the
		// checks use squared distance. HighRadius 300 with CellSize 100 gives 350 squared, which
		// is 122500.
		float rHigh = HighRadius + GetCellSize()*0.5f;
		float rLow = LowRadius + GetCellSize()*0.5f;
		rHigh *= rHigh;
		rLow *= rLow;
		for(int xx = 0; xx < mGrid.GetWidth(); xx++)
		{
			for(int yy = 0; yy < mGrid.GetHeight(); yy++)
			{
				GridCell content = mGrid.Get(xx, yy) as GridCell;
				if(content == null) continue;
				Vector2 cellpos = CellCenter(xx, yy);
				float camDistSqr = (camPos-cellpos).SqrMagnitude();
				int state = 0;

				// Within rHigh the state is 0, up to rLow it is 1, and beyond that it is 2.
				if(camDistSqr > rHigh)
				{
					state = camDistSqr > rLow ? 2 : 1;
				}
				// Cells with a single bucket only switch between showing it (state 0) and hiding
				// it (state 1) at rLow.
				if(content.Buckets != null && content.Buckets.Length == 1)
				{
					state = camDistSqr > rLow ? 1 : 0;
				}
				float dot = Vector2.Dot(camFacing, cellpos - camPos);
				// Cells far enough behind the camera along camFacing are hidden; with a unit
				// camFacing and CellSize 100, that means more than 150 units behind.
				if(dot < -CellSize*1.5)
				{
					state = 2;
				}
				// Renderers are only touched when the state changes, unless force is set.
				if(content.currentLod != state || force)
				{
					content.currentLod = state;
					SetState(content, state);
				}
			}
		}
	}
	int X(float x)
	{
		// The cast truncates toward zero: with CellSize 100 and offset 0, both -50 and 50 map to
		// cell 0.
		return (int)(x/CellSize) + mOffsetX;
	}
	int Y(float y)
	{
		return (int)(y/CellSize) + mOffsetY;
	}

	public class GridCell
	{
		public LodBucket[] Buckets;
		public int currentLod;
		public List<GridItem2> Singles = new List<GridItem2>();
	}

	public class CellInfo
	{
		public GameObject cellObject;
		public int lodIndex;
		public int variant;
		public int slot;
		public int gridX;
		public int gridY;
	}

	public class SparseGrid
	{
		/// <summary>
		/// Column-major: mCells[x] is column x with mHeight entries, null where a cell is empty.
		/// </summary>
		private List<List<object>> mCells;
		private int mWidth;
		private int mHeight;

		public SparseGrid()
		{
			mCells = new List<List<object>>();
			mWidth = 0;
			mHeight = 0;
		}

		public object Get(int x, int y)
		{
			if(x >= 0 && y >= 0 && x < mWidth && y < mHeight)
			{
				return mCells[x][y];
			}
			Global.LogError("Grid.Get() coordinates " + x + "/" + y + "out of bounds (" + mWidth + "/" + mHeight + ")", null);
			return null;
		}

		public int GetWidth()
		{
			return mWidth;
		}

		public int GetHeight()
		{
			return mHeight;
		}

		public void Shift(int dx, int dy)
		{
			for(int y = 0; y < mHeight; y++)
			{
				if(dx > 0)
				{
					// Positive shifts copy backwards from the far end so no source is overwritten
					// before it is read, then clear the vacated leading cells; entries moved past
					// the edge are dropped.
					for(int x = mWidth - 1; x >= dx; x--)
					{
						mCells[x][y] = mCells[x - dx][y];
					}
					for(int x = 0; x < dx && x < mWidth; x++)
					{
						mCells[x][y] = null;
					}
				}
				else if(dx < 0)
				{
					for(int x = 0; x < mWidth + dx; x++)
					{
						mCells[x][y] = mCells[x - dx][y];
					}
				}
			}
			for(int x = 0; x < mWidth; x++)
			{
				if(dy > 0)
				{
					for(int y = mHeight - 1; y >= dy; y--)
					{
						mCells[x][y] = mCells[x][y - dy];
					}
					for(int y = 0; y < dy && y < mHeight; y++)
					{
						mCells[x][y] = null;
					}
				}
				else if(dy < 0)
				{
					for(int y = 0; y < mHeight + dy; y++)
					{
						mCells[x][y] = mCells[x][y - dy];
					}
				}
			}
		}

		public void SetWidth(int width)
		{
			if(width < 0)
			{
				return;
			}
			// New columns start with mHeight nulls, shrinking cuts columns from the end, and
			// negative sizes are ignored.
			if(width > mWidth)
			{
				mCells.Capacity = width;
				for(int x = mWidth; x < width; x++)
				{
					mCells.Add(new List<object>());
					mCells[x].Capacity = mHeight;
					for(int y = 0; y < mHeight; y++)
					{
						mCells[x].Add(null);
					}
				}
			}
			else if(width < mWidth)
			{
				mCells.RemoveRange(width, mWidth - width);
			}
			mWidth = width;
		}

		public void SetHeight(int height)
		{
			if(height < 0)
			{
				return;
			}
			if(height > mHeight)
			{
				for(int x = 0; x < mWidth; x++)
				{
					mCells[x].Capacity = height;
					for(int y = mHeight; y < height; y++)
					{
						mCells[x].Add(null);
					}
				}
			}
			else if(height < mHeight)
			{
				for(int x = 0; x < mWidth; x++)
				{
					mCells[x].RemoveRange(height, mHeight - height);
				}
			}
			mHeight = height;
		}

		public void Set(int x, int y, object value)
		{
			if(x >= 0 && y >= 0 && x < mWidth && y < mHeight)
			{
				mCells[x][y] = value;
			}
			else
			{
				Global.LogError("Grid.Set coordinates out of bounds", null);
			}
		}
	}

	public struct LodBucket
	{
		public List<GameObject> objects;
	}

	public struct GridItem2
	{
		public GameObject[] lodObjects;
		public GameObject rootObject;
		public Vector2 position;
	}
}
