using System.Collections.Generic;
using ProtoBuf;

/// <summary>An archive of resource files ("par"): the file names (abe) and their bytes (abF), index for index.</summary>
[ProtoContract]
public class ProfileData
{
	[ProtoMember(1)]
	public List<string> abe = new List<string>();

	[ProtoMember(2)]
	public List<byte[]> abF = new List<byte[]>();

	/// <summary>The bytes of the named file; null when the archive does not hold it.</summary>
	public byte[] GetResource(string name)
	{
		if (abe == null || abF == null)
		{
			return null;
		}
		int index = abe.IndexOf(name);
		// Also guards against more names than data entries; with duplicate names the first one
		// wins.
		return (index >= 0 && index < abF.Count) ? abF[index] : null;
	}
}
