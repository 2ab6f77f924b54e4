/*
 * Sends getcountry and succeeds only when the reply has no error and at least one value, which is
 * stored in country.
 */
using Networking;


namespace Achievements2
{
	public class GetCountry : ClientCommand
	{
		public string country;

		public GetCountry()
			: base(null, "getcountry")
		{
		}

		public override bool ParseResponse()
		{
			if (!HasError())
			{
				int num = GetResponseCount();
				if (num > 0)
				{
					GetResponseAt(0, out country);
					return true;
				}
			}
			return false;
		}
	}
}
