using System.Xml.Serialization;
using ProtoBuf;

namespace Magic.Game.Common.User
{
	/// <summary>The user's rate-app prompt: whether it may still show, how often it was postponed, and the app
	/// starts, best times and first start time counted since (RateAppManager).</summary>
	[ProtoContract]
	public class XmlRateDialog
	{
		/// <summary>
		/// IsRequired always writes the flag. Without it a stored false would load back as the
		/// initializer's true.
		/// </summary>
		[ProtoMember(1, IsRequired = true)]
		[XmlAttribute]
		public bool Enabled = true;

		[ProtoMember(2)]
		[XmlAttribute]
		public int Later;

		[ProtoMember(3)]
		[XmlAttribute]
		public int AppStarts;

		[ProtoMember(4)]
		[XmlAttribute]
		public int BestTimes;

		[ProtoMember(5)]
		[XmlAttribute]
		public long TimestampTicks;
	}
}
