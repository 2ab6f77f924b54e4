/*
 * Holds five ForceTable presets built from race settings, and picks one by weather or blends two
 * along a 0–1 position. BuildPalettes must run first, because until then every entry of palettes
 * is null. It turns three settings percentages into factors and passes each through the same
 * CreatePalette mix with its own preset numbers. Afterwards every preset gets a shared offset from
 * settings.Variant.
 */
namespace Skiing {
	public class SkyPalette {
		private ForceTable[] palettes = new ForceTable[5];

		/// <summary>
		/// Sun and any weather not listed use palettes[2], snow palettes[3] and ice palettes[1];
		/// palettes[0] and palettes[4] are only reached through SampleGradient.
		/// </summary>
		public ForceTable GetWeatherState(Magic.Game.Common.User.Weather weather) {
			switch (weather) {
				case Magic.Game.Common.User.Weather.SUN: {
					return palettes[2];
				}

				case Magic.Game.Common.User.Weather.SNOW: {
					return palettes[3];
				}

				case Magic.Game.Common.User.Weather.ICE: {
					return palettes[1];
				}

				default: {
					return palettes[2];
				}
			}
		}

		/// <summary>
		/// The position is scaled to 0–255 and split into four bands of 64, each passing a pair of
		/// neighbouring presets to result.A; for 0.5, level is 127 and the call gets palettes[2],
		/// palettes[1] and 63/64.
		/// </summary>
		public ForceTable SampleGradient(float position) {
			int level = (int)(position * 255);
			ForceTable result = new ForceTable();

			if (level < 64) {
				result.A(palettes[1], palettes[0], level / 64F);
			} else if (level < 128) {
				result.A(palettes[2], palettes[1], (level - 64) / 64F);
			} else if (level < 192) {
				result.A(palettes[3], palettes[2], (level - 128) / 64F);
			} else {
				// The last band divides by 63, so position 1 gives level 255 and a factor of
				// exactly 1.
				result.A(palettes[4], palettes[3], (level - 192) / 63F);
			}

			return result;
		}

		/// <summary>
		/// Each percentage becomes a factor by dividing by 100. Scale divides the second-factor
		/// inputs of presets 0 to 2 only, while presets 3 and 4 ignore it.
		/// </summary>
		public void BuildPalettes(RaceControls.SkiSettings settings, bool normalMode, float scale = 1F) {
			float divisor = scale;
			float thirdFactor = settings.ThirdValue / 100F;
			float firstFactor = settings.FirstValue / 100F;
			float secondFactor = settings.SecondValue / 100F;

			// Outside normal mode only the first factor changes: it is doubled, so 40 percent
			// gives 0.8.
			if (!normalMode) {
				thirdFactor = settings.ThirdValue / 100F;
				firstFactor = settings.FirstValue / 100F * 2;
				secondFactor = settings.SecondValue / 100F;
			}

			// type=0
			palettes[0] = this.CreatePalette(thirdFactor, firstFactor, secondFactor, 0.65F, 0.013F, 0F, 1.1F, 28F, 160F, 37F, 220F, 150F, 230F, 0.7F, 0.15F / divisor, 1.5F / divisor, 0.25F / divisor, 2.1F / divisor, 0.05F / divisor, 2.1F / divisor, 0.05F / divisor, 0.3F / divisor, 0F / divisor, 0.6F / divisor, 0F / divisor, 0.75F / divisor);
			// type=1
			palettes[1] = this.CreatePalette(thirdFactor, firstFactor, secondFactor, 0.65F, 0.013F, 0F, 1.1F, 28F, 160F, 37F, 220F, 150F, 230F, 0.7F, 0.3F / divisor, 3F / divisor, 0.5F / divisor, 4.2F / divisor, 0.1F / divisor, 4.2F / divisor, 0.1F / divisor, 0.6F / divisor, 0F / divisor, 1.8F / divisor, 0F / divisor, 1.5F / divisor);
			// type=2
			palettes[2] = this.CreatePalette(thirdFactor, firstFactor, secondFactor, 0.5F, 0.015F, 0F, 1.1F, 28F, 160F, 37F, 220F, 150F, 230F, 0.5F, 1F / divisor, 4F / divisor, 3.1F / divisor, 6.2F / divisor, 1.5F / divisor, 5F / divisor, 0.2F / divisor, 0.6F / divisor, 0.2F / divisor, 1.8F / divisor, 0.2F / divisor, 1.5F / divisor);
			// type=3
			palettes[3] = this.CreatePalette(thirdFactor, firstFactor, secondFactor, 1F, 0.03F, 0.002F, 0.8F, 28F, 180F, 37F, 240F, 150F, 280F, 0.4F, 0.6F, 4F, 2.1F, 6.2F, 1.5F, 5F, 0.3F, 0.6F, 0F, 1.8F, 0F, 1.5F);
			// type=4
			palettes[4] = this.CreatePalette(thirdFactor, firstFactor, secondFactor, 1F, 0.03F, 0.015F, 0.8F, 28F, 180F, 37F, 240F, 150F, 280F, 0.4F, 0.6F, 4F, 2.1F, 6.2F, 1.5F, 5F, 0.3F, 0.6F, 0F, 1.8F, 0F, 1.5F);

			// Variant is applied after all presets are built: Variant 50 adds 0.05 to every
			// preset's Lz.
			foreach (ForceTable palette in palettes) {
				palette.Lz += 0.1F * settings.Variant / 100F;
			}
		}

