/*
 * Fetches group information with the getgroup command and parses the reply into a group id and a
 * list of group entries. The one-argument constructor records the WEB type but sends no type
 * parameter, while the two-argument one records and sends the chosen type. ParseResponse reads the
 * first output's leading integer into GroupId and turns each token of the second output into a
 * GroupEntry. It fails the whole parse on the first entry that cannot be read.
 */
using System;
using System.Collections.Generic;
using App.Configuration;
using UnityEngine;

namespace Achievements2
{
	/// <summary>
	/// Contains the given group information if any
	/// </summary>
	public class GetGroupCommand : Networking.ClientCommand
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Achievements2.GetGroupCommand"/> class.
		/// </summary>
		/// <param name="state">State.</param>
		public GetGroupCommand(State state) : base(state, "getgroup")
		{
			this.groupType = GetGroupCommand.GroupType.WEB;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Achievements2.GetGroupCommand"/> class.
		/// </summary>
		/// <param name="state">The state the command was issued.</param>
		/// <param name="groupType">type the group types wanted</param>
		public GetGroupCommand(State state, GetGroupCommand.GroupType groupType) : base(state, "getgroup")
		{
			this.groupType = groupType;
			this.AddParameter("type", (int)groupType);
		}
		#region properties - start
		public GetGroupCommand.GroupType GetGroupType()
		{
			return this.groupType;
		}
		#endregion properties - start
		#region logic - start
		public override bool ParseResponse()
		{
			if (!this.HasError())
			{
				int receivedOutParams = this.GetResponseCount();
				
				// Further details
				if (receivedOutParams > 0)
				{
					string support;

					this.GetResponseAt(0, out support);
					// An empty or missing first output leaves GroupId at its initial -1.
					if (!string.IsNullOrEmpty(support))
					{
						ValueReader reader = new ValueReader(ref support);
						this.GroupId = reader.NextInt();
					}
				}
				
				// Group details
				if (receivedOutParams > 1)
				{
					string groupNames;
					this.GetResponseAt(1, out groupNames);

					ValueReader reader = new ValueReader(ref groupNames);
                    while (reader.HasMore())
					{
						string groupName = reader.NextToken();
                        GetGroupCommand.GroupEntry eventStates = new GetGroupCommand.GroupEntry();
						bool success = eventStates.Parse(groupName);
						
						if (success == false)
						{
							return false;
						}

                        Members.Add(eventStates);
                    }
				}
				
				return true;
			}
			
			return false;
		}
		#endregion logic - end
		public enum GroupType
		{
			WEB,
			PRIVATE,
			Facebook
		}
		public class GroupEntry
		{
			public GroupEntry()
			{
			}

			/// <summary>
			/// Reads (key,tag,name,role). A leading bracket causes the first and last characters to
			/// be dropped. Fewer than four comma-separated fields returns false. The name is
			/// Base64-encoded UTF-8, and the Base64 alphabet has no commas, so the encoded name
			/// cannot shift the fields. The tag is used as it stands.
			/// </summary>
			public bool Parse(string str)
			{
                if(str[0]=='(' && str.Length >=2) //remove the brackets
                    str = str.Substring(1, str.Length - 2);
                string[] strArray = str.Split(',');
                if (strArray.Length >= 4)
                {
                    this.Key = Convert.ToInt32(strArray[0]);
                    this.Tag = strArray[1];
                    byte[] bytes = System.Convert.FromBase64String(strArray[2]);
                    this.Name = System.Text.Encoding.UTF8.GetString(bytes);
                    this.Role = (GetGroupMembershipsCommand.GroupRole)Convert.ToInt32(strArray[3]);
                    return true;
                }
                return false;
			}
			public string Name;
			public string Tag;
			public int Key;
			/// <summary>
			/// None (-1) remains when Parse fails or is never called.
			/// </summary>
			public GetGroupMembershipsCommand.GroupRole Role = GetGroupMembershipsCommand.GroupRole.None;
		}
		private GetGroupCommand.GroupType groupType;
		public int GroupId = -1;
		public List<GetGroupCommand.GroupEntry> Members = new  List<GetGroupCommand.GroupEntry>();
	}
}
