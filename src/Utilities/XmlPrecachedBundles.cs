using System.Collections.Generic;
using System.Xml.Serialization;

namespace Utilities
{
	/// <summary>The asset bundles and scenes that a build ships precached (AssetBundleManager.PrecachedBundles).</summary>
	[XmlType("PrecachedBundles")]
	public class XmlPrecachedBundles
	{
		/// <summary>
		/// Written as an array of &lt;Bundle&gt; elements. The list starts empty, so XML without
		/// the array reads as an empty list rather than null.
		/// </summary>
		[XmlArray]
		[XmlArrayItem("Bundle")]
		public List<string> AssetBundles = new List<string>();

		[XmlArray]
		[XmlArrayItem("Scene")]
		public List<XmlAppSceneImport> Scenes = new List<XmlAppSceneImport>();
	}
}