		/// <summary>
		/// Each factor first goes through MathUtil.c with its own shape value, and the result f is
		/// used to mix the low and high inputs.
		/// </summary>
		private ForceTable CreatePalette(float thirdFactor, float firstFactor, float secondFactor, float thirdShape, float baseScale, float baseOffset, float firstShape, float firstLow0, float firstHigh0, float firstLow1, float firstHigh1, float firstLow2, float firstHigh2, float secondShape, float secondLowA0, float secondHighA0, float secondLowA1, float secondHighA1, float secondLowA2, float secondHighA2, float secondLowB0, float secondHighB0, float secondLowB1, float secondHighB1, float secondLowB2, float secondHighB2) {
			ForceTable palette = new ForceTable();

			thirdFactor = Achievements.MathUtil.c(thirdFactor, thirdShape);
			// Lz does not use a high value: it is baseScale times (1 - f) plus baseOffset.
			palette.Lz = (1F - thirdFactor) * baseScale + baseOffset;

			firstFactor = Achievements.MathUtil.c(firstFactor, firstShape);
			// Each entry is (1 - f)·low + f·high; for f = 0.25, low 28 and high 160 give 21 + 40 =
			// 61.
			palette.LZ[0] = (1F - firstFactor) * firstLow0 + firstFactor * firstHigh0;
			palette.LZ[1] = (1F - firstFactor) * firstLow1 + firstFactor * firstHigh1;
			palette.LZ[2] = (1F - firstFactor) * firstLow2 + firstFactor * firstHigh2;

			secondFactor = Achievements.MathUtil.c(secondFactor, secondShape);
			palette.la[0] = (1F - secondFactor) * secondLowA0 + secondFactor * secondHighA0;
			palette.la[1] = (1F - secondFactor) * secondLowA1 + secondFactor * secondHighA1;
			palette.la[2] = (1F - secondFactor) * secondLowA2 + secondFactor * secondHighA2;

			// lA uses the same second factor as la, so both sets change together.
			palette.lA[0] = (1F - secondFactor) * secondLowB0 + secondFactor * secondHighB0;
			palette.lA[1] = (1F - secondFactor) * secondLowB1 + secondFactor * secondHighB1;
			palette.lA[2] = (1F - secondFactor) * secondLowB2 + secondFactor * secondHighB2;

			return palette;
		}
	}
}
