/*
 * Mutable holder of two Control references and a string label, with no logic.
 */
using Magic.Gui.Unity.Controls;

namespace Achievements3
{
	public class ControlContext
	{
		public Control Canvas;

		public string Label;
		public Control ActiveControl;

		public ControlContext()
		{
		}
	}
}
