using System;
using UnityEngine;

namespace Achievements2
{
	/// <summary>
	/// Gets the servers time on the time server.
	/// </summary>
	public class GetServerTimeCommand : Networking.ClientCommand
	{			        
        /// <summary>
        /// Initializes a new instance of the <see cref="Achievements2.GetServerTimeCommand"/> class.
        /// </summary>
		public GetServerTimeCommand(State state) : base(state, "getservertime")
		{
		}

        public DateTime ServerTime;

        #region logic - start
        public override bool ParseResponse()
        {
            if (!this.HasError())
            {
                if (this.GetResponseCount() >= 1)
                {
                    string str;
                    this.GetResponseAt(0, out str);
                    // Milliseconds since the Unix epoch. long.Parse throws if the value is not
                    // numeric.
                    long ticks = long.Parse(str);
                    // The epoch DateTime has an unspecified kind, so ToLocalTime treats it as UTC.
                    // For example, 1500 becomes 1.5 seconds past the epoch in local time.
                    this.ServerTime = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddMilliseconds((double)ticks).ToLocalTime();
                    return true;
                }
            }
            return false;
        }
        #endregion logic - end
	}
}
