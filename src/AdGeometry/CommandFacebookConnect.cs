/*
 * Sends a facebookconnect request with the given id and name as fbid and fbname, keeping copies of
 * both in private fields.
 */
using Networking;

namespace AdGeometry
{
	public class FacebookConnect : ClientCommand
	{
		private string facebookId;

		private string facebookName;

		public FacebookConnect(string id, string name)
			: base(null, "facebookconnect")
		{
			SetFacebookId(id);
			AddParameter("fbid", id);
			SetFacebookName(name);
			AddParameter("fbname", name);
		}

		/// <summary>
		/// Declared with new, so it hides the base member: a call through a ClientCommand reference
		/// reaches the base version instead.
		/// </summary>
		public new string GetErrorCode()
		{
			return facebookId;
		}

		private void SetFacebookId(string value)
		{
			facebookId = value;
		}

		public new string GetMessage()
		{
			return facebookName;
		}

		private void SetFacebookName(string value)
		{
			facebookName = value;
		}

		public override bool ParseResponse()
		{
			return HasError();
		}
	}
}
