using System.Xml.Serialization;
using ProtoBuf;

/// <summary>A hint of the user interface that was shown (the options and the debug menu reset the list).</summary>
[ProtoContract]
[XmlType("UiHint")]
public class UiHintPair
{
}
