using System.Xml.Serialization;
using ProtoBuf;

namespace Magic.Game.Common.User
{
	/// <summary>A local push message that the plug-in was asked to show later: kept in the user config so that it can be cancelled
	/// under the same request code (PushMessageAndroidManager).</summary>
	[ProtoContract]
	public class ScheduledNotification
	{
		[ProtoMember(1)]
		[XmlAttribute]
		public string Id = string.Empty;

		[ProtoMember(2)]
		[XmlAttribute]
		public int RequestCode;

		[ProtoMember(3)]
		[XmlAttribute]
		public string Ticker = string.Empty;

		[ProtoMember(4)]
		[XmlAttribute]
		public string Title = string.Empty;

		[ProtoMember(5)]
		[XmlAttribute]
		public string Text = string.Empty;

		/// <summary>
		/// For the XML and protobuf serializers. The fields keep their empty-string defaults.
		/// </summary>
		public ScheduledNotification()
		{
		}

		public ScheduledNotification(string id, int requestCode, string ticker, string title, string text)
		{
			Id = id;
			RequestCode = requestCode;
			SetTranslations(ticker, title, text);
		}

		/// <summary>
		/// Null values are stored as given. Only the field defaults are empty strings.
		/// </summary>
		public void SetTranslations(string ticker, string title, string text)
		{
			Ticker = ticker;
			Title = title;
			Text = text;
		}

		/// <summary>Ticker, title and text, in the order the plug-in's commands take them.</summary>
		public string[] GetTranslations()
		{
			return new string[] { Ticker, Title, Text };
		}
	}
}
