// Stand-in for the Unity engine (UnityEngine.dll): what the application's arguments, profiles and IGA ad managers call
// of the engine: ScriptableObject (the ad groups' data-asset base class; it holds what is set on it), Mathf.Round,
// a texture's mip levels (box-filtered for real) and WWW.texture (a downloaded PNG decoded into its pixels).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public partial class ScriptableObject : Object
    {
    }

    public static partial class Mathf
    {
        /// <summary>Rounds to the nearest integer, halves to even (as Unity does).</summary>
        public static float Round(float f) { return (float)Math.Round(f, MidpointRounding.ToEven); }
    }

    public partial class Texture2D
    {
        /// <summary>The pixels of a mip level: level 0 is the texture, each further level halves the size (box filter).</summary>
        public Color32[] GetPixels32(int miplevel)
        {
            Color32[] level = GetPixels32();
            int w = width, h = height;
            for (int m = 0; m < miplevel && (w > 1 || h > 1); m++)
            {
                int nw = Math.Max(1, w / 2), nh = Math.Max(1, h / 2);
                var next = new Color32[nw * nh];
                for (int y = 0; y < nh; y++)
                    for (int x = 0; x < nw; x++)
                    {
                        int r = 0, g = 0, b = 0, a = 0, n = 0;
                        for (int dy = 0; dy < 2; dy++)
                            for (int dx = 0; dx < 2; dx++)
                            {
                                int sx = Math.Min(w - 1, x * 2 + dx), sy = Math.Min(h - 1, y * 2 + dy);
                                Color32 c = level[sy * w + sx];
                                r += c.r; g += c.g; b += c.b; a += c.a; n++;
                            }
                        next[y * nw + x] = new Color32((byte)(r / n), (byte)(g / n), (byte)(b / n), (byte)(a / n));
                    }
                level = next; w = nw; h = nh;
            }
            return level;
        }

        /// <summary>Decodes a PNG (8-bit grey, grey+alpha, RGB or RGBA, not interlaced); null if the data is not one.</summary>
        internal static Texture2D DecodePng(byte[] data)
        {
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data == null || data.Length < 8) return null;
            for (int i = 0; i < 8; i++) if (data[i] != signature[i]) return null;
            int width = 0, height = 0, colorType = 0, depth = 0, interlace = 0;
            var idat = new MemoryStream();
            for (int pos = 8; pos + 8 <= data.Length;)
            {
                int length = (data[pos] << 24) | (data[pos + 1] << 16) | (data[pos + 2] << 8) | data[pos + 3];
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                int body = pos + 8;
                if (type == "IHDR")
                {
                    width = (data[body] << 24) | (data[body + 1] << 16) | (data[body + 2] << 8) | data[body + 3];
                    height = (data[body + 4] << 24) | (data[body + 5] << 16) | (data[body + 6] << 8) | data[body + 7];
                    depth = data[body + 8]; colorType = data[body + 9]; interlace = data[body + 12];
                }
                else if (type == "IDAT") idat.Write(data, body, length);
                else if (type == "IEND") break;
                pos = body + length + 4;
            }
            int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 4 ? 2 : colorType == 6 ? 4 : 0;
            if (width <= 0 || height <= 0 || depth != 8 || channels == 0 || interlace != 0) return null;
            byte[] raw;
            using (var z = new ZLibStream(new MemoryStream(idat.ToArray()), CompressionMode.Decompress))
            using (var o = new MemoryStream()) { z.CopyTo(o); raw = o.ToArray(); }
            int stride = width * channels;
            var pixels = new Color32[width * height];
            var prev = new byte[stride];
            var line = new byte[stride];
            for (int y = 0; y < height; y++)
            {
                int start = y * (stride + 1);
                byte filter = raw[start];
                for (int x = 0; x < stride; x++)
                {
                    int a = x >= channels ? line[x - channels] : 0, b = prev[x], c = x >= channels ? prev[x - channels] : 0;
                    int v = raw[start + 1 + x];
                    switch (filter)
                    {
                        case 1: v += a; break;
                        case 2: v += b; break;
                        case 3: v += (a + b) / 2; break;
                        case 4:
                            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                            v += pa <= pb && pa <= pc ? a : pb <= pc ? b : c; break;
                    }
                    line[x] = (byte)v;
                }
                for (int x = 0; x < width; x++)
                {
                    int i = x * channels;
                    byte r = line[i], g = channels >= 3 ? line[i + 1] : r, bl = channels >= 3 ? line[i + 2] : r;
                    byte al = channels == 4 ? line[i + 3] : channels == 2 ? line[i + 1] : (byte)255;
                    pixels[(height - 1 - y) * width + x] = new Color32(r, g, bl, al); // rows from the bottom
                }
                var t = prev; prev = line; line = t;
            }
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            texture.SetPixels32(pixels);
            return texture;
        }
    }

    public partial class WWW
    {
        /// <summary>The downloaded image as a texture (named after the URL); null when the data is no image.</summary>
        public Texture2D texture
        {
            get
            {
                Texture2D decoded = Texture2D.DecodePng(data);
                if (decoded != null) decoded.name = url;
                return decoded;
            }
        }
    }
}
