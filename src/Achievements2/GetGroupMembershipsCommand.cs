/*
 * Fetches group memberships with the getgroupmemberships command and parses each token of the
 * first output into a GroupMembership. A membership that fails to parse makes ParseResponse return
 * false, keeping the memberships added before it. The GroupRole enum defined here is also used for
 * the roles of GetGroupCommand's entries.
 */
using System;
using System.Collections.Generic;
using App.Configuration;

namespace Achievements2
{
	/// <summary>
	/// Contains the group memberships for a specific user.
	/// </summary>
	public class GetGroupMembershipsCommand : Networking.ClientCommand
	{
		public List<GetGroupMembershipsCommand.GroupMembership> Memberships = new List<GetGroupMembershipsCommand.GroupMembership>();

		/// <summary>
		/// Initializes a new instance of the <see cref="Achievements2.GetGroupMembershipsCommand"/> class.
		/// </summary>
		/// <param name="state">The state the command was issued.</param>
		public GetGroupMembershipsCommand(State state) : base(state, "getgroupmemberships")
		{
		}

		#region logic - start
		public override bool ParseResponse()
		{
			if (!this.HasError())
			{
				int countOutParams = this.GetResponseCount();

				// Details about the memberships
				if (countOutParams > 0)
				{
					string groupMemberships;
					this.GetResponseAt(0, out groupMemberships);
					
					ValueReader reader = new ValueReader(ref groupMemberships);
					while (reader.HasMore())
					{
						string groupMembership = reader.NextToken();
                        GetGroupMembershipsCommand.GroupMembership eventStates = new GetGroupMembershipsCommand.GroupMembership();
                        
						bool success = eventStates.Parse(groupMembership);

						if (success == false)
						{
							return false;
						}
                        
                        this.Memberships.Add(eventStates);
                    }
				}

				return true;
			}
			
			return false;
		}
		#endregion logic - end

		/// <summary>
		/// Role numbers from the server map directly onto these values; casting an integer outside
		/// -1 to 9 still succeeds and yields an unnamed value.
		/// </summary>
		public enum GroupRole
		{
			None = -1,
			Level0 = 0,
			Level1 = 1,
			Level2 = 2,
			Level3 = 3,
			Level4 = 4,
			Level5 = 5,
			Level6 = 6,
			Level7 = 7,
			Level8 = 8,
			Level9 = 9
		}

		public class GroupMembership
		{
			public GroupMembership()
			{
			}

			/// <summary>
			/// Reads (id,name,points,tag,role) and needs at least five comma-separated fields.
			/// Unlike GroupEntry, the name is used as sent rather than Base64-decoded, so a comma
			/// inside it shifts the later fields.
			/// </summary>
			public bool Parse(string str)
			{
                if(str[0]=='(' && str.Length >=2) //remove the brackets
                    str = str.Substring(1, str.Length - 2);
                string[] strArray = str.Split(',');
                if (strArray.Length >= 5)
                {
                    this.Id = Convert.ToInt32(strArray[0]);
                    this.Name = strArray[1];
                    this.Points = Convert.ToInt32(strArray[2]);
                    this.Tag = strArray[3];
                    this.Role = (GetGroupMembershipsCommand.GroupRole)Convert.ToInt32(strArray[4]);
                    return true;
                }
                return false;
			}
			public int Points;
			public string Tag;
			public int Id;
			public string Name;
			public GetGroupMembershipsCommand.GroupRole Role;
		}
	}
}
