/*
 * Stamps a skier's starting number, clamped to 1–99, onto the Target texture by drawing digit
 * textures over a Base image through a TextureBlender. Changing Number or raising IsDirty marks
 * the texture stale, and Refresh redraws only when stale and then clears the flag. Refresh indexes
 * Digits by digit value, and EnsureDigits pads that list to ten slots.
 */
using System;
using System.Collections.Generic;
using Avatars;
using Results;
using UnityEngine;

namespace CustomAvatar
{
	[Serializable]
	[ObfuscatorSkipTypeName]
	[ObfuscatorSkipFields]
	public sealed class Vector2i
	{
		public int x;

		public int y;
	}

	[ObfuscatorSkipMonoBehaviour]
	public class SkierStartingNumber : MonoBehaviour
	{
		public const int MIN = 1;

		public const int MAX = 99;

		public List<Texture2D> Digits;

		public Texture2D Base;

		[HideInInspector, SerializeField]
		private int _number = 1;

		public Vector2i OneDigitSpot;

		public Vector2i TwoDigitSpot0;

		public Vector2i TwoDigitSpot1;

		public Texture2D Target;

		public TextureBlender.BlendMode BlendMode;

		private TextureBlender _hook;

		private bool _isDirty = true;

		public int Number
		{
			get
			{
				return this._number;
			}
			set
			{
				// Out-of-range values are pulled in, so 0 becomes 1 and 150 becomes 99. An
				// unchanged value leaves the dirty flag as it is.
				value = Mathf.Clamp(value, 1, 99);
				if (this._number != value)
				{
					this._number = value;
					this._isDirty = true;
				}
			}
		}

		public bool IsDirty
		{
			get
			{
				return this._isDirty;
			}
			set
			{
				// Or-ing means this setter can only raise the flag; only Refresh lowers it.
				this._isDirty = (this._isDirty || value);
			}
		}

		public void Refresh()
		{
			if (!this._isDirty)
			{
				return;
			}
			if (this._hook == null)
			{
				// The blender is built once, from the Target current at that moment, so a later
				// change to Target does not rebuild it.
				this._hook = new TextureBlender(this.Target);
			}
			this._hook.Start(this.Base);
			if (this.Number < 10)
			{
				this.draw(this.Number, this.OneDigitSpot.x, this.OneDigitSpot.y);
			}
			else
			{
				// For example, 42 draws Digits[4] at TwoDigitSpot0 and Digits[2] at TwoDigitSpot1,
				// while 7 takes the branch above and draws Digits[7] at OneDigitSpot.
				this.draw(this.Number / 10, this.TwoDigitSpot0.x, this.TwoDigitSpot0.y);
				this.draw(this.Number % 10, this.TwoDigitSpot1.x, this.TwoDigitSpot1.y);
			}
			this._hook.Commit(false);
			this._isDirty = false;
		}

		public void EnsureDigits()
		{
			if (this.Digits == null)
			{
				this.Digits = new List<Texture2D>(10);
			}
			while (this.Digits.Count < 10)
			{
				this.Digits.Add(null);
			}
		}

		private void draw(int digit, int offsetX, int offsetY)
		{
			this._hook.DrawPatch(this.Digits[digit], offsetX, offsetY, this.BlendMode);
		}

		public void ApplyState(AvatarData data)
		{
			this.Number = data.startingNumber;
		}
	}
}
