/*
 * Drives a circular hue and saturation picker with a separate brightness slider, and rotates a
 * spinner image while it is shown. ColorPicker keeps one HsbColor. Each Update turns a left button
 * held inside the hit area into hue, from the angle to the wheel centre, and saturation, from the
 * distance to it. It then reads brightness from the slider and places and tints the handle, slider
 * and wheel. CacheBounds must run again after the wheel or handle moves or resizes, since Update
 * uses its cached centre and radius.
 */
using System;
using System.Linq;
using App.Core;
using Networking;
using Magic.Gui.Unity.Controls;
using UnityEngine;

namespace Client
{
  public class ColorPicker
  {
    /// <summary>
    /// Brightness values that slider positions 0 to 1 map onto; with (0.2, 1) a slider at 0.5 gives
    /// brightness 0.6.
    /// </summary>
    public Vector2 BrightnessRange = new Vector2(0f, 1f);
    public float Margin;
    public bool Interactive = true;
    private Vector2 center;
    private Rect wheelBounds;
    private bool dragging;
    private Image wheelImage;
    private HsbColor hsb;
    private Control hitArea;
    private Image handleImage;
    private Vector2 handleOffset;
    private Slider brightnessSlider;
    private Action changed;

    public ColorPicker(Image img, Image dragImg, Slider tslider, Control ctr = null, Action clickFunc = null)
    {
      wheelImage = img;
      handleImage = dragImg;
      brightnessSlider = tslider;
      hitArea = ctr;
      changed = clickFunc;

      SetCurrentColor(Color.white);


      brightnessSlider.Value = Mathf.Clamp01(Invlerp(BrightnessRange.x, BrightnessRange.y, hsb.Brightness));

      // Only slider moves call the callback; wheel drags in Update change the colour without
      // invoking it.
      if (changed != null)
      {
        brightnessSlider.ValueChanged = SlideArguments;
      }

      CacheBounds();
    }

    public Color GetCurrentColor()
    {
      return hsb.ToColor();
    }

    public void SetCurrentColor(Color value)
    {
      hsb = HsbColor.FromColor(value);
      brightnessSlider.Value = Mathf.Clamp01(Invlerp(BrightnessRange.x, BrightnessRange.y, hsb.Brightness));
    }

    public Color GetNormalizedColor()
    {
      return NormalizeColor(GetCurrentColor());
    }

    private float lerp(float from, float to, float value)
    {
      return from + value * (to - from);
    }

    private float Invlerp(float from, float to, float value)
    {
      return (value - from) / (to - from);
    }

    private Color Invlerp(float from, float to, Color value)
    {
      return (value - Color.white * from) / (to - from);
    }

    public bool IsDragging()
    {
      return dragging;
    }

    public void CacheBounds()
    {
      handleOffset = new Vector2(-handleImage.GetBounds().width * 0.5f, -handleImage.GetBounds().height * 0.5f);
      wheelBounds = wheelImage.GetBounds();
      center = new Vector2(wheelBounds.x + wheelBounds.width * 0.5f, wheelBounds.y + wheelBounds.height * 0.5f);
    }

