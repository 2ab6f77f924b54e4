/*
 * Wraps two digest helpers, BlockDigest and DigestTransform, behind static calls. Each call
 * creates a fresh helper, feeds it the input once, and returns either the raw digest bytes through
 * an out parameter or the helper's string form of the digest, so nothing is kept between calls.
 */
using System.Text;

namespace App.Core
{
	public class HashUtility
	{
		public HashUtility()
		{
		}
		
		public static void ComputeMd5(out byte[] digest,
			                          byte[] input, 
			                          int inputLen)
		{
		    BlockDigest hash = new BlockDigest();
		    hash.Update(input, inputLen);
		    digest = hash.GetDigest();
		}
		
		public static void ComputeAltChecksum(out byte[] digest,
			                                  byte[] input, 
			                                  int inputLen)
		{
			DigestTransform hash = new DigestTransform();
		    hash.Update(input, inputLen);
		    digest = hash.GetDigest();
		}
		
		public static string Md5OfString(string input)
		{
			string output = string.Empty;			
            BlockDigest hash = new BlockDigest();
		    // The string is encoded as UTF-8 first, so the result depends on those bytes and not
		    // on the string's in-memory UTF-16 form.
		    hash.Update(Encoding.UTF8.GetBytes(input));
		    output = hash.GetDigestString();
			return output;
        }
		
		public static string AltChecksumOfString(string input)
		{
			string output = string.Empty;			
            DigestTransform hash = new DigestTransform();
		    hash.Update(Encoding.UTF8.GetBytes(input));
		    output = hash.GetDigestString();
			return output;
        }
	}
}
