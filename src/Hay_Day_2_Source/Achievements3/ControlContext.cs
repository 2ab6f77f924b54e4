using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Texts;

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
