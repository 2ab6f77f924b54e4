/*
 * Holds named build configurations in an array that starts empty. A config can be looked up by
 * name, and a new one can optionally be appended.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
[XmlType("BuildConfigArray")]
public class XmlBuildConfigArray
{
	[ProtoMember(1)]
	public XmlBuildConfig[] Configs = new XmlBuildConfig[0];

	/// <summary>
	/// Returns the first config whose Name equals name, or null. With createIfNotExisting, a
	/// missing name gets a new config. That config is added by copying Configs to a list and back,
	/// which replaces the Configs array.
	/// </summary>
	public XmlBuildConfig GetBuildConfig(string name, bool createIfNotExisting = false)
	{
		XmlBuildConfig xmlBuildConfig = Configs.Where((XmlBuildConfig x) => x.Name.Equals(name)).FirstOrDefault();
		if (!createIfNotExisting || xmlBuildConfig != null)
		{
			return xmlBuildConfig;
		}
		XmlBuildConfig xmlBuildConfig2 = new XmlBuildConfig
		{
			Name = name
		};
		List<XmlBuildConfig> list = Configs.ToList();
		list.Add(xmlBuildConfig2);
		Configs = list.ToArray();
		return xmlBuildConfig2;
	}
}
