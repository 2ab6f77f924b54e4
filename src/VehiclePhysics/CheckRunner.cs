/*
 * Runs a list of TimedCheck steps, one step per Update call, and reports each named test as
 * started, finished, failed or ignored. Outside an interactive editor session the reports are
 * TeamCity service messages; inside one they are plain log lines. The constructor gets the checks
 * from the ActionSource, opens a log file on desktop platforms, reports the first test as started
 * and calls Context.Teardown. Update runs the current check: a completed check advances, a failure
 * stops the run, and a logged error matching Context.DescribeTarget() cancels it. When the run
 * ends, the subclass's Unity log is validated, then Context.Setup, LogFileWriter.Close and Execute
 * run in that order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using UnityEngine;
using App.Core;

namespace VehiclePhysics
{
    public abstract class CheckRunner
    {
        /// <summary>
        /// TrimLog and ValidateLog search the log text for StartedMessage, so changing it moves or
        /// removes their start point.
        /// </summary>
        public const string
            FinishedMessage = "Run check finished",
            StartedMessage = "Run check started...";

        protected const string TestPrefix = "Test #";

        /// <summary>
        /// Becomes true when a check fails or the log check fails. After that, Update skips all
        /// further work.
        /// </summary>
        public bool Failed;
        /// <summary>
        /// Set only by the cancel path in Update. It stops Advance from being called and skips the
        /// Unity log check.
        /// </summary>
        protected bool Cancelled;
        /// <summary>
        /// Also true for an empty list, and after AdvanceToNextTest has walked to the end.
        /// </summary>
        protected bool IsComplete
        {
            get
            {
                return this.CurrentIndex >= this.Checks.Count;
            }
        }
        /// <summary>
        /// Starts true and is overwritten on each Update by the current check's completed output.
        /// </summary>
        protected bool Passed = true;

        /// <summary>
        /// This is the Describe() text of the check that opened the current test. Consecutive
        /// checks that share a description are reported as one test.
        /// </summary>
        protected string CurrentTestName;

        protected int CurrentIndex;

        protected List<TimedCheck> Checks;

        protected CheckContext Context;

        protected ActionSource Actions;

        private bool runningFirstTime;

        /// <summary>
        /// The log text to validate at the end of the run. Null or empty skips the log check
        /// entirely.
        /// </summary>
        protected abstract string ReadUnityLog();

        public abstract void Report(string message);

        protected CheckRunner() {}

        /// <summary>
        /// The check list must hold at least one entry, because its first element is read to name
        /// the first test.
        /// </summary>
        protected CheckRunner(ActionSource manager, CheckContext props)
        {
            Global.LogFilter = manager.Aborted;
            this.Actions = manager;
            this.Actions.context = this;
            this.Context = props;
            this.CurrentIndex = 0;
            this.Checks = this.Actions.Get(this.Context);
            // The log file is opened only on these desktop editor and player platforms.
            // LogFileWriter.Close is still called at the end of every run.
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.LinuxPlayer:
                    {
                        LogFileWriter.Open("checklog.txt", false);
                        break;
                    }
            }

            Global.LogInfo(string.Empty, null);
            Global.LogInfo("-------------------------- RunCheck Output --------------------------", null);
            Global.LogInfo(string.Empty, null);
            Global.LogInfo(StartedMessage, null);

            this.CurrentTestName = Checks[this.CurrentIndex].Describe();

            this.ReportStarted();

            // Teardown runs after the first test has already been reported as started.
            this.Context.Teardown();
        }

        /// <summary>
        /// The new checks go in at CurrentIndex, so they run before the current check, in the order
        /// given. For example, at index 2, inserting A and B puts A at 2, B at 3 and the old check
        /// at 4. The test name is then refreshed without reporting a start.
        /// </summary>
        public void InsertChecks(List<TimedCheck> actions)
        {
            if (actions == null || actions.Count == 0)
            {
                return;
            }

            int listIndex = this.CurrentIndex;

            foreach (var action in actions)
            {
                this.Checks.Insert(listIndex++, action);
            }

            this.CurrentTestName = this.Checks[this.CurrentIndex].Describe();
        }

        /// <summary>
        /// Increments past the current check first, then walks to the end of the list and reports
        /// each new non-empty test name as ignored. It leaves CurrentIndex equal to Checks.Count,
        /// so IsComplete becomes true.
        /// </summary>
        protected void AdvanceToNextTest()
        {
            this.CurrentIndex++;
            while (this.CurrentIndex < this.Checks.Count)
            {
                string newTestName = this.Checks[this.CurrentIndex].Describe();
                if (!string.IsNullOrEmpty(newTestName) && newTestName != this.CurrentTestName)
                {
                    this.CurrentTestName = newTestName;
                    this.Diagnostics();
                }
                this.CurrentIndex++;
            }
        }

        /// <summary>
        /// Outside the editor the message carries status FAILURE, but neither Failed nor Passed is
        /// changed here.
        /// </summary>
        protected void ReportCancelled()
        {
            string cancelComment = "Detected cancel message. Cancel RunCheck without error.";
            if (this.IsEditorOnly)
            {
                Global.LogInfo(cancelComment, null);
            }
            else
            {
                this.Report("##teamcity[message text='" + cancelComment + "' status='FAILURE']");
            }
        }

        /// <summary>
        /// Reports the current test as ignored. The editor line uses a 1-based position, and drops
        /// the name suffix when the name is "RunCheck".
        /// </summary>
        protected void Diagnostics()
        {
            if (this.IsEditorOnly)
            {
                Global.LogInfo("Ignoring Test " + (CurrentIndex + 1) + " of " + this.Checks.Count + (this.CurrentTestName != "RunCheck" ? (": " + this.CurrentTestName) : string.Empty), null);
            }
            else
            {
                this.Report("##teamcity[testIgnored name='" + this.CurrentTestName + "']");
            }
        }

        protected void ReportMessage(string logMessage)
        {
            this.Report(string.Format("##teamcity[message text='{0}']", LogFileWriter.Escape(logMessage)));
        }

        /// <summary>
        /// Passing false keeps TeamCity silent when the next check continues the same test. The
        /// editor log line is written either way.
        /// </summary>
        protected void ReportStarted(bool reportTeamCity = true)
        {
            if (this.IsEditorOnly)
            {
                Global.LogInfo("Starting Test " + (CurrentIndex + 1) + " of " + this.Checks.Count + (this.CurrentTestName != "RunCheck" ? (": " + this.CurrentTestName) : string.Empty), null);
            }
            else if (reportTeamCity)
            {
                this.Report("##teamcity[testStarted name='" + this.CurrentTestName + "']");
            }
        }

        /// <summary>
        /// The editor gets no finish line; only TeamCity sees test boundaries.
        /// </summary>
        protected void ReportFinished()
        {
            if (!this.IsEditorOnly)
            {
                this.Report("##teamcity[testFinished name='" + this.CurrentTestName + "']");
            }
        }

        /// <summary>
        /// Outside the editor, the failure message carries the 1-based check number and the check's
        /// ToString. The details carry the escaped last error, and the test is closed with
        /// testFinished.
        /// </summary>
        protected void ReportFailed()
        {
            if (this.IsEditorOnly)
            {
                Global.LogInfo("Test failed " + (CurrentIndex + 1) + " of " + this.Checks.Count, null);
            }
            else
            {
                string escapedMessage = LogFileWriter.Escape(Global.LastErrorMessage);

                this.Report("##teamcity[testFailed name='" + this.CurrentTestName + "' message='Action failed. nr=" + (CurrentIndex + 1) + " " + this.Checks[CurrentIndex] + "' details='" + escapedMessage + "']");

                this.ReportFinished();
            }
        }

        /// <summary>
        /// Moves to the next check. If that check's description is non-empty and differs, the
        /// current test is finished and a new one started, with Actions.Report for the completed
        /// check in between. For example, descriptions "S: a", "S: a", "S: b": the step from 0 to 1
        /// stays in "S: a", and the step from 1 to 2 finishes it and starts "S: b".
        /// </summary>
        protected virtual void Advance()
        {
            int currentActionIndex = CurrentIndex;
            var action = this.Checks[CurrentIndex];

            this.CurrentIndex++;

            if (this.CurrentIndex < Checks.Count)
            {
                bool startNewTest = false;
                string newTestName = this.Checks[this.CurrentIndex].Describe();

                if (!string.IsNullOrEmpty(newTestName) && newTestName != this.CurrentTestName)
                {
                    this.ReportFinished();
                    this.CurrentTestName = newTestName;
                    startNewTest = true;
                }

                this.Actions.Report(action, currentActionIndex);

                this.ReportStarted(startNewTest);
            }
            else
            {
                // At the last check there is no next test, so only the report and the finish are
                // emitted.
                this.Actions.Report(action, currentActionIndex);

                this.ReportFinished();
            }
        }

        /// <summary>
        /// Trims the log to content beginning with the first occurence of the start token for the RunCheck, ensuring no logs from a previous states are reported as failures.
        /// </summary>
        protected string TrimLog(string log)
        {
            string[] patternsToBeRemoved =
                new[]
                {
                    "FALSE != getCursorPositionResult", "Unsupported", "Unloading", "Platform assembly", "System memory in use",
                    "Non platform assembly", "Unloading", "Operation took"
                };
            // LastIndexOf makes the most recent start marker win. Without any marker the log is
            // returned untrimmed.
            int startIndex = log.LastIndexOf(StartedMessage);
            if (startIndex < 0)
            {
                return log;
            }
            log = log.Substring(startIndex);

            // Aggregate feeds the log through each pattern's removal in turn. The Mac branch
            // expects \n line endings and the other branch \r\n.
            return Global.IsMacPlatform()
                ? patternsToBeRemoved.Aggregate(log, Discard)
                : patternsToBeRemoved.Aggregate(log, WindowsDiscard);
        }

        /// <summary>
        /// Returns null if the log content is valid and an non null error message on failure.
        /// </summary>
        protected string ValidateLog(string log)
        {
            // Lines before a start marker are ignored. At a marker, the blank lines are consumed
            // along with the next non-blank line. Reading then continues up to and including the
            // second blank line, or the end of the text. Every line after that header is checked
            // against LogPatterns. The result is an error string, or null when the text is
            // accepted.
            using (var reader = new StringReader(log))
            {
                bool foundStartPattern = false;

                while (true)
                {
                    string logLine = reader.ReadLine();
                    if (logLine == null)
                    {
                        break;
                    }

                    if (logLine.Contains(StartedMessage))
                    {
                        // skip blank lines up until the first log file content.
                        while (reader.ReadLine() == string.Empty)
                        {
                        }
                        int i = 0;
                        while (i < 2)
                        {
                            string blankLine = reader.ReadLine();
                            if (blankLine == null)
                                break;
                            if (blankLine == string.Empty)
                                i++;
                        }
                        foundStartPattern = true;
                        continue;
                    }

                    if (!foundStartPattern)
                    {
                        continue;
                    }

                    bool blockIsValid = false;
                    // The first pattern the line starts with wins, so list order matters.
                    // SkipCount is the block length including the matched line; for example, 4
                    // consumes the matched line plus three more.
                    foreach (LogPattern report in LogPatterns)
                    {
                        if (logLine.StartsWith(report.Pattern))
                        {
                            for (int i = 1; i < report.SkipCount; ++i)
                            {
                                reader.ReadLine();
                            }
                            blockIsValid = true;
                            break;
                        }
                    }

                    if (!blockIsValid)
                    {
                        return "Unrecognized log line found: \n" + logLine;
                    }
                }

                if (!foundStartPattern)
                {
                    return "Start pattern 'Run check started...' not found";
                }
                return null;
            }
        }

        /// <summary>
        /// Defines log output lines that are allowed in the checked log.
        /// </summary>
        protected List<LogPattern> LogPatterns = new List<LogPattern>(new[]
        {
            new LogPattern("FALSE != getCursorPositionResult", 4),
            new LogPattern("Unsupported: ", 1),
            new LogPattern("Unloading ", 1),
            new LogPattern("Platform assembly: ", 1),
            new LogPattern("System memory in use: ", 1),
            new LogPattern("EditorUpdateCheck: ", 1),
            new LogPattern("Shader warmup: ", 1),
            new LogPattern(string.Empty, 1),
            new LogPattern("Unloading", 1),
            new LogPattern("Operation took", 1),
        });

        /// <summary>
        /// True only inside the editor without batch mode. In that case the reports go to
        /// Global.LogInfo instead of TeamCity messages.
        /// </summary>
        public bool IsEditorOnly
        {
            get
            {
                return Application.isEditor && !Global.IsBatchMode();
            }
        }

        /// <summary>
        /// Becomes true only after Execute has run at the end of Update.
        /// </summary>
        public bool IsRunning { get { return this.runningFirstTime; } protected set { this.runningFirstTime = value; } }

        /// <summary>
        /// Removes text from the pattern up to the first ')' that is directly followed by a
        /// newline. For example, "Unloading 5 assets (0.1 ms)\n" disappears completely. If that
        /// first ')' is not followed by a newline, nothing is removed at that spot.
        /// </summary>
        private static string Discard(string text, string pattern)
        {
            return Regex.Replace(text, pattern + @"[^\)]*\)\n", string.Empty);
        }

        private static string WindowsDiscard(string text, string pattern)
        {
            return Regex.Replace(text, pattern + @"[^\)]*\)\r\n", string.Empty);
        }

        public virtual void Update()
        {
            if (this.Checks == null)
            {
                Global.LogError("mTestActions is null", null);
                return;
            }
            if (this.IsComplete || this.Failed)
            {
                return;
            }

            // Logging stays silenced while checks run and is restored only after the end-of-run
            // block.
            Global.IsLogSilenced = true;

            if (this.CurrentIndex >= this.Checks.Count)
            {
                return;
            }

            bool failed;
            // Passed receives the check's completed flag, so a check that is still running leaves
            // Passed false and runs again on the next Update.
            this.Checks[this.CurrentIndex].Run(out this.Passed, out failed, this);

            // An error containing the DescribeTarget text turns this step into a cancel. The
            // current test is finished, the remaining tests are reported as ignored, and
            // IsComplete becomes true.
            if (this.Context.DescribeTarget() != null && Global.HasLoggedError)
            {
                string testFailureMessage = this.Context.DescribeTarget();

                if (Global.LastErrorMessage.Contains(testFailureMessage))
                {
                    failed = false;
                    this.Passed = true;
                    this.Cancelled = true;
                    this.ReportCancelled();
                    this.ReportFinished();
                    this.AdvanceToNextTest();
                }
            }

            // if Test Passed and Test Failed at the same time, Test Failed rules
            if (failed)
            {
                this.Failed = true;
                this.ReportFailed();
            }
            else if (this.Passed && !this.Cancelled)
            {
                // The index advances only when the check completed and the run was not cancelled;
                // otherwise the same check is run again next call.
                this.Advance();
            }

            // This block runs once, on the Update that completes or fails the run, because later
            // calls return at the guard above. After a failure, AdvanceToNextTest reports the
            // remaining tests as ignored.
            if (this.IsComplete || this.Failed)
            {
                this.AdvanceToNextTest();

                Global.LogInfo(FinishedMessage, null);

                // The log check is skipped in the editor and after a cancel.
                if (!this.IsEditorOnly && !this.Cancelled)
                {
                    string trimmedLog = this.ReadUnityLog();
                    if (!string.IsNullOrEmpty(trimmedLog))
                    {
                        this.Report("##teamcity[testStarted name='Check Unity Log']");

                        string trimmingError = ValidateLog(trimmedLog);
                        // A run that has already failed also prints both logs and reports the log
                        // test as failed. In that case trimmingError may be null and is replaced
                        // with an empty string.
                        if (trimmingError != null || this.Failed)
                        {
                            this.Failed = true;

                            Global.LogInfo("##teamcity[blockOpened name='Trimmed Log']", null);
                            Global.LogInfo("-------------------------- trimmed log --------------------------", null);
                            Global.LogInfo(string.Empty, null);
                            Global.LogInfo(TrimLog(trimmedLog), null);
                            Global.LogInfo("##teamcity[blockClosed name='Trimmed Log']", null);

                            Global.LogInfo("##teamcity[blockOpened name='Full Log']", null);
                            Global.LogInfo("--------------------------- full log ----------------------------", null);
                            Global.LogInfo(string.Empty, null);
                            Global.LogInfo(trimmedLog, null);
                            Global.LogInfo("##teamcity[blockClosed name='Full Log']", null);

                            string logString = LogFileWriter.Escape(TrimLog(trimmedLog));
                            this.Report("##teamcity[testFailed name='Check Unity Log' message='SPAM or Errors found in the Unity Log. Please Investigate. " + LogFileWriter.Escape(trimmingError ?? string.Empty) + "' details='" + logString + "']");
                        }

                        Report("##teamcity[testFinished name='Check Unity Log']");
                    }
                }

                // Setup runs before the log file is closed and before the subclass's Execute.
                this.Context.Setup();

                LogFileWriter.Close();

                this.Execute();

                Global.IsLogSilenced = false;

                this.IsRunning = true;
            }
        }

        protected abstract void Execute();

        /// <summary>
        /// An allowed log line prefix, paired with the number of lines its block spans.
        /// </summary>
        protected struct LogPattern
        {
            private readonly int numberOfMergedLines;
            private readonly string trigger;

            public LogPattern(string trigger, int numberOfMergedLines)
            {
                this.trigger = trigger;
                this.numberOfMergedLines = numberOfMergedLines;
            }

            public int SkipCount { get { return this.numberOfMergedLines; } }
            public string Pattern { get { return this.trigger; } }
        }
    }
}
