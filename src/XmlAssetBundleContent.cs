using System.Xml.Serialization;

/// <summary>The index of an asset bundle or of a resources folder: the paths of the files that it holds.</summary>
[XmlType("AssetBundleContent")]
public class XmlAssetBundleContent
{
	/// <summary>
	/// Empty by default, so an index without names lists no files.
	/// </summary>
	[XmlArray]
	[XmlArrayItem("Name")]
	public string[] Names = new string[0];
}
