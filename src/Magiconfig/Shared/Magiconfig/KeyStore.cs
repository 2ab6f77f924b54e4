/*
 * Static holder of a public key string and a HasKey flag that stays false.
 */
namespace App.Configuration
{
	public class KeyStore
	{
		public static readonly bool HasKey;

		public static readonly string PublicKey = "YOUR_LICENSE_PUBLIC_KEY";
	}
}
