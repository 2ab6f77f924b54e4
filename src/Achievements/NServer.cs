/*
 * Runs a line-based request and reply protocol over a pipe whose transport subclasses supply
 * through TryReadLine, TryWriteLine, TrySendCommand and TryReadStatus. Outgoing calls either block
 * (CallSync writes a line and waits up to 3 seconds for the reply) or are queued as PendingCommand
 * objects that each Update moves one step through Queued, Sent, Received and Completed or Failed,
 * with CallAsync letting callers poll such a command by key. Incoming text is reassembled into
 * lines: those starting with '<' are replies to this side and those starting with '>' are
 * requests, which HandleIncomingRequest answers through ServerCommand handlers. Fields are
 * ';'-separated and escaped by EscapeValue.
 */
namespace Achievements
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public abstract class PipeClient
    {
        private const double PollInterval = 0.1;
        private const float ResponseTimeout = 3f;
        protected double lastCheckTime;
        /// <summary>
        /// Set by WaitForResponseLine when it gave up before a reply line arrived. While set,
        /// CallSync first waits again and refuses to send if that wait also times out, and
        /// ProcessResponse leaves its command in Received so a later Update retries the read.
        /// </summary>
        protected bool timedOut;
        /// <summary>
        /// Text of the incoming line being assembled; ReadIncoming appends characters until a
        /// newline, and ProcessPendingLine clears it after routing a non-empty line.
        /// </summary>
        protected string pendingLine;
        private string parameterLine;
        /// <summary>
        /// True when the last Update served an incoming request; that call then skips the outgoing
        /// queue, so requests from the other side are answered before queued commands advance.
        /// </summary>
        private bool requestHandled;
        /// <summary>
        /// Set by ProcessQueue while a queued command is in progress; while true, Update does not
        /// read incoming requests, so the command is driven to completion first.
        /// </summary>
        private bool commandActive;
        /// <summary>
        /// Outgoing commands in the order they were queued; ProcessQueue advances one of them per
        /// call and removes it once ProcessResponse finishes it.
        /// </summary>
        protected List<PendingCommand> pendingCommands = new List<PendingCommand>();
        /// <summary>
        /// Maps a CallAsync request key to the command it queued, so repeated polls of the same
        /// call share one command until its result is collected.
        /// </summary>
        private Dictionary<string, PendingCommand> activeRequests = new Dictionary<string, PendingCommand>();
        /// <summary>
        /// Last time, in application seconds, that CallAsync queued or re-checked each key; used to
        /// throttle each key to one action per 0.1 seconds.
        /// </summary>
        private Dictionary<string, double> lastRequestTimes = new Dictionary<string, double>();
        /// <summary>
        /// Options parsed by GetParameters; the first value seen for a name is kept.
        /// </summary>
        private Dictionary<string, string> parameters = new Dictionary<string, string>();
        protected List<string> incomingRequests = new List<string>();
        protected List<string> responseLines = new List<string>();

        protected PipeClient()
        {
        }

        /// <summary>
        /// ReadIncoming treats the returned text as a raw chunk and splits lines on '\n' itself, so
        /// the text need not be one complete line; false makes WaitForResponseLine stop waiting.
        /// </summary>
        protected abstract bool TryReadLine(out string line);

        protected abstract bool TryWriteLine(string line);

        /// <summary>
        /// pending = true tells SendCommand the send has not finished; the command then stays Sent
        /// and PollStatus asks TryReadStatus on later updates until it clears.
        /// </summary>
        protected abstract bool TrySendCommand(string line, out bool pending);

        protected abstract bool TryReadStatus(out bool pending);

        /// <summary>
        /// Sends a blocking Execute call with the five strings as arguments; reply fields are
        /// dropped and only success is returned.
        /// </summary>
        public bool Execute(string first, string second, string third, string fourth, string fifth)
        {
            List<string> results;
            List<string> arguments = new List<string>();
            arguments.Add(first);
            arguments.Add(second);
            arguments.Add(third);
            arguments.Add(fourth);
            arguments.Add(fifth);
            return this.CallSync("Execute", arguments, out results);
        }

        /// <summary>
        /// Returns false only when the call itself fails. CallSync strips the leading OK, so the
        /// payload's own first field decides: a reply "OK;OK;x" gives isPending false and responses
        /// ["x"], while "OK;other" or a bare "OK" returns true with isPending still true so the
        /// caller polls again.
        /// </summary>
        public bool GetResponse(int requestId, out bool isPending, out List<string> responses)
        {
            isPending = true;
            responses = new List<string>();
            List<string> results;
            List<string> arguments = new List<string> {
                requestId.ToString()
            };
            if (!this.CallSync("GetResponse", arguments, out results))
            {
                return false;
            }
            if (results.Count < 1)
            {
                return true;
            }
            if (results[0] != "OK")
            {
                return true;
            }
            isPending = false;
            for (int i = 1; i < results.Count; i++)
            {
                responses.Add(results[i]);
            }
            return true;
        }

        public virtual bool IsAvailable()
        {
            return true;
        }

        /// <summary>
        /// Goes through CallAsync, so the first call only queues the request and returns false; a
        /// later call made after that command completes gets its fields. Succeeds only with exactly
        /// two fields, a non-empty name and a number that parses, e.g. "name;42" gives value 42.
        /// </summary>
        public bool StreamingInfo(out string name, out int value)
        {
            name = string.Empty;
            value = 0;
            List<string> results;
            if (this.CallAsync("StreamingInfo", new List<string>(), out results, string.Empty) && ((results.Count == 2) && (results[0] != string.Empty)))
            {
                int parsed;
                if (int.TryParse(results[1], out parsed))
                {
                    name = results[0];
                    value = parsed;
                    return true;
                }
            }
            return false;
        }

        public bool IsProcessFinished(string processName, out bool finished, out int exitCode)
        {
            finished = false;
            exitCode = 0;
            List<string> results;
            List<string> arguments = new List<string> {
                processName
            };
            if (!this.CallSync("IsProcessFinished", arguments, out results) || (results.Count != 2))
            {
                return false;
            }
            // Any first field other than "0" counts as finished; the return value then reports
            // only whether the exit code parsed.
            finished = results[0] != "0";
            return int.TryParse(results[1], out exitCode);
        }

        public string GetParameter(string name)
        {
            if (this.parameters.ContainsKey(name))
            {
                return this.parameters[name];
            }
            return string.Empty;
        }

        /// <summary>
        /// Run by ProcessQueue once a command reaches Received. The zero timeout makes
        /// WaitForResponseLine return almost at once without logging, so when no reply is ready yet
        /// timedOut is set, the command stays Received and a later Update tries again; true here
        /// means only that the command has not failed.
        /// </summary>
        protected bool ProcessResponse(PendingCommand command)
        {
            command.RawResponse = this.WaitForResponseLine(0f);
            if (this.timedOut)
            {
                return true;
            }
            command.State = CommandState.Completed;
            // An empty line, as returned after end of stream or for a bare '<' line, fails the
            // command.
            if (command.RawResponse.Length <= 0)
            {
                global::App.Core.Global.LogMessage("error: response data is empty");
                command.State = CommandState.Failed;
                return false;
            }
            string[] fields = command.RawResponse.Split(new char[] { ';' });
            List<string> list = new List<string>(fields);
            for (int i = 0; i < list.Count; i++)
            {
                string value;
                // A field with a bad escape is not rejected: the out value keeps what was decoded
                // before the bad sequence, so "ab\9x" becomes "ab".
                this.UnescapeValue(out value, list[i]);
                list[i] = value;
            }
            if (list.Count < 1)
            {
                global::App.Core.Global.LogMessage("error: response has wrong format2: " + command.RawResponse);
                command.State = CommandState.Failed;
                return false;
            }
            if (list[0] != "OK")
            {
                global::App.Core.Global.LogMessage("error: server respond with error." + command.RawResponse);
                command.State = CommandState.Failed;
                return false;
            }
            list.RemoveAt(0);
            command.Results.AddRange(list);
            return true;
        }

        public string GetParameterLine()
        {
            return this.parameterLine;
        }

        /// <summary>
        /// Calls GetParameters synchronously and parses the first result as options separated by
        /// '-', each a name optionally followed by a value. For "-w 800 -full" this stores w =
        /// "800" and full = "1"; the leading empty segment is skipped. Names already stored are
        /// never overwritten, even by later calls.
        /// </summary>
        public bool GetParameters()
        {
            List<string> results;
            bool flag = this.CallSync("GetParameters", new List<string>(), out results);
            if (!flag)
            {
                global::App.Core.Global.LogError("GetParameters failed", null);
                return false;
            }
            if (results.Count > 0)
            {
                this.parameterLine = results[0];
                string[] options = results[0].Split(new char[] { '-' });
                foreach (string option in options)
                {
                    List<string> parts = Enumerable.ToList<string>(option.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                    if (parts.Count >= 1)
                    {
                        if (this.parameters.ContainsKey(parts[0]))
                        {
                            continue;
                        }
                        if (parts.Count >= 2)
                        {
                            this.parameters[parts[0]] = parts[1];
                        }
                        else
                        {
                            this.parameters[parts[0]] = "1";
                        }
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// True only when the async reply echoes the same block followed by "1". Otherwise, unless
        /// the last Update served a request, it advances the queue one step itself, so a caller
        /// polling this in a loop still gets the command sent and answered.
        /// </summary>
        public bool IsBlockValid(string block)
        {
            List<string> results;
            List<string> arguments = new List<string> {
                block
            };
            if (this.CallAsync("IsBlockValid", arguments, out results, string.Empty) && ((results.Count == 2) && (results[0].Equals(block) && results[1].Equals("1"))))
            {
                return true;
            }
            if (!this.requestHandled)
            {
                this.ProcessQueue();
            }
            return false;
        }

        /// <summary>
        /// Used for commands in Sent: a transport failure marks the command Failed; otherwise it
        /// moves to Received once TryReadStatus stops reporting pending.
        /// </summary>
        protected bool PollStatus(PendingCommand command)
        {
            bool pending;
            if (!this.TryReadStatus(out pending))
            {
                command.State = CommandState.Failed;
                global::App.Core.Global.LogMessage("error: could not send command.");
                return false;
            }
            if (pending)
            {
                return true;
            }
            command.State = CommandState.Received;
            return true;
        }

        public void LogToConsole(string message)
        {
            List<string> list = new List<string> {
                message
            };
            this.EnqueueCommand("LogToConsole", list);
        }

        /// <summary>
        /// Only queues the command and returns 1 at once; no reply is awaited.
        /// </summary>
        public int SendRequest(string target, string request, List<string> extraArguments)
        {
            List<string> list = new List<string>();
            list.Add(target);
            list.Add(request);
            if (extraArguments != null)
            {
                list.AddRange(extraArguments);
            }
            this.EnqueueCommand("SendRequest", list);
            return 1;
        }

        public void SetMsgWindow(uint windowHandle)
        {
            List<string> list = new List<string> {
                windowHandle.ToString()
            };
            this.EnqueueCommand("SetMsgWindow", list);
        }

        public void OpenHelpCMS(string page)
        {
            List<string> list = new List<string>();
            if (page != string.Empty)
            {
                list.Add(page);
            }
            this.EnqueueCommand("OpenHelpCMS", list);
        }

        public void NeededBlock(string block)
        {
            List<string> list = new List<string> {
                block
            };
            this.EnqueueCommand("NeededBlock", list);
        }

        public void SetParameter(string name, string value)
        {
            List<string> list = new List<string> {
                name,
                value
            };
            this.EnqueueCommand("SetParameter", list);
        }

        public void SetStreamingInfo(string name, int value)
        {
            List<string> results;
            List<string> arguments = new List<string> {
                name,
                value.ToString()
            };
            // The key uses only the name, so updates for one name share a single in-flight command
            // and throttle timer even when the value changes; the result is ignored.
            string requestKey = "SetStreamingInfo#";
            requestKey = requestKey + name;
            this.CallAsync("SetStreamingInfo", arguments, out results, requestKey);
        }

        public void SetValidBlock(string block)
        {
            List<string> list = new List<string> {
                block
            };
            this.EnqueueCommand("SetValidBlock", list);
        }

        /// <summary>
        /// Each call either answers one incoming request (only when no command is in progress) or,
        /// if none was answered, moves the outgoing queue forward one step.
        /// </summary>
        public void Update()
        {
            if (!this.commandActive)
            {
                this.requestHandled = this.HandleIncomingRequest();
            }
            if (!this.requestHandled)
            {
                this.ProcessQueue();
            }
        }

        public bool IsReady()
        {
            return this.CheckReady();
        }

        protected virtual bool CheckReady()
        {
            return true;
        }

        public void Schedule(string first, string second, string third, string fourth, string fifth)
        {
            List<string> list = new List<string>();
            list.Add(first);
            list.Add(second);
            list.Add(third);
            list.Add(fourth);
            list.Add(fifth);
            this.EnqueueCommand("Schedule", list);
        }

        protected bool SendCommand(PendingCommand command)
        {
            // Builds "<Name;arg;..." with escaped arguments; name SetParameter with "a;b" and "c"
            // gives "<SetParameter;a\59b;c".
            string line = "<";
            line = line + command.Name;
            if (command.Arguments != null)
            {
                foreach (string argument in command.Arguments)
                {
                    line = line + ";";
                    line = line + this.EscapeValue(argument);
                }
            }
            // Marked Sent before the transport call so a failure can overwrite it with Failed, and
            // a send that finishes at once goes straight to Received.
            command.State = CommandState.Sent;
            bool pending;
            if (!this.TrySendCommand(line, out pending))
            {
                command.State = CommandState.Failed;
                global::App.Core.Global.LogMessage("error: could not send command.");
                return false;
            }
            if (pending)
            {
                return true;
            }
            command.State = CommandState.Received;
            return true;
        }

        /// <summary>
        /// Blocks the calling thread, reading every 5 ms, until a reply line is queued, TryReadLine
        /// returns false, or more than timeout seconds pass. Returns "" in the last two cases, but
        /// only the timeout sets timedOut; a zero timeout suppresses the timeout log. Only one line
        /// is removed per call.
        /// </summary>
        private string WaitForResponseLine(float timeout = 3f)
        {
            this.timedOut = false;
            double realtimeSinceStartup = UnityEngine.Time.realtimeSinceStartup;
            double elapsed = 0.0;
            while (this.responseLines.Count == 0)
            {
                if (!this.ReadIncoming())
                {
                    global::App.Core.Global.LogError("WinWatchdogStub: eof", null);
                    break;
                }
                if (this.responseLines.Count == 0)
                {
                    elapsed = UnityEngine.Time.realtimeSinceStartup - realtimeSinceStartup;
                    if (elapsed > timeout)
                    {
                        if (timeout > 0f)
                        {
                            global::App.Core.Global.LogError("WinWatchdogStub: timeout " + elapsed, null);
                        }
                        this.timedOut = true;
                        break;
                    }
                    System.Threading.Thread.Sleep(5);
                }
            }
            if (this.responseLines.Count <= 0)
            {
                return string.Empty;
            }
            string line = this.responseLines[0];
            this.responseLines.RemoveAt(0);
            global::App.Core.Global.LogMessage("ResponseLine: " + line);
            return line;
        }

        private bool TryReadRequestLine(out string line)
        {
            line = string.Empty;
            this.ReadIncoming();
            if (this.incomingRequests.Count > 0)
            {
                line = this.incomingRequests[0];
                global::App.Core.Global.LogInfo("got request line " + line, null);
                this.incomingRequests.RemoveAt(0);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes one request line and blocks up to 3 seconds for its reply, returning the reply
        /// fields after the leading OK; any other first field, an empty reply or a timeout returns
        /// false with empty results.
        /// </summary>
        private bool CallSync(string name, IEnumerable<string> arguments, out List<string> results)
        {
            results = new List<string>();
            // After an earlier timeout the late reply may still be coming; it is waited for and
            // discarded here so it is not taken as the answer to this call, and nothing is sent if
            // it still does not arrive.
            if (this.timedOut)
            {
                this.WaitForResponseLine(3f);
                if (this.timedOut)
                {
                    return false;
                }
            }
            string line = "<";
            line = line + name;
            if (arguments != null)
            {
                foreach (string argument in arguments)
                {
                    line = line + ";";
                    line = line + this.EscapeValue(argument);
                }
            }
            // The write result is ignored; a failed write surfaces as an empty or missing reply,
            // which fails the OK check below.
            this.TryWriteLine(line);
            string response = this.WaitForResponseLine(3f);
            string[] fields = response.Split(new char[] { ';' });
            List<string> list = new List<string>(fields);
            for (int i = 0; i < list.Count; i++)
            {
                string value;
                this.UnescapeValue(out value, list[i]);
                list[i] = value;
            }
            if (list.Count < 1)
            {
                return false;
            }
            if (list[0] != "OK")
            {
                return false;
            }
            list.RemoveAt(0);
            results = list;
            return true;
        }

        /// <summary>
        /// Non-blocking wrapper around the queue that returns true with results only on the call
        /// that collects a Completed command. The key defaults to the name plus "#"-joined
        /// arguments, e.g. "IsBlockValid#x". A first call at t = 5.0 seeds the time as 4.8, so 0.2
        /// &gt;= 0.1 queues the command and stores 5.0; later calls before it finishes only refresh
        /// the time. A Failed command is removed and returns false, so the next call queues it
        /// again.
        /// </summary>
        private bool CallAsync(string name, IEnumerable<string> arguments, out List<string> results, string requestKey = "")
        {
            results = new List<string>();
            bool succeeded = false;
            if (requestKey.Length == 0)
            {
                requestKey = name;
                foreach (string argument in arguments)
                {
                    requestKey = requestKey + "#";
                    requestKey = requestKey + argument;
                }
            }
            double now = global::App.Core.Global.AppTimeSeconds();
            bool hasLastTime = this.lastRequestTimes.ContainsKey(requestKey);
            if (!hasLastTime)
            {
                this.lastRequestTimes[requestKey] = now - 0.2;
            }
            bool isActive = this.activeRequests.ContainsKey(requestKey);
            if (isActive)
            {
                PendingCommand command = this.activeRequests[requestKey];
                if (command.State >= CommandState.Completed)
                {
                    this.activeRequests.Remove(requestKey);
                    if (command.State == CommandState.Completed)
                    {
                        results = command.Results;
                        return true;
                    }
                    return false;
                }
            }
            if ((now - this.lastRequestTimes[requestKey]) >= 0.1)
            {
                if (!isActive)
                {
                    this.activeRequests[requestKey] = this.EnqueueCommand(name, arguments);
                }
                this.lastRequestTimes[requestKey] = now;
            }
            return succeeded;
        }

        /// <summary>
        /// Inverse of splitting on ';': escapes each value and joins them, so ["a;b","c"] becomes
        /// "a\59b;c".
        /// </summary>
        private void JoinEscaped(out string joined, List<string> values)
        {
            joined = string.Empty;
            for (int i = 0; i < values.Count; i++)
            {
                if (i != 0)
                {
                    joined = joined + ";";
                }
                joined = joined + this.EscapeValue(values[i]);
            }
        }

        /// <summary>
        /// Copies the arguments into a new Queued command at the end of the list and returns it so
        /// CallAsync can watch its state.
        /// </summary>
        private PendingCommand EnqueueCommand(string name, IEnumerable<string> arguments)
        {
            global::App.Core.Global.LogMessage("Add CommandEntry: " + name);
            PendingCommand item = new PendingCommand(name, arguments);
            this.pendingCommands.Add(item);
            return item;
        }

        /// <summary>
        /// Reads one request line "Name;arg;...", unescapes it, dispatches to the ServerCommand
        /// registered under Name, and writes "&gt;OK" or "&gt;ERROR", followed by ";" and the
        /// escaped results when there are any. For "SetMute;1" the reply is "&gt;OK"; an unknown
        /// name gives "&gt;ERROR". Escape errors in the request are ignored.
        /// </summary>
        private bool HandleIncomingRequest()
        {
            string requestLine;
            if (!this.TryReadRequestLine(out requestLine))
            {
                return false;
            }
            string[] fields;
            this.UnescapeFields(out fields, requestLine);
            List<string> results;
            List<string> arguments = new List<string>(fields);
            string commandName = arguments[0];
            arguments.RemoveAt(0);
            bool succeeded = ServerCommand.Dispatch(commandName, arguments, out results);
            string resultText;
            this.JoinEscaped(out resultText, results);
            if (!succeeded)
            {
                global::App.Core.Global.LogError("command '" + commandName + "' failed, '" + resultText + "'", null);
            }
            string reply;
            if (succeeded)
            {
                reply = ">OK";
            }
            else
            {
                reply = ">ERROR";
            }
            if (results.Count > 0)
            {
                reply = reply + ";" + resultText;
            }
            this.TryWriteLine(reply);
            return true;
        }

        /// <summary>
        /// Chooses the first command already in progress (Sent, Received or Finalizing), otherwise
        /// the first Queued one, so only one command is outstanding at a time, then advances it; a
        /// send that completes at once is processed in the same call. Commands that become Failed
        /// while sending or polling stay in the list, where this scan skips them.
        /// </summary>
        protected void ProcessQueue()
        {
            int index = -1;
            for (int i = 0; i < this.pendingCommands.Count; i++)
            {
                if ((this.pendingCommands[i].State == CommandState.Queued) && (index < 0))
                {
                    index = i;
                }
                else if ((this.pendingCommands[i].State > CommandState.Queued) && (this.pendingCommands[i].State < CommandState.Completed))
                {
                    index = i;
                    break;
                }
            }
            if (index < 0)
            {
                this.commandActive = false;
            }
            else
            {
                this.commandActive = true;
                if (this.pendingCommands[index].State == CommandState.Queued)
                {
                    this.SendCommand(this.pendingCommands[index]);
                }
                else if (this.pendingCommands[index].State == CommandState.Sent)
                {
                    this.PollStatus(this.pendingCommands[index]);
                }
                if (this.pendingCommands[index].State == CommandState.Received)
                {
                    this.ProcessResponse(this.pendingCommands[index]);
                    if (this.pendingCommands[index].State >= CommandState.Completed)
                    {
                        this.commandActive = false;
                        this.pendingCommands.RemoveAt(index);
                    }
                }
            }
        }

        /// <summary>
        /// Routes one finished line by its first character: '&lt;' to responseLines and '&gt;' to
        /// incomingRequests, without that prefix; other lines are logged and dropped.
        /// </summary>
        private void ProcessPendingLine()
        {
            if (this.pendingLine.Length <= 0)
            {
                global::App.Core.Global.LogError("got empty line from server", null);
            }
            else
            {
                if (this.pendingLine[0] == '<')
                {
                    this.responseLines.Add(this.pendingLine.Substring(1));
                }
                else if (this.pendingLine[0] == '>')
                {
                    this.incomingRequests.Add(this.pendingLine.Substring(1));
                }
                else
                {
                    global::App.Core.Global.LogError("got line with wrong format " + this.pendingLine, null);
                }
                this.pendingLine = string.Empty;
            }
        }

        /// <summary>
        /// Replaces each of '\\', '=', '&amp;', newline and ';' with a backslash and its two-digit
        /// decimal character code (92, 61, 38, 10, 59), so "a=b" becomes "a\61b"; null gives an
        /// empty string.
        /// </summary>
        private string EscapeValue(string value)
        {
            string str = string.Empty;
            if (value != null)
            {
                foreach (char ch in value)
                {
                    switch (ch)
                    {
                        case '\\':
                            str = str + @"\92";
                            break;

                        case '=':
                            str = str + @"\61";
                            break;

                        case '&':
                            str = str + @"\38";
                            break;

                        case '\n':
                            str = str + @"\10";
                            break;

                        case ';':
                            str = str + @"\59";
                            break;

                        default:
                            str = str + ch;
                            break;
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// Returns false when TryReadLine does; otherwise each '\n' in the chunk completes a line
        /// and any trailing part stays in pendingLine for the next call.
        /// </summary>
        private bool ReadIncoming()
        {
            string str;
            bool flag = this.TryReadLine(out str);
            if (!flag)
            {
                return false;
            }
            foreach (char ch in str)
            {
                if (ch == '\r')
                {
                    continue;
                }
                if (ch == '\n')
                {
                    this.ProcessPendingLine();
                }
                else
                {
                    this.pendingLine = this.pendingLine + ch;
                }
            }
            return true;
        }

        private bool UnescapeFields(out string[] fields, string line)
        {
            bool flag = true;
            fields = line.Split(new char[] { ';' });
            for (int i = 0; i < fields.Length; i++)
            {
                string field = fields[i];
                if (!this.UnescapeValue(out fields[i], field))
                {
                    flag = false;
                }
            }
            return flag;
        }

        /// <summary>
        /// Accepts a backslash only when followed by two decimal digits forming one of the five
        /// codes EscapeValue writes (the hex cases 0x5c, 0x3d, 0x26 and 0x3b are 92, 61, 38 and
        /// 59). Anything else, or a backslash among the last two characters, returns false with
        /// value holding the text decoded up to that point.
        /// </summary>
        private bool UnescapeValue(out string value, string escaped)
        {
            value = string.Empty;
            for (int i = 0; i < escaped.Length; i++)
            {
                char ch;
                if (escaped[i] == '\\')
                {
                    if ((i + 2) >= escaped.Length)
                    {
                        return false;
                    }
                    int tens = escaped[i + 1] - '0';
                    int ones = escaped[i + 2] - '0';
                    if (((tens < 0) || (tens > 9)) || ((ones < 0) || (ones > 9)))
                    {
                        return false;
                    }
                    int code = (tens * 10) + ones;
                    switch (code)
                    {
                        case 0x5c:
                            ch = '\\';
                            break;

                        case 0x3d:
                            ch = '=';
                            break;

                        case 0x26:
                            ch = '&';
                            break;

                        case 10:
                            ch = '\n';
                            break;

                        case 0x3b:
                            ch = ';';
                            break;

                        default:
                            return false;
                    }
                    i += 2;
                }
                else
                {
                    ch = escaped[i];
                }
                value = value + ch;
            }
            return true;
        }

        /// <summary>
        /// One outgoing call; ProcessQueue moves State forward, ProcessResponse fills Results and
        /// RawResponse, and CallAsync reads both.
        /// </summary>
        protected class PendingCommand
        {
            public string Name;
            public CommandState State;
            public List<string> Arguments;
            public List<string> Results;
            public string RawResponse;

            public PendingCommand(string name, IEnumerable<string> arguments)
            {
                this.Name = name;
                this.Arguments = new List<string>();
                this.Arguments.AddRange(arguments);
                this.Results = new List<string>();
                this.RawResponse = string.Empty;
                this.State = CommandState.Queued;
            }
        }

        /// <summary>
        /// The numeric order matters: code tests with &lt; and &gt;=, so Sent, Received and
        /// Finalizing count as in progress and Completed and Failed as finished.
        /// </summary>
        protected enum CommandState
        {
            Queued = 0,
            Received = 2,
            Completed = 4,
            Sent = 1,
            Finalizing = 3,
            Failed = 5
        }
    }
}
