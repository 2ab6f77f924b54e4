/*
 * Holds a screen rectangle paired with a text label, with no behavior.
 */
namespace Avatars
{
    using System;
    using Magic.Gui.Unity.Controls;
    using UnityEngine;

    public class LayoutRegion
    {
        public Rect bounds;
        public String label;
    }
}
