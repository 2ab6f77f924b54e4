using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;

using App.Core;

using Magic.Gui.Unity.Reader;

using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
    /// <summary>
    /// This element draws an image sequence.
    /// </summary>
    public class ImageSequence : Image
    {
        /// <summary>
        /// The textures.
        /// </summary>
        private Texture2D[] imageSequence;

        /// <summary>
        /// Playback state.
        /// </summary>
        private bool isPlaying;

        /// <summary>
        /// The frame rate setting.
        /// </summary>
        public float FrameRate = 20f;

        /// <summary>
        /// Time units, representing the point at which Start() was called.
        /// </summary>
        private float startTime = -1.0f;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageSequence"/> class.
        /// </summary>
        /// <param name="state">
        /// Complete GUI reference for this control instance.
        /// </param>
        /// <param name="node">
        /// The node containing the Images definition.
        /// </param>
        ///
        /// <exception cref="ArgumentException">
        /// If an attribute is invalid.
        /// </exception>
        private ImageSequence(State state, XmlNode node)
          : base(state, node)
        {
            // The field's initial 20 serves as the default when frameRate is absent.
            GuiReader.TryGetFloat(node, "frameRate", out this.FrameRate, this.FrameRate);

            // Source names the last frame; its trailing digits give both the highest index and the
            // zero padding. Example: "Textures/walk012.png" splits into path "Textures/", name
            // "walk", number "012" and suffix ".png". It then loads walk000.png to walk012.png,
            // which is 13 frames.
            string name = this.Source;
            string path = string.Empty;

            // replace inverse slashes
            name = name.Replace('\\', '/');

            // split path and name
            int lastSlash = name.LastIndexOf('/');
            // A trailing slash is not split off; the suffix check below then rejects the name.
            if (lastSlash >= 0 && lastSlash < name.Length - 1)
            {
                path = name.Substring(0, lastSlash + 1);
                name = name.Substring(lastSlash + 1);
            }

            // split suffix
            int suffixDot = name.LastIndexOf('.');
            // The dot has to exist and be followed by at least one character.
            if (suffixDot < 0 || suffixDot >= name.Length - 1)
            {
                Global.LogError("ImageSequence: name parsing error: " + this.Source, null);
                // On any parsing error no frames are loaded and playback stays off.
                return;
            }

            string suffix = name.Substring(suffixDot);
            name = name.Substring(0, suffixDot);

            // split and count digit sequence
            const string digits = @"[0-9]+$";
            // The pattern is anchored at the end, so only digits right before the suffix count.
            Regex regEx = new Regex(digits);
            Match digitSequence = regEx.Match(name);
            if (!digitSequence.Success)
            {
                Global.LogError("ImageSequence: no sequence number found: " + this.Source, null);
                return;
            }

            string sequence = digitSequence.Value;
            name = name.Substring(0, name.Length - sequence.Length);

            // The number is the last index, so the frame count is one more.
            int last = int.Parse(sequence) + 1;
            int length = sequence.Length;
            // One "0" per digit, e.g. "000", so i.ToString pads every index to the same width.
            string sequenceFormat = string.Empty;
            for (int i = 0; i < length; i++)
            {
                sequenceFormat += "0";
            }

            // load images
            this.imageSequence = new Texture2D[last];
            Dictionary<string, string> cache = new Dictionary<string, string>();
            for (int i = 0; i < last; i++)
            {
                string sequenceName = i.ToString(sequenceFormat);
                string imageName = path + name + sequenceName + suffix;
                this.imageSequence[i] = GuiHelper.LoadTextureSource(this.GetState(), imageName, cache, true);
            }

            // Playback starts automatically once every frame has been requested.
            this.isPlaying = true;
        }

        /// <summary>
        /// Is called to draw the control. Must call the base method to draw contents.
        /// </summary>
        public override void DrawBackground()
        {
            // The frame is swapped before the base draw, so the current frame is the one shown.
            // While stopped, the last texture set stays.
            if (this.isPlaying)
            {
                // Time.time is in seconds. A negative startTime makes this draw the start of
                // playback. Example: 1.3 s at 20 fps gives 26, which with 13 frames is index 0.
                var currentTime = Time.time;

                // Update startTime for the first time play() is called
                if (this.startTime < 0)
                {
                    this.startTime = currentTime;
                }

                // Calculate passed time
                currentTime -= this.startTime;

                // Convert from passed time to frame number using framerate
                currentTime *= this.FrameRate;

                // Calculate the current image index
                int imageIndex = (int)currentTime % this.imageSequence.Length;

                // Update texture
                this.SetTexture(this.imageSequence[imageIndex]);
            }

            // call base draw method
            base.DrawBackground();
        }

        /// <summary>
        /// Jumps to a certain frame of the image sequence and stops playback.
        /// </summary>
        /// <param name="frame">
        /// Index of the frame to show.
        /// </param>
        public void ShowFrame(int frame)
        {
            this.isPlaying = false;
            // frame has to lie within the loaded frames; playback stays stopped until Start.
            this.SetTexture(this.imageSequence[frame]);
        }

        /// <summary>
        /// Resets to the first frame and starts playback manually.
        /// </summary>
        public void Start()
        {
            // With -1, the next draw takes its own time as the start, so playback restarts at
            // frame zero.
            this.startTime = -1;
            this.isPlaying = true;
        }

        /// <summary>
        /// Tries to create and fill a new <see cref="ImageSequence"/>.
        /// </summary>
        ///
        /// <remarks>
        /// If the XML node does not represent a <see cref="ImageSequence"/> <c>null</c> is returned.
        /// </remarks>
        ///
        /// <param name="state">
        /// Complete GUI reference for this control instance.
        /// </param>
        /// <param name="node">
        /// The node containing the ImageSequence definition.
        /// </param>
        ///
        /// <returns>
        /// The <see cref="ImageSequence"/> that was built or <c>null</c>.
        /// </returns>
        ///
        /// <exception cref="System.ArgumentException">
        /// If an attribute is invalid.
        /// </exception>
        public static Control Create(State state, XmlNode node)
        {
            // This is the counterpart of Image.Create: only mx:Image nodes with isSequence true
            // are built here.
            if (node != null && node.Name == "mx:Image")
            {
                bool isSequence;
                GuiReader.TryGetBool(node, "isSequence", out isSequence, false);

                if (isSequence)
                {
                    return new ImageSequence(state, node);
                }
            }

            return null;
        }
    }
}
