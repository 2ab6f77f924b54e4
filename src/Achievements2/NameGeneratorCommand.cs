/*
 * Asks the server for a generated name and stores the first output in Name.
 */
using UnityEngine;

namespace Achievements2
{
	public class NameGeneratorCommand : Networking.ClientCommand
	{
		public NameGeneratorCommand(State state) : base(state, "namegenerator")
		{
		}
		
		public string Name;

		public override bool ParseResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			this.TryGetResponse("0", out this.Name);
			return true;
		}
	}
}
