/*
 * Turns touches and key presses into one-frame replay speed requests. The touch band is split at
 * the screen's horizontal midpoint into a slower zone on the left and a faster zone on the right.
 * FasterPressed or SlowerPressed is raised for the frame in which a key goes down or a mouse press
 * lands in one of these zones.
 */
using System;
using System.Linq;

using App.Core;

using UnityEngine;

namespace RaceControls
{
	public class ReplaySpeedInput : TouchInputBase
	{
		public TouchZone FasterZone;
		public TouchZone SlowerZone;

		public bool FasterPressed = false;
		public bool SlowerPressed = false;

		public ReplaySpeedInput(string p_name)
			: base (p_name)
		{
			SlowerZone = new TouchZone("Slower", new Rect(0, 0, Screen.width * 0.5f, touchBandHeight));
			FasterZone = new TouchZone("Faster", new Rect(Screen.width * 0.5f, 0, Screen.width, touchBandHeight));
		}

		protected override void ReleaseTouch(int p_id)
		{
			base.ReleaseTouch(p_id);

			SlowerZone.TryRelease(p_id);
			FasterZone.TryRelease(p_id);
		}

		protected override void ProcessKeyboardInput()
		{
			base.ProcessKeyboardInput();

			// Both flags are cleared on every call, so each stays true only for the frame its key
			// went down. If both keys go down in the same frame, plus wins.
			FasterPressed = false;
			SlowerPressed = false;
			
			if (Input.GetKeyDown(KeyCode.Plus) || Input.GetKeyDown(KeyCode.KeypadPlus))
			{
				FasterPressed = true;
			} else if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus))
			{
				SlowerPressed = true;
			}
		}

		protected override void ProcessTouch(Touch p_touch)
		{
			base.ProcessTouch(p_touch);

			SlowerZone.OnTouch(p_touch);
			FasterZone.OnTouch(p_touch);

			// Clearing again after the zones update means only a mouse press in this frame can set
			// a flag here. The slower zone is checked first.
			SlowerPressed = FasterPressed = false;
			
			if(Input.GetMouseButtonDown(0))
			{
				if (SlowerZone.bounds.Contains(RootNode.MousePosition))
				{
					SlowerPressed = true;
				} else if (FasterZone.bounds.Contains(RootNode.MousePosition))
				{
					FasterPressed = true;
				}
			}
		}
	}
}
