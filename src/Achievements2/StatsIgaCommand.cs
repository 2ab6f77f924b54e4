/*
 * Sends CSV statistics data and an edition name with the stats_iga command; no response values are
 * read.
 */
namespace Achievements2
{
	public class StatsIgaCommand : Networking.ClientCommand
	{
		
		public StatsIgaCommand(State state, string csvData_, string nameEdition_) : base(state, "stats_iga")
		{
			this.AddParameter("data", csvData_);
			this.AddParameter("edition", nameEdition_);
		}

		public override bool ParseResponse()
		{
			return this.HasError();
		}
        
	}
}
