using UnityEngine;
using Achievements;
using App.Core;
using AppConfig;

/// <summary>
/// A FeatureMap. Maps a horizontal position within the bounds of this object's mesh to a pixel of a bitmap.
/// </summary>
[ObfuscatorSkipMonoBehaviour]
public class FeatureMap : MonoBehaviour
{
    /// <summary>
    /// The bitmap. Taken from the TextureSwitchAndLoad when one is assigned.
    /// </summary>
    public Texture2D Bitmap;


    /// <summary>
    /// The flip horizontal.
    /// </summary>
    public bool FlipHorizontal = true;
    /// <summary>
    /// The flip vertical.
    /// </summary>
    public bool FlipVertical = true;




    /// <summary>
    /// The name.
    /// </summary>
    public string Name = "FeatureMap";



    /// <summary>
    /// The texture switch and load that provides the bitmap.
    /// </summary>
    public TextureSwitchAndLoad TextureSwitchAndLoad;


    protected Color defaultColor = new Color(-1f, -1f, -1f);

    protected int cellsY;

    protected Vector2 minCorner;

    protected Vector2 maxCorner;

    protected int cellsX;

    protected Vector2 origin;

    protected Vector2 cellsPerUnit;

    protected float worldWidth;

    protected Vector2 cellSize;

    protected int spareIndex;

    protected float worldHeight;

    /// <summary>
    /// The awake.
    /// </summary>
    public void Awake()
    {
        // With a TextureSwitchAndLoad assigned, bounds are not set here. Until InitializeBounds
        // runs, both corners are zero and every position is rejected.
        if (TextureSwitchAndLoad == null)
        {
            InitializeBounds();
        }
    }

    /// <summary>
    /// Gets the feature.
    /// </summary>
    /// <returns><c>true</c>, if feature was gotteng, <c>false</c> otherwise.</returns>
    /// <param name="pos">Position.</param>
    /// <param name="color">Color.</param>
    /// <param name="bilinearlyFiltered">If set to <c>true</c> bilinearly filteref.</param>
    public bool GetFeature(Vec3 pos, out Color color, bool bilinearlyFiltered = false)
    {
        return GetFeature(new Vector2(pos.X, pos.Z), out color, bilinearlyFiltered);
    }

    /// <summary>
    /// Gets the feature. Returns false if pos isn't within the bounds of the map object.
    /// </summary>
    /// <returns><c>true</c>, if feature was gotten, <c>false</c> otherwise.</returns>
    /// <param name="pos">Position.</param>
    /// <param name="color">Color of the bitmap at pos.</param>
    /// <param name="bilinearlyFiltered">If set to <c>true</c> bilinearly filtered.</param>
    public bool GetFeature(Vector2 pos, out Color color, bool bilinearlyFiltered = false)
    {
        // In the editor, a missing bitmap reads as white instead of failing.
        if(Global.IsRuntimeFlagEnabled(FeatureFlags.EDITOR) && Bitmap == null) {
            color = Color.white;
            return true;
        }
        color = default(Color);

        // Bounds are half-open: a position exactly on a max edge is outside the map.
        if (pos.x < minCorner.x || pos.x >= maxCorner.x || pos.y < minCorner.y || pos.y >= maxCorner.y)
        {
            return false;
        }

        // Example: minCorner.x 0, worldWidth 10, 64 cells and pos.x 5 give x = 32.
        float x = (pos.x - minCorner.x) / worldWidth * (float)cellsX;
        float y = (pos.y - minCorner.y) / worldHeight * (float)cellsY;
        if (FlipHorizontal)
        {
            // Mirrors the column; x 32 on a 64-pixel-wide bitmap becomes 31.
            x = MathUtil.Abs(x - (float)(Bitmap.width - 1));
        }

        if (FlipVertical)
        {
            y = MathUtil.Abs(y - (float)(Bitmap.height - 1));
        }

        int px = (int)x;
        int py = (int)y;
        if (px < 0 || px >= cellsX || py < 0 || py >= cellsY)
        {
            Global.LogError("FeatureMap::GetFeature() bad coords", null);
            return false;
        }
        float fx = x - (float)px;
        float fy = y - (float)py;
        if (bilinearlyFiltered)
        {
            Color[,] samples = new Color[2, 2];
            samples[0, 0] = Bitmap.GetPixel(px, py);
            // At the last column or row the edge texel is reused, so filtering never reads past
            // the bitmap.
            if (px < cellsX - 1)
            {
                samples[1, 0] = Bitmap.GetPixel(px + 1, py);
            }
            else
            {
                samples[1, 0] = samples[0, 0];
            }
            if (px < cellsX - 1 && py < cellsY - 1)
            {
                samples[1, 1] = Bitmap.GetPixel(px + 1, py + 1);
            }
            else
            {
                samples[1, 1] = samples[1, 0];
            }
            if (py < cellsY - 1)
            {
                samples[0, 1] = Bitmap.GetPixel(px, py + 1);
            }
            else
            {
                samples[0, 1] = samples[0, 0];
            }
            // Channels r, g, b and a are taken by index; each is blended along x, then along y.
            for (int i = 0; i < 4; i++)
            {
                float bottom = (1f - fx) * samples[0, 0][i] + fx * samples[1, 0][i];
                float top = (1f - fx) * samples[0, 1][i] + fx * samples[1, 1][i];
                color[i] = (1f - fy) * bottom + fy * top;
            }
        }
        else
        {
            color = Bitmap.GetPixel(px, py);
        }
        return true;
    }

