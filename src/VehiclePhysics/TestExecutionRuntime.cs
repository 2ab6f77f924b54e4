using System.Collections.Generic;
using System.IO;
using App.Core;
using UnityEngine;

namespace VehiclePhysics
{
	/// <summary>The check runner of the running game: it runs the checks of a source while the game runs (a frame
	/// driver calls Update each frame) and reports them on the console as TeamCity service messages, which the build
	/// server reads from the player's output. The log that it checks at the end is the run's own log file.</summary>
	public class TestExecutionRuntime : CheckRunner
	{
		/// <summary>The file that the runner's log goes to while the checks run (CheckRunner opens it).</summary>
		public const string LogFileName = "checklog.txt";

		/// <summary>
		/// Hosts the per-frame Update calls. It is null once Execute has torn it down.
		/// </summary>
		private Driver driver;

		public TestExecutionRuntime(ActionSource source, CheckContext context) : base(source, context)
		{
		}

		/// <summary>Starts a run of the source's checks in the context, reported on the console; it goes on each frame
		/// until all checks are done or one failed.</summary>
		public static TestExecutionRuntime AddConsoleCommand(ActionSource source, CheckContext context)
		{
			TestExecutionRuntime run = new TestExecutionRuntime(source, context);
			// The Driver lives on its own GameObject so that Unity calls its Update every frame.
			// The run keeps a reference so it can destroy the driver at the end.
			run.driver = new GameObject("TestExecutionRuntime").AddComponent<Driver>();
			run.driver.Run = run;
			return run;
		}

		protected override string ReadUnityLog()
		{
			if (!File.Exists(LogFileName))
			{
				return string.Empty;
			}
			// FileShare.ReadWrite allows the log to be read while its writer still holds it open.
			// A missing file reads as empty.
			using (FileStream stream = new FileStream(LogFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (StreamReader reader = new StreamReader(stream))
			{
				return reader.ReadToEnd();
			}
		}

		public override void Report(string message)
		{
			UnityEngine.Debug.Log(message);
		}

		/// <summary>The run is over: its result is logged and the frames stop driving it; a batch-mode player quits.</summary>
		protected override void Execute()
		{
			Global.LogInfo(this.Failed ? "Run check failed" : "Run check passed", null);
			// Destroying the driver stops further Update calls. Clearing the field makes a second
			// Execute skip this step.
			if (this.driver != null)
			{
				Object.Destroy(this.driver.gameObject);
				this.driver = null;
			}
			// Only batch mode quits, so an interactive player stays open after the run.
			if (Global.IsBatchMode())
			{
				Application.Quit();
			}
		}

		private sealed class Driver : MonoBehaviour
		{
			public TestExecutionRuntime Run;

			public void Update()
			{
				if (this.Run != null)
				{
					this.Run.Update();
				}
			}
		}
	}
}
