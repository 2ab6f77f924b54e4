namespace App.Configuration
{
	/// <summary>The digest that a licence response is signed over (SHA-1, as the store's licensing signs it).</summary>
	public class Hasher
	{
		public byte[] ComputeHash(byte[] data)
		{
			// A fresh SHA-1 instance per call, disposed afterwards, so calls share no state.
			using (System.Security.Cryptography.SHA1 sha = System.Security.Cryptography.SHA1.Create())
			{
				return sha.ComputeHash(data);
			}
		}
	}
}
