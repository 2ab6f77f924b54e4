namespace App.Configuration
{
	/// <summary>Checksums that the server recomputes to see that a request's values were not changed on the way.</summary>
	public static class HashUtil
	{
		/// <summary>The checksum of the achievements sent with a race (SendAchievementsRequest's "ahash"): the alt
		/// checksum (hex) of the credit followed by the achievements list.</summary>
		public static string ComputeHash(int credit, string values)
		{
			// The credit is written as decimal text in front of the list, so credit 5 with "ab"
			// checksums "5ab".
			return App.Core.HashUtility.AltChecksumOfString(credit + values);
		}
	}
}
