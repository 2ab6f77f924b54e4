/*
 * Stores a color as hue, saturation, brightness and alpha, with hue kept as a fraction of a full
 * turn from 0 to 1 rather than in degrees. FromColor and ToColor convert to and from Unity's RGB
 * Color, and the Color constructor goes through FromColor. Lerp blends two such colors, taking the
 * hue the short way around the circle.
 */
namespace Networking
{
    using UnityEngine;

    public class HsbColor
    {
        public HsbColor(float h, float s, float b, float a)
        {
            this.Hue = h;
            this.Saturation = s;
            this.Brightness = b;
            this.Alpha = a;
        }

        public HsbColor(float h, float s, float b)
        {
            this.Hue = h;
            this.Saturation = s;
            this.Brightness = b;
            this.Alpha = 1f;
        }

        public HsbColor(Color color)
        {
            // Copies the fields of the converted value, since a constructor cannot return
            // FromColor's object.
            HsbColor t = FromColor(color);
            this.Hue = t.Hue;
            this.Saturation = t.Saturation;
            this.Brightness = t.Brightness;
            this.Alpha = t.Alpha;
        }

        public override string ToString()
        {
            return ("H:" + this.Hue + " S:" + this.Saturation + " B:" + this.Brightness);
        }

        public float Hue;
        public float Saturation;
        public float Brightness;
        public float Alpha;

        public Color ToColor()
        {
            return ToColor(this);
        }

        public static HsbColor FromColor(Color rgb)
        {
            HsbColor result = new HsbColor(0f, 0f, 0f, rgb.a);
            
            float r = rgb.r;
            float g = rgb.g;
            float b = rgb.b;
            float max = Mathf.Max(r, Mathf.Max(g, b));
            // Black, and anything with no positive channel, returns hue, saturation and brightness
            // 0 with the original alpha.
            if (max <= 0f)
            {
                return result;
            }
            
            float min = Mathf.Min(r, Mathf.Min(g, b));
            float num5 = max - min;
            // The hue comes from whichever channel is largest; grays, where max equals min, get
            // hue 0. For (1, 0.5, 0), red is the largest: (0.5 - 0) / 1 * 60 = 30 degrees.
            if (max > min)
            {
                if (g == max)
                {
                    result.Hue = ((((b - r) / num5) * 60f) + 120f);
                }
                else if (b == max)
                {
                    result.Hue = ((((r - g) / num5) * 60f) + 240f);
                }
                else if (b > g)
                {
                    result.Hue = ((((g - b) / num5) * 60f) + 360f);
                }
                else
                {
                    result.Hue = (((g - b) / num5) * 60f);
                }
                if (result.Hue < 0f)
                {
                    result.Hue += 360f;
                }
            }
            else
            {
                result.Hue = 0f;
            }
            // Degrees divided by 360: 30 degrees is stored as about 0.0833. Saturation is the
            // channel range over the largest channel, and brightness is the largest channel.
            result.Hue *= 0.0027777778f;
            result.Saturation = (((num5 / max)) * 1f);
            result.Brightness = max;
            return result;
        }

        public static HsbColor Lerp(HsbColor hsv1, HsbColor hsv2, float t)
        {
            // LerpAngle takes the shorter arc. Hues 0.9 (324 degrees) and 0.1 (36 degrees) at t
            // 0.5 give 360, which is kept, since only values above 360 wrap, and is stored as hue
            // 1, the same as 0.
            float num = Mathf.LerpAngle((hsv1.Hue * 360f), (hsv2.Hue * 360f), t);
            while (num < 0f)
            {
                num += 360f;
            }
            while (num > 360f)
            {
                num -= 360f;
            }

            return new HsbColor(num / 360f, Mathf.Lerp(hsv1.Saturation, hsv2.Saturation, t), Mathf.Lerp(hsv1.Brightness, hsv2.Brightness, t), Mathf.Lerp(hsv1.Alpha, hsv2.Alpha, t));
        }

        public static Color ToColor(HsbColor hsv)
        {
            float num = hsv.Brightness;
            float num2 = hsv.Brightness;
            float num3 = hsv.Brightness;
            // Zero saturation gives a gray with every channel equal to brightness, whatever the
            // hue.
            if (hsv.Saturation != 0f)
            {
                float num4 = hsv.Brightness;
                // num4 is the largest channel and num6 the smallest. The remaining channel ramps
                // between them across each 60-degree sector. Hue 30 degrees with brightness 1 and
                // saturation 1 gives g = 30 * 1 / 60 + 0 = 0.5, so red is (1, 0.5, 0).
                float num5 = (hsv.Brightness * hsv.Saturation);
                float num6 = hsv.Brightness - num5;
                float num7 = hsv.Hue * 360f;
                if (num7 < 60f)
                {
                    num = num4;
                    num2 = (num7 * num5) / 60f + num6;
                    num3 = num6;
                }
                else if (num7 < 120f)
                {
                    num = -(num7 - 120f) * num5 / 60f + num6;
                    num2 = num4;
                    num3 = num6;
                }
                else if (num7 < 180f)
                {
                    num = num6;
                    num2 = num4;
                    num3 = (num7 - 120f) * num5 / 60f + num6;
                }
                else if (num7 < 240f)
                {
                    num = num6;
                    num2 = -(num7 - 240f) * num5 / 60f + num6;
                    num3 = num4;
                }
                else if (num7 < 300f)
                {
                    num = (num7 - 240f) * num5 / 60f + num6;
                    num2 = num6;
                    num3 = num4;
                }
                else if (num7 <= 360f)
                {
                    num = num4;
                    num2 = num6;
                    num3 = -(num7 - 360f) * num5 / 60f + num6;
                }
                else
                {
                    num = 0f;
                    num2 = 0f;
                    num3 = 0f;
                }
            }

            // Clamping keeps brightness or saturation values outside 0 to 1 from producing
            // out-of-range channels.
            return new Color(Mathf.Clamp01(num), Mathf.Clamp01(num2), Mathf.Clamp01(num3), hsv.Alpha);
        }
    }
}
