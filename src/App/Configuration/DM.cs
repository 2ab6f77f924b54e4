namespace App.Configuration
{
	/// <summary>The build stage at which a preprocessor script or file mapping applies.</summary>
	public enum DM
	{
		/// <summary>
		/// The only member, so its value is 0, the enum's default.
		/// </summary>
		ABSOLUTE
	}
}
