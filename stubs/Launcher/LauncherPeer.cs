// Stand-in for the game's launcher (not part of this project): the peer at the other end of the game's
// pipe. It starts the game with two anonymous pipes whose descriptors it passes as "-pipein FD -pipeout FD"
// (the arguments the game's Posix/Unix pipe channels read), answers the game's calls ("<Name;args" lines, each
// answered "<OK;results" or "<ERROR;reason") and sends its own commands (">Name;args"), one at a time, each
// once the game has answered the one before (">OK" or ">ERROR") and the pipe has been quiet for a moment (the
// game reads the pipe a line at a time through a buffered stream, so lines written together would wait).
// Values are escaped as the game escapes them (\92 \61 \38 \10 \59). A line "when TEXT" among the commands holds the next
// ones back until the game's output shows TEXT after the commands before it were answered (a user who clicks once the game
// shows something).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace Launcher
{
	public sealed class LauncherPeer
	{
		private readonly Dictionary<string, string> parameters = new Dictionary<string, string>();
		private readonly HashSet<string> validBlocks = new HashSet<string>();
		private readonly Queue<string> commands = new Queue<string>();
		private readonly List<string> transcript = new List<string>();
		private bool loggedIn;
		private bool waitingForAnswer;
		private readonly Stopwatch sinceLastWrite = Stopwatch.StartNew();
		private readonly StringBuilder output = new StringBuilder();
		private int whenFrom = -1;

		/// <summary>How long the pipe stays quiet before the next command goes out.</summary>
		public static readonly TimeSpan QuietTime = TimeSpan.FromMilliseconds(200);

		/// <param name="parameterLine">what the game's GetParameters call gets, e.g. "-pluginmode 1 -game ski"</param>
		public LauncherPeer(string parameterLine)
		{
			ParameterLine = parameterLine;
		}

		public string ParameterLine { get; private set; }

		/// <summary>Every line that crossed the pipe: "game: ..." from the game, "launcher: ..." to it.</summary>
		public List<string> Transcript
		{
			get { return transcript; }
		}

		/// <summary>Parameters the game set (SetParameter) and streaming values (SetStreamingInfo).</summary>
		public Dictionary<string, string> Parameters
		{
			get { return parameters; }
		}

		/// <summary>Queues a command ("Name;arg;arg") to send once the game has logged in (called GetParameters).</summary>
		public void Send(string command)
		{
			commands.Enqueue(command);
		}

		/// <summary>Starts the game (fileName with arguments, the pipe arguments appended), talks to it until it
		/// closes its end of the pipe or the timeout passes, and returns what it wrote on its standard output.</summary>
		public string Run(string fileName, string arguments, TimeSpan timeout)
		{
			using (var toGame = new AnonymousPipeServerStream(PipeDirection.Out, HandleInheritability.Inheritable))
			using (var fromGame = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable))
			{
				var start = new ProcessStartInfo(fileName, arguments + " -pipein " + toGame.GetClientHandleAsString() + " -pipeout " + fromGame.GetClientHandleAsString());
				start.UseShellExecute = false;
				start.RedirectStandardOutput = true;
				using (Process game = Process.Start(start))
				{
					toGame.DisposeLocalCopyOfClientHandle();
					fromGame.DisposeLocalCopyOfClientHandle();
					// read on a thread of its own, as the pipe is: on a loaded machine the thread pool is slow to hand the lines on
					var read = new Thread(() => { string line; while ((line = game.StandardOutput.ReadLine()) != null) lock (output) output.AppendLine(line); });
					read.IsBackground = true;
					read.Start();
					var writer = new StreamWriter(toGame, new ASCIIEncoding());
					writer.AutoFlush = true;
					var reader = new StreamReader(fromGame, Encoding.ASCII);
					var talk = new Thread(() => Talk(reader, writer));
					talk.IsBackground = true;
					talk.Start();
					var deadline = Stopwatch.StartNew();
					while (!game.WaitForExit(20))
					{
						if (deadline.Elapsed > timeout)
						{
							game.Kill();
							break;
						}
						SendNext(writer);
					}
					game.WaitForExit();
					read.Join();
					talk.Join(1000);
					lock (output) return output.ToString();
				}
			}
		}

		private void Talk(StreamReader reader, StreamWriter writer)
		{
			try
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					string reply = Answer(line);
					if (reply != null)
					{
						Write(writer, reply);
					}
				}
			}
			catch (IOException)
			{
				// the game closed its end
			}
		}

		private void SendNext(StreamWriter writer)
		{
			lock (transcript)
			{
				if (!loggedIn || waitingForAnswer || commands.Count == 0 || sinceLastWrite.Elapsed < QuietTime)
				{
					return;
				}
				if (commands.Peek().StartsWith("when "))
				{
					lock (output)
					{
						if (whenFrom < 0) whenFrom = output.Length;
						if (output.ToString(whenFrom, output.Length - whenFrom).Contains(commands.Peek().Substring(5)))
						{
							commands.Dequeue();
							whenFrom = -1;
						}
					}
					return;
				}
				waitingForAnswer = true;
			}
			try
			{
				Write(writer, ">" + commands.Dequeue());
			}
			catch (IOException)
			{
				// the game closed its end
			}
		}

		private void Write(StreamWriter writer, string line)
		{
			lock (transcript)
			{
				transcript.Add("launcher: " + line);
				writer.Write(line + "\n");
				sinceLastWrite.Restart();
			}
		}

		/// <summary>The answer to one line from the game (null for the game's answer to a command).</summary>
		public string Answer(string line)
		{
			lock (transcript)
			{
				transcript.Add("game: " + line);
				if (line.StartsWith(">"))
				{
					waitingForAnswer = false;
					return null;
				}
			}
			if (!line.StartsWith("<"))
			{
				return "<ERROR;line without direction";
			}
			string[] fields = line.Substring(1).Split(';');
			for (int i = 0; i < fields.Length; i++)
			{
				fields[i] = Unescape(fields[i]);
			}
			string arg1 = fields.Length > 1 ? fields[1] : string.Empty;
			string arg2 = fields.Length > 2 ? fields[2] : string.Empty;
			switch (fields[0])
			{
				case "GetParameters":
					loggedIn = true;
					return "<OK;" + Escape(ParameterLine);
				case "SetParameter":
					parameters[arg1] = arg2;
					return "<OK";
				case "SetStreamingInfo":
					parameters["streaming:" + arg1] = arg2;
					return "<OK";
				case "StreamingInfo":
					foreach (KeyValuePair<string, string> entry in parameters)
					{
						if (entry.Key.StartsWith("streaming:"))
						{
							return "<OK;" + Escape(entry.Key.Substring(10)) + ";" + Escape(entry.Value);
						}
					}
					return "<OK;;0";
				case "SetValidBlock":
					validBlocks.Add(arg1);
					return "<OK";
				case "NeededBlock":
					return "<OK";
				case "IsBlockValid":
					return "<OK;" + Escape(arg1) + ";" + (validBlocks.Contains(arg1) ? "1" : "0");
				case "LogToConsole":
					Console.WriteLine("[game] " + arg1);
					return "<OK";
				default:
					return "<ERROR;unknown call " + Escape(fields[0]);
			}
		}

		public static string Escape(string value)
		{
			return value.Replace("\\", "\\92").Replace("=", "\\61").Replace("&", "\\38").Replace("\n", "\\10").Replace(";", "\\59");
		}

		public static string Unescape(string value)
		{
			var result = new StringBuilder();
			for (int i = 0; i < value.Length; i++)
			{
				int code;
				if (value[i] == '\\' && i + 2 < value.Length && int.TryParse(value.Substring(i + 1, 2), out code))
				{
					result.Append((char)code);
					i += 2;
				}
				else
				{
					result.Append(value[i]);
				}
			}
			return result.ToString();
		}
	}
}
