/*
 * Mutable holder wrapping a single State reference, with no logic of its own.
 */
namespace Achievements3
{
	public class NextState
	{
		public State ResultState;

		public NextState()
		{
		}
	}
}
