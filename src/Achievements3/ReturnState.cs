/*
 * Mutable holder for one State reference, with no methods beyond construction.
 */
namespace Achievements3
{
	public class ReturnState
	{
		public State TargetState;

		public ReturnState()
		{
		}
	}
}
