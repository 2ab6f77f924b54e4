/*
 * Config section holding item entries, which are looked up by id and location.
 */
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract(Name = "z")]
[XmlType("XmlAppSectionIgaAds")]
public class XmlAppSectionIgaAds : XmlSection
{
    [ProtoMember(1)]
    [XmlArray]
    public XmlIgaItem[] IgaItems;

    /// <summary>
    /// Returns the first item matching both keys, or null when nothing matches or the array is
    /// null.
    /// </summary>
    public XmlIgaItem GetIgaItem(string id, int locationId)
    {
        return IgaItems != null ? IgaItems.FirstOrDefault((XmlIgaItem item) => item.Id.Equals(id) && item.LocationId == locationId) : null;
    }
}
