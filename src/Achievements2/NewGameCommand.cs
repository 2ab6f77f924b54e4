using UnityEngine;
using Magic.Game.Common.User;

namespace Achievements2
{
	/// <summary>
	/// Creates a new game for the current user and returns the game id as well as the initial time left for the race.
	/// </summary>
	public class NewGameCommand : Networking.ClientCommand
	{
		/// <summary>
		/// The event id is sent as the qualifier id.
		/// </summary>
		public NewGameCommand(State state, int eventId) : base(state, "newgame")
		{
			this.AddParameter("qualifierid", eventId);
		}

        /// <summary>
        /// Starts a free race on a track and weather; the race class is sent as its integer value.
        /// </summary>
        public NewGameCommand(State state, int trackId, int weatherId, GameMode raceClass = GameMode.DEFAULT) : base(state, "newgame")
        {
            this.AddParameter("track", trackId);
            this.AddParameter("weather", weatherId);
            this.AddParameter("raceclass", ((int)raceClass));
        }

        /// <summary>
        /// The flag decides whether the id is sent as a private or a public tournament id.
        /// </summary>
        public NewGameCommand(State state, int tournamentId, bool privateTourniment) : base(state, "newgame")
        {
            if (privateTourniment)
            {
                this.AddParameter("privatetournamentid", tournamentId);
            }
            else
            {
                this.AddParameter("tournamentid", tournamentId);
            }
        }

		/// <summary>
		/// Gets the game id value
		/// </summary>
		public int GameId;

		/// <summary>
		/// Gets the initial time left for the race.
		/// </summary>
		public float Duration;
		
		public override bool ParseResponse()
		{
			if (!this.HasError())
			{
				this.TryGetResponse("0", out this.GameId);
				int milliSecondTime;
				this.TryGetResponse("1", out milliSecondTime);
				// The server sends milliseconds; Duration is in seconds. For example, 90000
				// becomes 90f.
				this.Duration = (float)milliSecondTime / 1000f;
				
				return true;
			}

			return false;
		}
	}
}
