/*
 * Holds an avatar's appearance, one value per CustomAvatar.FeatureId, and serializes it with
 * protobuf-net. GetFeature and SetFeature map each id to its field. The XML constructor, CopyFrom
 * and ToString all loop over the ids from Dress up to COUNT and go through those two methods, so a
 * new feature needs a field and a case in both switches, plus a ProtoMember tag if it is to be
 * saved. Unity colors are not proto members, so serialization callbacks convert them to float
 * arrays and back. UpdateLeaderStatus derives the jersey value from world leader data.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;
using Achievements2;
using Achievements3;
using Magic.Game.Common.Profile;
using UnityEngine;

namespace Avatars
{
	[ProtoContract]
	public class AvatarData : PhysicsData
	{
		[ProtoMember(4)]
		public int dressId;
		
		/// <summary>
		/// Not proto members: the two colors are carried by dressColor1Values and
		/// dressColor2Values, which are filled just before serializing and read back just after
		/// deserializing.
		/// </summary>
		public Color dressColor1;
		
		public Color dressColor2;
		
		[ProtoMember(6)]
		public int playerModel;
		
		[ProtoMember(5)]
		public int ski;
		
		/// <summary>
		/// Non-null only around serialization, since the callbacks below create and clear them;
		/// they hold r, g and b only, so alpha is never stored.
		/// </summary>
		[ProtoMember(2)]
		private float[] dressColor1Values;
		
		[ProtoMember(3)]
		private float[] dressColor2Values;
		
		[ProtoMember(7)]
		public int helmet;
		
		[ProtoMember(8)]
		public int gloves;
		
		[ProtoMember(9)]
		public int startingNumber;
		
		[ProtoMember(10)]
		public int boots;
		
		[ProtoMember(11)]
		public int bindings;
		
		[ProtoMember(12)]
		public int skinTone;
		
		[ProtoMember(13)]
		public int jersey;
		
		[ProtoMember(14)]
		public int skiDesign;
		
		/// <summary>
		/// flag has no ProtoMember tag, so protobuf serialization does not carry it; it is still
		/// read from XML, copied and printed through the feature methods.
		/// </summary>
		public int flag;
		
		public AvatarData()
		{
		}
		
		/// <summary>
		/// Each FeatureId from Dress up to COUNT is looked up under its enum name; a missing key
		/// leaves that field at its default.
		/// </summary>
		public AvatarData(XmlDictionary < String > values) : base()
		{
			for (CustomAvatar.FeatureId keyName = CustomAvatar.FeatureId.Dress; keyName < CustomAvatar.FeatureId.COUNT; keyName = keyName + 1)
			{
				String s;
				switch (keyName)
				{
					case CustomAvatar.FeatureId.DressColor1:
					case CustomAvatar.FeatureId.DressColor2:
						// Color parse failures (FormatException or OverflowException) are
						// swallowed, leaving the color unset instead of failing the whole avatar.
						if (values.TryGetValue(keyName.ToString(), out s))
						{
							try
							{
								this.SetFeature(keyName, XmlProfile.ColorFromString(s));
							}
							catch (FormatException)
							{
							}
							catch (OverflowException)
							{
							}

						}
						
						break;

					default:
						if (values.TryGetValue(keyName.ToString(), out s))
						{
							int num;
							// TryParse's result is ignored: a failed parse leaves num at 0 and 0
							// is stored, e.g. Helmet="abc" gives helmet 0.
							Int32.TryParse(s, out num);
							this.SetFeature(keyName, num);
						}

						break;
				}
			}
		}
		
		public AvatarData(AvatarData other) : base()
		{
			this.CopyFrom(other);
		}
		
		/// <summary>
		/// Copies every feature through GetFeature and SetFeature, so an id missing from either
		/// switch throws NotImplementedException here; Color is a struct, so colors are copied by
		/// value.
		/// </summary>
		public void CopyFrom(AvatarData other)
		{
			for (CustomAvatar.FeatureId f = CustomAvatar.FeatureId.Dress; f < CustomAvatar.FeatureId.COUNT; f = f + 1)
			{
				this.SetFeature(f, other.GetFeature(f));
			}
		}
		
		[OnDeserialized]
		private void OnDeserializedColors()
		{
			// Needs both arrays to hold at least three entries; Color(r, g, b) sets alpha to 1, so
			// any alpha the colors had before saving is lost. The arrays are dropped afterwards.
			dressColor1 = new Color(dressColor1Values[0], dressColor1Values[1], dressColor1Values[2]);
			dressColor2 = new Color(dressColor2Values[0], dressColor2Values[1], dressColor2Values[2]);
			dressColor2Values = null;
			dressColor1Values = null;
		}
		
		[OnSerialized]
		private void OnSerializedColors()
		{
			// Drops the temporary arrays once written so they are not kept between serializations.
			dressColor1Values = null;
			dressColor2Values = null;
		}
		
		[OnSerializing]
		private void OnSerializingColors()
		{
			// Fresh arrays are built on every serialization from the current colors.
			dressColor1Values = new float[3];
			dressColor2Values = new float[3];
			dressColor1Values[0] = dressColor1.r;
			dressColor1Values[1] = dressColor1.g;
			dressColor1Values[2] = dressColor1.b;
			dressColor2Values[0] = dressColor2.r;
			dressColor2Values[1] = dressColor2.g;
			dressColor2Values[2] = dressColor2.b;
		}
		
		/// <summary>
		/// Sets jersey from world leader data and returns true only when that changes it. With no
		/// StateWorldLeaders passed it uses the one from State; with no red leader data the state
		/// stays None, which resets jersey to 0.
		/// </summary>
		public bool UpdateLeaderStatus(String playerName, StateWorldLeaders worldLeaders = null)
		{
			if (worldLeaders == null)
			{
				worldLeaders = State.Get<StateWorldLeaders>();
			}
			AvatarData.LeaderState state = AvatarData.LeaderState.None;
			if (worldLeaders != null && worldLeaders.RedLeaderData != null)
			{
				// A red leader with a null name returns false at once, leaving jersey unchanged
				// even if it holds a leader state.
				if (worldLeaders.RedLeaderData.Name == null)
				{
					return false;
				}
				bool isRedLeader = worldLeaders.RedLeaderData.Name.Equals(playerName, StringComparison.CurrentCultureIgnoreCase);
				if (isRedLeader)
				{
					state = AvatarData.LeaderState.Red;
				}
				// Yellow is checked after red and overrides it, so a player in both gets Yellow;
				// names are compared case-insensitively.
				if (worldLeaders.YellowLeadersData != null && worldLeaders.YellowLeadersData.Count > 0)
				{
					GetWorldCupLeadersCommand.WorldCupLeader leader = worldLeaders.YellowLeadersData.FirstOrDefault((GetWorldCupLeadersCommand.WorldCupLeader entry) => entry.Name.Equals(playerName, StringComparison.CurrentCultureIgnoreCase));
					if (leader != null)
					{
						state = AvatarData.LeaderState.Yellow;
					}
				}
			}
			// Comparing before assigning lets the return value tell callers whether the jersey
			// changed.
			if (this.jersey != (int)state)
			{
				this.jersey = (int)state;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Returns the field boxed: Color for the two dress colors, int for all others. An id
		/// outside the switch, such as COUNT, throws NotImplementedException.
		/// </summary>
		public object GetFeature(CustomAvatar.FeatureId id)
		{
			switch (id)
			{
				case CustomAvatar.FeatureId.Bindings:
					return this.bindings;
				
				case CustomAvatar.FeatureId.Boots:
					return this.boots;
				
				case CustomAvatar.FeatureId.Dress:
					return this.dressId;
				
				case CustomAvatar.FeatureId.DressColor1:
					return this.dressColor1;
				
				case CustomAvatar.FeatureId.DressColor2:
					return this.dressColor2;
				
				case CustomAvatar.FeatureId.Gloves:
					return this.gloves;
				
				case CustomAvatar.FeatureId.Helmet:
					return this.helmet;
				
				case CustomAvatar.FeatureId.Jersey:
					return this.jersey;
				
				case CustomAvatar.FeatureId.PlayerModel:
					return this.playerModel;
				
				case CustomAvatar.FeatureId.Ski:
					return this.ski;
				
				case CustomAvatar.FeatureId.SkinTone:
					return this.skinTone;
				
				case CustomAvatar.FeatureId.StartingNumber:
					return this.startingNumber;
				
				case CustomAvatar.FeatureId.Flag:
					return this.flag;
				
				case CustomAvatar.FeatureId.SkiDesign:
					return this.skiDesign;
				}
			throw new NotImplementedException("get " + id.ToString() + " is not handled");
		}
		
		/// <summary>
		/// Stores value only when its boxed type matches exactly: Color for the two dress colors,
		/// int for the rest. A boxed long, for example, fails the test and reaches the
		/// FormatException after the switch; an unknown id throws NotImplementedException.
		/// </summary>
		public void SetFeature(CustomAvatar.FeatureId id, object value)
		{
			switch (id)
			{

				case CustomAvatar.FeatureId.Bindings:
					
					if (value is Int32)
					{
						this.bindings = (Int32)value;
						
						return;
					}
					
					break;

				case CustomAvatar.FeatureId.Boots:
					
					if (value is Int32)
					{
						this.boots = (Int32)value;
						
						return;
					}
					
					break;

				case CustomAvatar.FeatureId.Dress:
					
					if (value is Int32)
					{
						this.dressId = (Int32)value;
						
						return;
					}
					
					break;

				case CustomAvatar.FeatureId.DressColor1:
					
					if (value is Color)
					{
						this.dressColor1 = (Color)value;
						
						return;
					}
					
					break;

				case CustomAvatar.FeatureId.DressColor2:
					
					if (value is Color)
					{
						this.dressColor2 = (Color)value;
						
						return;
					}
					
					break;

				case CustomAvatar.FeatureId.Gloves:
					
					if (value is Int32)
					{
						this.gloves = (Int32)value;
						
						return;
					}
					
					break;

				case CustomAvatar.FeatureId.Helmet:
					
					if (value is Int32)
					{
						this.helmet = (Int32)value;
						
						return;
					}
					
					break;

				case CustomAvatar.FeatureId.Jersey:
					
					if (value is Int32)
					{
						this.jersey = (Int32)value;
						
						return;
					}
					
					break;

				case CustomAvatar.FeatureId.PlayerModel:
					
					if (value is Int32)
					{
						this.playerModel = (Int32)value;
						
						return;
					}
					
					break;

				case CustomAvatar.FeatureId.Ski:
					
					if (value is Int32)
					{
						this.ski = (Int32)value;
						
						return;
					}
					
					break;

				case CustomAvatar.FeatureId.SkinTone:
					
					if (value is Int32)
					{
						this.skinTone = (Int32)value;
						
						return;
					}
					
					break;

				case CustomAvatar.FeatureId.StartingNumber:
					
					if (value is Int32)
					{
						this.startingNumber = (Int32)value;
						
						return;
					}
					
					break;

				case CustomAvatar.FeatureId.Flag:
					
					if (value is Int32)
					{
						this.flag = (Int32)value;
						
						return;
					}
					
					break;

				case CustomAvatar.FeatureId.SkiDesign:
					
					if (value is Int32)
					{
						this.skiDesign = (Int32)value;
						
						return;
					}
					
					break;

				default:
					throw new NotImplementedException("set " + id.ToString() + " is not handled");
				}
			
			throw new FormatException((id.ToString() + " does not handle ") + value.GetType());
		}
		
		/// <summary>
		/// Builds Name=value| pairs for every feature in enum order and keeps the trailing
		/// separator, e.g. a string starting "Dress=3|".
		/// </summary>
		public override String ToString()
		{
			String text = string.Empty;
			for (CustomAvatar.FeatureId i = CustomAvatar.FeatureId.Dress; i < CustomAvatar.FeatureId.COUNT; i = i + 1)
			{
				String text2 = text;
				text = text2 + i.ToString() + "=" + this.GetFeature(i) + "|";
			}
			return text;
		}
		
		/// <summary>
		/// The values UpdateLeaderStatus stores in jersey: None 0, Red 1, Yellow 2.
		/// </summary>
		public enum LeaderState
		{
			None,
			Red,
			Yellow
		}

		public enum ToggleState
		{
			Off,
			On
		}
	}
}