    /// <summary>
    /// Assigns the Bitmap and computes the map bounds from the mesh of this object.
    /// </summary>
    public void InitializeBounds()
    {
        GameObject mapObject = gameObject;
        if (TextureSwitchAndLoad != null)
        {
            Bitmap = TextureSwitchAndLoad.Texture;
        }
        if (Bitmap == null)
        {
            Global.Fail("FeatureMap: Bitmap is missing");
        }
        else
        {
            cellsX = Bitmap.width;
            cellsY = Bitmap.height;
            MeshFilter meshFilter = mapObject.GetComponent<MeshFilter>();
            if (meshFilter == null)
            {
                Global.Fail("FeatureMap: mapObject doesn't contain a MeshFilter");
                return;
            }
            // Bounds are the world-space box of the mesh vertices in x and z, with minCorner.y and
            // maxCorner.y holding z. The mesh needs at least one vertex.
            Vector3 vector = mapObject.transform.TransformPoint(meshFilter.sharedMesh.vertices[0]);
            minCorner.x = maxCorner.x = vector.x;
            minCorner.y = maxCorner.y = vector.z;
            for (int i = 1; i < meshFilter.sharedMesh.vertices.Length; i++)
            {
                vector = mapObject.transform.TransformPoint(meshFilter.sharedMesh.vertices[i]);
                if (vector.x > this.maxCorner.x)
                {
                    maxCorner.x = vector.x;
                }
                if (vector.x < this.minCorner.x)
                {
                    minCorner.x = vector.x;
                }
                if (vector.z > maxCorner.y)
                {
                    maxCorner.y = vector.z;
                }
                if (vector.z < minCorner.y)
                {
                    minCorner.y = vector.z;
                }
            }
            origin = minCorner;
            // Example: a width of 10 over 64 pixels gives a cell size of 0.15625.
            cellSize.x = (maxCorner.x - minCorner.x) / (float)Bitmap.width;
            cellSize.y = (maxCorner.y - minCorner.y) / (float)Bitmap.height;
            cellsPerUnit.x = 1f / cellSize.x;
            cellsPerUnit.y = 1f / cellSize.y;
            // A mesh that is flat in x or z gives zero width, and every position then fails the
            // bounds check.
            worldWidth = maxCorner.x - minCorner.x;
            worldHeight = maxCorner.y - minCorner.y;
        }
    }
}
