namespace Magic.Game.Common.Game
{
	/// <summary>The platforms that the game's arguments tell apart, as the platform kinds of Global.CurrentMagicPlatform():
	/// the desktop player (started by the updater, which hands it the game, edition and version hash) is the standalone platform.</summary>
	public static class ApplicationRuntimePlatform
	{
		/// <summary>
		/// An alias: a check against the Windows player tests the standalone platform kind.
		/// </summary>
		public const MagicPlatform WindowsPlayer = MagicPlatform.STANDALONE;
	}
}
