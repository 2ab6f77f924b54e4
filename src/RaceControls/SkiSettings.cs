/*
 * Holds one ski setup for a game mode, track and weather as three integer values. It loads and
 * saves that setup in the current profile's settings, keyed by mode, track and weather. When
 * stored values fail validation it falls back to a preset. Validation requires every value to be
 * non-negative and the three to sum to at most 100; each preset sums to exactly 100. Instances
 * also round-trip through protobuf bytes and base64 text.
 */
using System;
using System.IO;
using App.Configuration;
using App.Core;
using Magic.Game.Common.User;
using ProtoBuf;
using ProtoBuf.Meta;
using UnityEngine;

namespace RaceControls
{

	[ProtoContract]
	public class SkiSettings
	{

		public const int AllRoundSecondValue = 33;
		public const int AllRoundFirstValue = 33;
		public const int BeginnerFirstValue = 70;
		public const int AllRoundThirdValue = 34;
		public const int BeginnerThirdValue = 15;
		public const int BeginnerSecondValue = 15;
		public const float MinimumFirstValue = 50f;
		public const int ClassicFirstValue = 35;
		public const int ClassicSecondValue = 50;
		public const int ClassicThirdValue = 15;
		public const int ExtremeFirstValue = 25;
		public const int ExtremeSecondValue = 15;
		public const int ExtremeThirdValue = 60;
		public const int MmExtremeIceFirstValue = 25;
		public const int MmExtremeIceSecondValue = 75;
		public const int MmExtremeIceThirdValue = 0;
		/// <summary>
		/// Protobuf tag numbers, not field order, define the wire format, so changing a tag breaks
		/// data serialized earlier.
		/// </summary>
		[ProtoMember( 7 )]
		public int Variant;

		[ProtoMember( 1 )]
		public int FirstValue;

		[ProtoMember( 6 )]
		public GameMode Mode;

		[ProtoMember( 2 )]
		public int SecondValue;

		[ProtoMember( 3 )]
		public int ThirdValue;

		[ProtoMember( 4 )]
		public string Track;

		[ProtoMember( 5 )]
		public Weather Weather;

		[ObfuscatorSkipType]
        public enum Preset
		{

			BEGINNER,
			CLASSIC,
			EXTREME,
			ALLROUND,

			MM_EXTREMEICE
		}

		public SkiSettings()
		{
		}

		/// <summary>
		/// Copies all seven fields, Variant included.
		/// </summary>
		public SkiSettings(SkiSettings j) {

			Mode = j.Mode;
			Track = j.Track;
			Weather = j.Weather;

			FirstValue = j.FirstValue;
			SecondValue = j.SecondValue;
			ThirdValue = j.ThirdValue;
			Variant = j.Variant;
		}

		/// <summary>
		/// Reads the profile entry keyed by mode, track and weather joined as text, for example
		/// "70-15-15". It resets to defaults when there is no entry or the parsed values fail
		/// validation.
		/// </summary>
		public SkiSettings(GameMode j, string k, Weather l)
		{
			Mode = j;
			Track = k;
			Weather = l;

			XmlDictionary<string> m = State.Get<ProfileManager>().CurrentProfile.Settings;
			string n;
			string o = j + k + l;
			if (m.TryGetValue(o, out n)) {
				
				string[] p = n.Split(new char[] {
                    '-'
                });
				
				// With any other part count the three values keep their default of zero, which
				// still passes the limits check.
				if (p.Length == 3) {
					// A part that yields -1 fails the non-negative check in IsWithinLimits, which
					// triggers the reset below.
					FirstValue = Global.ParseIntOrDefault(p[0], -1, 10);
					SecondValue = Global.ParseIntOrDefault(p[1], -1, 10);
					ThirdValue = Global.ParseIntOrDefault(p[2], -1, 10);
				}
				
				// The instance's own mode, track and weather are passed, so only the value limits
				// can fail here.
				if (!IsValid2(Mode, Track, Weather)) {
					Global.LogCategoryMessage(LogCat.PHYSICS, "ski settings not valid, resetting to default");
					ResetToDefault();
				}
			} else {
				ResetToDefault();
			}
		}

		public bool HasMinimumFirstValue()
		{
			// The int is compared with a float threshold: Beginner's 70 passes, Classic's 35 does
			// not.
			return FirstValue >= MinimumFirstValue;
		}

		public bool Matches(SkiSettings j)
		{
			// Variant is not compared.
			return Mode == j.Mode && Track == j.Track && Weather == j.Weather && FirstValue == j.FirstValue && SecondValue == j.SecondValue && ThirdValue == j.ThirdValue;
		}

		public override string ToString()
		{
			return FirstValue + " - " + SecondValue + " - " + ThirdValue + " track = " + Track + " weather = " + Weather + " gameMode = " + Mode;
		}

