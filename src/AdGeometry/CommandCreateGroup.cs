/*
 * Creates a named group. The name is sent as Base64 of its UTF-8 bytes, so "ab" goes out as
 * "YWI=", and on success the new id is read from value "0".
 */
using App.Core;
using Networking;
using System;
using System.Text;

namespace AdGeometry
{
	public class CreateGroup : ClientCommand
	{
		public bool groupExists;

		public int groupId;

		public CreateGroup(State owner, string groupName)
			: base(owner, "creategroup")
		{
			string encodedName = Convert.ToBase64String(Encoding.UTF8.GetBytes(groupName));
			AddParameter("groupname", encodedName);
		}

		public override bool ParseResponse()
		{
			if (HasError())
			{
				Global.LogMessage("error: " + GetErrorCode());
				// An existing group counts as success: groupExists is set, the error code is reset
				// to OK so later error checks pass, and groupId is left unread.
				if (GetErrorCode() == ErrorCodes.ERROR_GROUP_EXISTS)
				{
					Global.LogMessage("set group exists");
					groupExists = true;
					SetErrorCode(ErrorCodes.ERROR_OK);
					return true;
				}
				return false;
			}
			TryGetResponse("0", out groupId);
			return true;
		}
	}
}
