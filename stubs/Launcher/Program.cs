// Stand-in for the game's launcher: starts the game on pipes and sends it commands.
// dotnet run --project stubs/Launcher -- [--params "LINE"] [--send "Name;args"]... [--commands FILE] -- GAME [GAME ARGUMENTS]
// A commands file holds one command a line ("Name;arg;arg"); lines starting with # are notes.
using System;
using System.Collections.Generic;
using System.IO;

namespace Launcher
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string parameterLine = string.Empty;
			var sends = new List<string>();
			int i = 0;
			for (; i < args.Length && args[i] != "--"; i += 2)
			{
				if (i + 1 >= args.Length) break;
				if (args[i] == "--params") parameterLine = args[i + 1];
				else if (args[i] == "--send") sends.Add(args[i + 1]);
				else if (args[i] == "--commands")
				{
					foreach (string line in File.ReadAllLines(args[i + 1]))
						if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#")) sends.Add(line.Trim());
				}
				else { Console.Error.WriteLine("unknown option " + args[i]); return 2; }
			}
			if (i + 1 >= args.Length)
			{
				Console.Error.WriteLine("usage: Launcher [--params LINE] [--send COMMAND]... [--commands FILE] -- GAME [ARGUMENTS]");
				return 2;
			}
			var peer = new LauncherPeer(parameterLine);
			foreach (string command in sends) peer.Send(command);
			string gameArguments = string.Join(" ", args, i + 2, args.Length - i - 2);
			Console.Write(peer.Run(args[i + 1], gameArguments, TimeSpan.FromSeconds(60)));
			foreach (string line in peer.Transcript) Console.WriteLine("[pipe] " + line);
			return 0;
		}
	}
}
