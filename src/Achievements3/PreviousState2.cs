/*
 * Mutable holder wrapping one State reference; it has no behavior of its own.
 */
namespace Achievements3
{
	public class PreviousState2
	{
		public State SourceState;

		public PreviousState2()
		{
		}
	}
}
