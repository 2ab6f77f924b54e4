using UnityEngine;

namespace Achievements2
{
	/// <summary>
	/// Gets a location for a given ip address
	/// </summary>
	public class GetLocationCommand : Networking.ClientCommand
	{
		public int LocationId;

		/// <summary>
		/// Initializes a new instance of the <see cref="Achievements2.GetLocationCommand"/> class.
		/// </summary>
		public GetLocationCommand() : base(null, "getlocation")
		{
        }
		#region logic - start
		/// <summary>
		/// Returns true only when the response has no error and carries at least one value;
		/// otherwise LocationId keeps its previous value.
		/// </summary>
		public override bool ParseResponse()
		{
			if (!this.HasError())
			{
				int outParams = this.GetResponseCount();
				if (outParams > 0)
				{
					this.GetResponseAt(0, out this.LocationId);
					return true;
				}
			}
			return false;
		}
		#endregion logic - end
	}
}
