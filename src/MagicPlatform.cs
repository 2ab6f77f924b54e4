/// <summary>The kind of platform that the application runs as (Global.CurrentMagicPlatform).</summary>
public enum MagicPlatform
{
	/// <summary>
	/// Numbered from 0 in this order, so STANDALONE is the default value.
	/// </summary>
	STANDALONE,
	WEBPLAYER,
	MOBILE
}
