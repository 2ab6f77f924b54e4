// --checks FILE: a check run of the game's own check runner (TestExecutionRuntime, as the game's application starts it
// with AddConsoleCommand) over the checks that the file lists, one a line, each acting on the state of class STATE
// once that state is active:
//   click STATE BUTTON [SECONDS]    ButtonClickAction: the button's click handler runs
//   key STATE KEY                   SimulatedKeyPress: the key is pressed (KeyCode name)
//   type STATE TEXTINPUT TEXT       TextInputAction: the text input's caption becomes TEXT
//   radio STATE RADIOBUTTON         RadioButtonSelect: the radio button switches and its click handler runs
//   wait STATE SECONDS              DelayTrigger: the state is active for that long
//   servers                         ServerAvailabilityCheck: each game server URL of the package answers (at the override address)
// SECONDS is the check's time-out (default 30). Lines starting with # are notes.
using System;
using System.Collections.Generic;
using System.IO;
using Networking;
using UnityEngine;
using VehiclePhysics;

namespace Player
{
    public sealed class CheckList : ActionSource
    {
        private readonly string[] lines;

        public CheckList(IEnumerable<string> lines)
        {
            this.lines = new List<string>(lines).ToArray();
        }

        public static TestExecutionRuntime Start(string file)
        {
            return TestExecutionRuntime.AddConsoleCommand(new CheckList(File.ReadAllLines(file)), new CheckContext());
        }

        public override List<TimedCheck> Get(CheckContext context)
        {
            var checks = new List<TimedCheck>();
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line == "servers") { checks.Add(new ServerAvailabilityCheck()); continue; }
                string[] p = line.Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length < 3) throw new FormatException("check line needs a kind, a state and an argument: " + line);
                Type state = Type.GetType(p[1] + ", Assembly-CSharp", true);
                float timeout = p.Length > 3 && p[0] != "type" ? float.Parse(p[3], System.Globalization.CultureInfo.InvariantCulture) : 30f;
                switch (p[0])
                {
                    case "click": checks.Add(new ButtonClickAction(state, p[2], "click " + p[2], timeout)); break;
                    case "key": checks.Add(new SimulatedKeyPress(state, (KeyCode)Enum.Parse(typeof(KeyCode), p[2]), "key " + p[2], timeout)); break;
                    case "type":
                        if (p.Length < 4) throw new FormatException("type needs a text input and a text: " + line);
                        checks.Add(new TextInputAction(state, p[2], p[3], "type " + p[2]));
                        break;
                    case "radio": checks.Add(new RadioButtonSelect(state, p[2], "select " + p[2], timeout)); break;
                    case "wait": checks.Add(new DelayTrigger(state, float.Parse(p[2], System.Globalization.CultureInfo.InvariantCulture), "wait")); break;
                    default: throw new FormatException("unknown check " + p[0]);
                }
            }
            return checks;
        }
    }
}
