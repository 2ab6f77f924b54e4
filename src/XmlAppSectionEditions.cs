using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;

/// <summary>The app config's editions (AppSectionEditions.xml of the AppConfig bundle): each edition's id, country,
/// languages, locations and tracks; the package's game settings name the editions it runs.</summary>
[ProtoContract, XmlType("AppSectionEditions")]
public class XmlAppSectionEditions : XmlSection
{
	[ProtoMember(1), XmlArray]
	public XmlAppEdition[] Editions = new XmlAppEdition[0];

	/// <summary>The edition of that id, or null if the config defines none.</summary>
	public XmlAppEdition GetEdition(string id)
	{
		// Exact, case-sensitive match; with duplicate ids the first edition in the array wins.
		return Editions.FirstOrDefault(edition => edition.Id == id);
	}
}
