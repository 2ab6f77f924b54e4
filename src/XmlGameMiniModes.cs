/*
 * Config section for the arcade and time attack mini modes. It holds per-track lists of arcade
 * items and of time-attack bonus times, plus one penalty factor.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;
using UnityEngine;
using Magic.Game.Common.User;

[ProtoContract(Name = "j")]
[XmlType("GameMiniModes")]
public class XmlGameMiniModes : XmlSection
{
	[ProtoContract]
	public class ArcadeInfo
	{
		/// <summary>
		/// The track name is written as an attribute, and the items are written as child elements.
		/// </summary>
		[XmlAttribute]
		[ProtoMember(2)]
		public string TrackName;
		
		[ProtoMember(1)]
		public List<ArcadeItem> ArcadeItems = new List<ArcadeItem>();
	}

	/// <summary>
	/// Arcade and TimeAttack have no initializer, so they stay null when the source has no such
	/// data.
	/// </summary>
	[ProtoMember(1)]
	public List<ArcadeInfo> Arcade;

	[ProtoContract]
	public class ArcadeItem
	{
		[ProtoMember(1)]
		[XmlAttribute]
		public float Dist;
		
		[XmlAttribute]
		[ProtoMember(2)]
		public int MysteryType;
		
		[XmlAttribute]
		[ProtoMember(3)]
		public float Offset;
		
		[XmlAttribute]
		[ProtoMember(4)]
		public float Oscillate;

		[XmlAttribute]
		[ProtoMember(5)]
		public int Type;
	}

	[ProtoContract]
	public class TimeAttackInfo
	{
		[XmlAttribute]
		[ProtoMember(2)]
		public string TrackName;

		[ProtoMember(1)]
		public List<TimeAttackItem> TimeAttackItems = new List<TimeAttackItem>();
	}
	
	[ProtoMember(2)]
	public List<TimeAttackInfo> TimeAttack;
	
	[ProtoContract]
	public class TimeAttackItem
	{
		[ProtoMember(1)]
		[XmlAttribute]
		public float BonusTime;
	}
	
	/// <summary>
	/// The penalty factor has no XmlAttribute, so in XML it is a child element.
	/// </summary>
	[ProtoMember(3)]
	public float TimeAttackPenaltyFactor;
}