		public bool IsValid2(GameMode j, string k, Weather l)
		{
			// Both checks run before returning so that each failure gets logged.
			bool m = j == Mode && k == Track && l == Weather;
			bool n = IsWithinLimits();
			if (!m) {
				Global.LogError("SkiSettings IsValid(): track is not ok", null);
				Global.LogError(string.Concat("skisettings track = ", Track, " weather = ", Weather, " gameMode = ", Mode), null);
				Global.LogError("compared to track = " + k + " weather = " + l + " gameMode = " + j, null);
			}
			if (!n) {
				Global.LogError("SkiSettings IsValid(): " + FirstValue + "-" + SecondValue + "-" + ThirdValue + " is not a valid ski", null);
			}
			return n && m;
		}

		public void ResetToDefault()
		{
			// The extreme ice minimode gets 25/75/0; every other mode gets Beginner's 70/15/15.
			if (Mode == GameMode.MINIMODE_EXTREMEICE) {
				ApplyPreset(Preset.MM_EXTREMEICE);
			} else {
				ApplyPreset(Preset.BEGINNER);
			}
		}

		public void SaveToProfile()
		{
			XmlDictionary<string> j = State.Get<ProfileManager>().CurrentProfile.Settings;
			// This key must match the one the profile constructor builds from the same three
			// values, or saved setups are never found again.
			string k = string.Concat(Mode, Track, Weather);
			string l = FirstValue + "-" + SecondValue + "-" + ThirdValue;
			j[k] = l;
			// Persists the profile so the change survives beyond the in-memory dictionary.
			State.Get<ProfileManager>().SaveConfig();
		}

		public void ApplyPreset(Preset j)
		{

			switch (j)
            {

				case Preset.ALLROUND:
					FirstValue = AllRoundFirstValue;
					SecondValue = AllRoundSecondValue;
					ThirdValue = AllRoundThirdValue;
					break;

				case Preset.BEGINNER:
					FirstValue = BeginnerFirstValue;
					SecondValue = BeginnerSecondValue;
					ThirdValue = BeginnerThirdValue;
					break;

				case Preset.CLASSIC:
					FirstValue = ClassicFirstValue;
					SecondValue = ClassicSecondValue;
					ThirdValue = ClassicThirdValue;
					break;

				case Preset.EXTREME:
					FirstValue = ExtremeFirstValue;
					SecondValue = ExtremeSecondValue;
					ThirdValue = ExtremeThirdValue;
					break;

				case Preset.MM_EXTREMEICE:
					FirstValue = MmExtremeIceFirstValue;
					SecondValue = MmExtremeIceSecondValue;
					ThirdValue = MmExtremeIceThirdValue;
					break;
			}
		}

		public int Sum()
		{
			return FirstValue + SecondValue + ThirdValue;
		}

		private bool IsWithinLimits()
		{
			bool j = FirstValue >= 0 && SecondValue >= 0 && ThirdValue >= 0 && Variant >= 0;
			// Example: 60-30-20 has no negative value but sums to 110, so it is rejected.
			return j && Sum() <= 100;
		}

		public static string Encrypt(SkiSettings j)
		{
			// Stays empty if serialization throws, and that empty string is what gets encoded.
			string k = string.Empty;

			if (j == null) {
				Global.LogError("Ski settings is null to be encrypted", null);
				return string.Empty;
			}
			
			try {
				
				using (MemoryStream l = new MemoryStream())
                {
					
				    RuntimeTypeModel.Default.Serialize(l, j);
				    // The protobuf bytes pass through UTF-8 text before base64 encoding.
				    k = System.Text.Encoding.UTF8.GetString(l.ToArray());
				}
			
			} catch (Exception m) {
				Global.LogErrorWithException("skiSettings Serialization failed", m, null);
			}
			return Global.EncodeUtf8ToBase64(k);
		}

		/// <summary>
		/// Reverses base64, XOR-decrypts from offset 0 with the fixed key, then deserializes.
		/// Returns null with a logged error for null, empty or undecodable input.
		/// </summary>
		public static SkiSettings Decrypt(string j)
		{
			SkiSettings k = null;
			if (!string.IsNullOrEmpty(j)) {
				// This call sits outside any try, so a malformed base64 string throws to the
				// caller.
				byte[] l = Convert.FromBase64String(j);

				XorCipher m = new XorCipher(new byte[]
				{
					// placeholder key
					0x00, 0x01, 0x02, 0x03
				});
				byte[] n = m.Decrypt(l, 0);

				k = Deserialize<SkiSettings>(n);
			}
			if (k == null) {
				Global.LogError("Decrypting Ski-Settings failed in RaceGameData.", null);
				return null;
			}
			return k;
		}

		/// <summary>
		/// Returns null for null input, a deserialization exception, or a result that is not a T;
		/// the latter two are logged as warnings.
		/// </summary>
		private static T Deserialize<T>(byte[] j) where T : class
		{

			if (j == null) {
				return default(T);
			}
			
			SkiSettings k;
			
			try {
				
				MemoryStream l = new MemoryStream(j);
				
				k = (SkiSettings)RuntimeTypeModel.Default.Deserialize(l, null, typeof(T));
			
			} catch (Exception m) {
				Global.LogWarning(m.Message, null);
				
				return default(T);
			}
			
			T n = k as T;
			if (n == null) {
				Global.LogWarning("CreateFromString failed.SkiSettings", null);
				return default(T);
			}
			return n;
		}
	}
}