    public void Update()
    {
      // Reset every frame, so it is true only on frames where the left button is held inside the
      // hit area.
      dragging = false;
      if (Input.GetMouseButton(0) && Interactive)
      {
        var mouseVector = Vector2.zero;
        var mousePosition = Control.GetMousePosition();

        var checkRect = hitArea != null ? hitArea.GetBounds() : wheelBounds;
        if (checkRect.Contains(mousePosition))
        {
          dragging = true;
          mouseVector.x = center.x - mousePosition.x;
          mouseVector.y = center.y - mousePosition.y;

          var distance = Mathf.Sqrt(mouseVector.x * mouseVector.x + mouseVector.y * mouseVector.y);
          distance = Mathf.Clamp(distance, 0.0f, wheelBounds.width * 0.5f);
          // mouseVector points from the mouse to the centre, so the angle is 0 with the mouse
          // right of centre, and y < 0 (mouse below centre, y down) maps to 180..360. A mouse
          // straight above centre gives (0, r), angle 90, hue 0.25.
          var angle = Vector3.Angle(new Vector3(-1.0f, 0.0f, 0.0f), mouseVector);
          if (mouseVector.y < 0.0f)
          {
            angle = 360.0f - angle;
          }


          hsb.Hue = angle / 360.0f;
          hsb.Saturation = distance / (wheelBounds.width * 0.5f);
        }
      }

      hsb.Brightness = lerp(BrightnessRange.x, BrightnessRange.y, brightnessSlider.Value);
      var x = Mathf.Cos(hsb.Hue * 360.0f * Mathf.Deg2Rad);
      var y = -Mathf.Sin(hsb.Hue * 360.0f * Mathf.Deg2Rad);

      // Inverse of the mapping above: hue 0.25 gives (0, -1), above centre, scaled by saturation
      // and by half of width minus Margin, so a fully saturated handle sits Margin/2 inside the
      // wheel edge.
      var mpos = new Vector2(x, y) * (wheelBounds.width - Margin) * hsb.Saturation * 0.5f;


      handleImage.SetX(center.x + handleOffset.x + mpos.x);
      handleImage.SetY(center.y + handleOffset.y + mpos.y);

      Color pure = hsb.ToColor();

      // Rescales channels by the brightness range, so the brightest channel maps to 0 at
      // BrightnessRange.x and to 1 at BrightnessRange.y.
      handleImage.Tint = Invlerp(BrightnessRange.x, BrightnessRange.y, pure);


      var pure1 = new HsbColor(hsb.Hue, hsb.Saturation, 1.0f);
      brightnessSlider.Tint = pure1.ToColor();
      brightnessSlider.Tint.a = 1.0f;

      wheelImage.Tint = Color.white * Mathf.Clamp01(Invlerp(BrightnessRange.x, BrightnessRange.y, hsb.Brightness));
      wheelImage.Tint.a = 1.0f;
    }

    public Color NormalizeColor(Color color)
    {
      return Invlerp(BrightnessRange.x, BrightnessRange.y, color);
    }

    private void SlideArguments(Slider slid)
    {
      changed();
    }
  }

}

namespace Networking
{
  public class ImageSpinner
  {
    private const float FullTurn = 360.0f;
    private const float TurnDuration = 0.75f;

    public Image Image;
    private float progress;
    private float lastTime;

    public ImageSpinner(Image img)
    {
      Image = img;

      if (Image != null)
      {
        Image.Visible = false;
      }
    }

    public bool IsSpinning()
    {
      if (Image != null)
      {
        return Image.Visible;
      }

      return false;
    }

    public void Start()
    {
      // A negative lastTime marks a fresh start, so the first Update measures zero elapsed time
      // instead of the gap since the spinner last ran.
      lastTime = -1.0f;
      progress = 0;

      if (Image != null)
      {
        Image.Visible = true;
      }
    }

    public void Stop()
    {
      if (Image != null)
      {
        Image.Visible = false;
      }
    }

    public void Update()
    {
      if (Image != null && Image.Visible)
      {
        if (lastTime < 0.0f)
        {
          lastTime = Global.AppTimeSeconds();
        }

        var time = Global.AppTimeSeconds() - lastTime;

        lastTime = Global.AppTimeSeconds();



        // One turn takes 0.75 s, so a 0.25 s frame adds a third of a turn (120 degrees); reaching
        // the clamp at 1 resets progress to 0, dropping any time past the full turn.
        var value = progress + time / TurnDuration;
        progress = Mathf.Clamp(value, -1.0f, 1.0f);


        if (progress == -1.0f || progress == 1.0f)
        {
          progress = 0;
        }

        Image.SetRotationDegrees(progress * FullTurn, true);
      }
    }
  }
}
