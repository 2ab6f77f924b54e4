/*
 * Handles the AppQuit request by logging it and asking Unity to quit the application, then reports
 * success with no result fields.
 */
namespace Achievements
{
    using System.Collections.Generic;
    using UnityEngine;

    public class QuitCommand : ServerCommand
    {
        public QuitCommand() : base("AppQuit")
        {
        }

        protected override bool Execute(List<string> arguments, out List<string> results)
        {
            global::App.Core.Global.LogMessage("AppQuit");
            UnityEngine.Application.Quit();
            results = new List<string>();
            return true;
        }
    }
}
