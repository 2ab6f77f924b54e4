/*
 * Holds one achievement setting from the server: an id, a level, a weather value and a frame range
 * from fromFrame to toFrame. ToString prints all five on one line.
 */
namespace Achievements2
{
	public class AchievementConfig
	{
		public int level;

		public int fromFrame;

		public int toFrame;

		public int id;

		public int weather;

		public AchievementConfig()
		{
		}

		public AchievementConfig(int id, int level, int weather, int fromFrame, int toFrame)
		{
			this.id = id;
			this.level = level;
			this.weather = weather;
			this.fromFrame = fromFrame;
			this.toFrame = toFrame;
		}

		public override string ToString()
		{
			return "Id: " + id + " Level: " + level + " Weather: " + weather + " From: " + fromFrame + " To: " + toFrame;
		}
	}
}
