using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Threading;
using Newtonsoft.Json;

namespace XbrlConverter.XbrlCsv
{
    public class XbrlCsvValidator
    {
        public const string JAR_FILE_NAME = "xbrlcsvconverter.jar";
        public const string XBRLCSVCONVERTER_APP_LOG = "xbrlcsvconverter.log";
        public const string APP_LOG = "XbrlCsv.log";

        /// <summary>
        /// Port text used in every request URL and passed to java as -Dserver.port; the constructor
        /// overwrites the 8080 default.
        /// </summary>
        public string httpPort = "8080";

        /// <summary>
        /// Static, so one HttpClient serves all instances; each request still goes to the
        /// instance's own port.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        private XbrlCsvValidatorConfig config;
        /// <summary>
        /// Last java process started by Validate; it is not cleared when it exits, so later kills
        /// go by its stored Id.
        /// </summary>
        private Process process;
        private Action<ProgressStatus> progressChangedAction;
        private Action<List<LogRecord>> logRecordsAppendedAction;
        private Action<bool> runningStatusChangedAction;
        private ILogService logService;
        private bool isRunning = false;

        /// <summary>
        /// Records received from the checker; Validate replaces it with a new queue on each run.
        /// </summary>
        private ConcurrentQueue<LogRecord> log = new ConcurrentQueue<LogRecord>();

        public XbrlCsvValidator(int httpPort)
        {
            this.httpPort = httpPort.ToString();
        }

        public Action<ProgressStatus> ProgressChangedAction
        {
            set { this.progressChangedAction = value; }
            get { return this.progressChangedAction; }
        }

        public Action<List<LogRecord>> LogRecordsAppendedAction
        {
            set { this.logRecordsAppendedAction = value; }
            get { return this.logRecordsAppendedAction; }
        }
        public Action<bool> RunningStatusChangedAction
        {
            set { this.runningStatusChangedAction = value; }
            get { return this.runningStatusChangedAction; }
        }

        /// <summary>
        /// Never returns null: when nothing is set, the first read creates and keeps a
        /// DummyLogService, so messages are dropped; setting null brings this back on the next
        /// read.
        /// </summary>
        public ILogService LogService
        {
            get
            {
                if (this.logService == null)
                {
                    this.logService = new DummyLogService();
                }
                return this.logService;
            }

            set
            {
                this.logService = value;
            }
        }

        /// <summary>
        /// Sends the start request up to 10 times, one second apart, while the checker's web server
        /// comes up.
        /// </summary>
        public void ValidationStart()
        {
            // Tries 0 to 9; a failed try other than the last is logged at Debug and followed by a
            // one-second sleep, so the retries add up to about 9 s plus request time. A failure on
            // try 9 is rethrown wrapped in ValidationProcessNotStartedException.
            var RETRIES_COUNT = 10;
            for (int i = 0; i < RETRIES_COUNT; i++)
            {
                try
                {
                    // Blocks the calling thread on the async call; any exception, including a
                    // non-success HTTP status, counts as a failed try.
                    client.GetStringAsync(("http://127.0.0.1:" + httpPort + "/xbrl-csv/start")).GetAwaiter().GetResult();
                    break;
                } 
                catch (Exception e) {
                    if(i == RETRIES_COUNT - 1)
                    {
                        throw new ValidationProcessNotStartedException($"Не удалостсь запустить процесс после {RETRIES_COUNT} попыток", e);
                    }
                    LogService.Write($"Не удалостсь запустить процесс попытка № {i} " + e.Message, LogLevelEnum.Debug);
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Reads /xbrl-csv/log, decodes the body as UTF-8 and parses a JSON array of LogRecord. A
        /// body of JSON null yields null, and the Count read in ReceiveLogRecords then throws,
        /// which ends polling with ERROR_LOG_RECORD.
        /// </summary>
        public async Task<List<LogRecord>> GetLog()
        {
            var result = await client.GetByteArrayAsync(("http://127.0.0.1:" + httpPort + "/xbrl-csv/log"));
            return JsonConvert.DeserializeObject<List<LogRecord>>(Encoding.UTF8.GetString(result));
        }

        /// <summary>
        /// Reads /xbrl-csv/progress the same way and parses one ProgressStatus object.
        /// </summary>
        public async Task<ProgressStatus> GetProgress()
        {
            var result = await client.GetByteArrayAsync(("http://127.0.0.1:" + httpPort + "/xbrl-csv/progress"));
            return JsonConvert.DeserializeObject<ProgressStatus>(Encoding.UTF8.GetString(result));
        }

        /// <summary>
        /// Builds the java argument text: the -jar and port options, the quoted jar path, the three
        /// quoted input paths, then one flag for each config value that is set; null values leave
        /// their flag out. It uses its config and httpPort parameters, not the fields. Example:
        /// empty directory, port 8080, a.zip, s.json, t.zip, draft 7 true, MaxNumberOfErrors 5 and
        /// severity INFO give ` -jar  -Dserver.port=8080 "xbrlcsvconverter.jar" -p "a.zip" -s
        /// "s.json" -x "t.zip" -draft7 True -me 5 -lv INFO`.
        /// </summary>
        private string GetCmdLine(string packageFileName, string schemaFileName, string taxonomyFileName, XbrlCsvValidatorConfig config, string programmWorkingDirectory = "", string httpPort = "8080")
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" -jar ");

            sb.Append(" -Dserver.port=").Append(httpPort);

            // Имя jar
            sb.Append(" ").Append("\"").Append(Path.Combine(programmWorkingDirectory, XbrlCsvValidator.JAR_FILE_NAME)).Append("\"");

            // package
            sb.Append(" -p ").Append("\"").Append(packageFileName).Append("\"");

            // schema
            sb.Append(" -s ").Append("\"").Append(schemaFileName).Append("\"");

            // taxonomy
            sb.Append(" -x ").Append("\"").Append(taxonomyFileName).Append("\"");

            // json draft 7
            if (config.CheckJsonDraft7 != null)
            {
                // bool.ToString writes True or False with a capital first letter.
                sb.Append(" -draft7 ").Append(config.CheckJsonDraft7.Value.ToString());
            }

            // outer formulas
            if (config.UseOuterFormulas != null)
            {
                sb.Append(" -of ").Append(config.UseOuterFormulas.Value.ToString());
            }

            // max number of errors
            if (config.MaxNumberOfErrors != null)
            {
                sb.Append(" -me ").Append(config.MaxNumberOfErrors.Value.ToString());
            }

            // The number of threads
            if (config.NumberOfTreads != null)
            {
                sb.Append(" -t ").Append(config.NumberOfTreads.Value.ToString());
            }

            // The number of records per thread (Csv)
            if (config.CsvRecordsPerThread != null)
            {
                sb.Append(" -n ").Append(config.CsvRecordsPerThread.Value.ToString());
            }

            // -l 
            if (!string.IsNullOrEmpty(config.LogFileName))
            {
                sb.Append(" -l ").Append(config.LogFileName);
            }

            // -sl
            if (!string.IsNullOrEmpty(config.SystemLogFileName))
            {
                sb.Append(" -sl ").Append(config.SystemLogFileName);
            }

            // -lv
            if (config.SystemLogSeverity != null)
            {
                // The config constructor turns a null severity into INFO, so configs built through
                // it always emit this flag, e.g. -lv WARN.
                sb.Append(" -lv ").Append(config.SystemLogSeverity.Value.ToString());
            }

            // -va
            if (config.ValueAssertions != null && config.ValueAssertions.Length > 0)
            {
                // Joined with commas inside brackets: assertions a and b give ` -va [a,b]`; an
                // empty array adds nothing.
                sb.Append(" -va ").Append("[").Append(string.Join(",", config.ValueAssertions)).Append("]");
            }

            var cmd = sb.ToString();

            // The whole argument text is logged at Info before java is started.
            LogService.Write(cmd, LogLevelEnum.Info);

            return cmd;
        }

        /// <summary>
        /// Kills a process tree depth-first: it lists the direct children of pid with an OS tool,
        /// recurses into each child, then kills pid itself and waits for it to exit. On Windows,
        /// wmic prints ProcessId=N lines; on Linux, ps and awk print one pid per line. On any other
        /// platform nothing happens. A child line that is not a number makes Convert.ToInt32 throw
        /// out of this method.
        /// </summary>
        private static void KillProcessAndChildrens(int pid)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                Process processDiagnosticTools = new Process();
                processDiagnosticTools.StartInfo.FileName = "wmic";
                processDiagnosticTools.StartInfo.RedirectStandardOutput = true;
                processDiagnosticTools.StartInfo.UseShellExecute = false;
                processDiagnosticTools.StartInfo.Arguments = "process where \"ParentProcessId=" + pid.ToString() + "\" get processid /format:list";
                processDiagnosticTools.Start();
                processDiagnosticTools.WaitForExit();

                List<String> childPids = new List<string>();

                // Output is read only after the tool has exited.
                while (!processDiagnosticTools.StandardOutput.EndOfStream)
                {
                    // Each line is split on '='; lines without '=', such as the blank lines of the
                    // list format, are skipped.
                    string[] parts = processDiagnosticTools.StandardOutput.ReadLine().Split('=');
                    // Each output line is split on '='. Lines without '=', such as the blank lines
                    // of the list format, are skipped.
                    if (parts.Length > 1)
                        childPids.Add(parts[1]);
                }

                if (childPids.Count > 0)
                {
                    foreach (string cpid in childPids)
                    {
                        KillProcessAndChildrens(Convert.ToInt32(cpid));
                    }
                }

                try
                {
                    // The parent is killed only after all its children. A pid that is already gone
                    // makes GetProcessById throw ArgumentException, which is caught.
                    Process proc = Process.GetProcessById(pid);
                    if (!proc.HasExited)
                    {
                        proc.Kill();
                        proc.WaitForExit();
                    }
                }
                catch (ArgumentException)
                {
                    // Process already exited.
                }


            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                Process processDiagnosticTools = new Process();
                processDiagnosticTools.StartInfo.FileName = "bash";
                processDiagnosticTools.StartInfo.RedirectStandardOutput = true;
                // ps without headers lists processes whose parent is pid, and awk keeps the first
                // column, the child pid.
                processDiagnosticTools.StartInfo.Arguments = "-c \"ps --no-headers --ppid " + pid.ToString() + " | awk -F' ' '{print $1; }'\"";
                processDiagnosticTools.Start();
                processDiagnosticTools.WaitForExit();
                List<String> childPids = new List<string>();
                while (!processDiagnosticTools.StandardOutput.EndOfStream)
                {
                    childPids.Add(processDiagnosticTools.StandardOutput.ReadLine());
                }
                if (childPids != null)
                {
                    foreach (string cpid in childPids)
                    {
                        KillProcessAndChildrens(Convert.ToInt32(cpid));
                    }
                }
                try
                {
                    Process proc = Process.GetProcessById(pid);
                    if (!proc.HasExited)
                    {
                        proc.Kill();
                        proc.WaitForExit();
                    }
                }
                catch (ArgumentException)
                {
                    // Process already exited.
                }
            }
        }

        /// <summary>
        /// Kills the tree of the java process from the last Validate call; it does nothing if
        /// Validate never started one, and any error is swallowed.
        /// </summary>
        public void KillValidationProcess()
        {
            try
            {
                if (this.process != null)
                {
                    KillProcessAndChildrens(this.process.Id);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts one check and returns once /start has succeeded; the results arrive through
        /// ReceiveLogRecords. It kills the previous child tree, then every java process whose
        /// command line names the jar, including ones started by other instances on other ports,
        /// then launches java. Cleanup errors are swallowed; launch errors set IsRunning back to
        /// false, are logged at Error and are rethrown.
        /// </summary>
        public void Validate(string packageFileName
            , string schemaFileName
            , string taxonomyFileName
            , XbrlCsvValidatorConfig config
            , string programmWorkingDirectory = ""
            , string logFolderPath = ""
            )
        {
            // Stored for ReceiveLogRecords, which reads MaxNumberOfErrors from it.
            this.config = config;

            try
            {
                if (this.process != null)
                {
                    KillProcessAndChildrens(this.process.Id);
                }
            }
            catch (Exception)
            {
            }


            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    Process processDiagnosticTools = new Process();
                    processDiagnosticTools.StartInfo.FileName = "wmic";
                    processDiagnosticTools.StartInfo.RedirectStandardOutput = true;
                    processDiagnosticTools.StartInfo.UseShellExecute = false;
                    // Selects java.exe processes whose command line contains the jar name and
                    // prints their ids in list format.
                    processDiagnosticTools.StartInfo.Arguments = "process where \"name='java.exe' and commandline like '%xbrlcsvconverter.jar%'\" get processid /format:list";
                    processDiagnosticTools.Start();
                    processDiagnosticTools.WaitForExit();

                    List<String> pids = new List<string>();

                    while (!processDiagnosticTools.StandardOutput.EndOfStream)
                    {
                        string[] parts = processDiagnosticTools.StandardOutput.ReadLine().Split('=');
                        if (parts.Length > 1)
                            pids.Add(parts[1]);
                    }

                    if (pids.Count > 0)
                    {
                        foreach (string p in pids)
                        {
                            KillProcessAndChildrens(Convert.ToInt32(p));
                        }
                    }

                    if (pids.Count > 0)
                    {
                        foreach (string p in pids)
                        {
                            KillProcessAndChildrens(Convert.ToInt32(p));
                        }
                    }
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    Process processDiagnosticTools = new Process();
                    processDiagnosticTools.StartInfo.FileName = "/bin/bash";
                    processDiagnosticTools.StartInfo.RedirectStandardOutput = true;
                    processDiagnosticTools.StartInfo.UseShellExecute = false;
                    // Lists every process with pid, command and full command line, keeps lines
                    // that contain both java and the jar name, and prints the pid column.
                    processDiagnosticTools.StartInfo.Arguments = "-c \"ps -A --format='pid comm cmd' | grep java | grep xbrlcsvconverter.jar | awk '{print $1; }'\"";
                    processDiagnosticTools.Start();
                    processDiagnosticTools.WaitForExit();


                    List<String> pids = new List<string>();

                    while (!processDiagnosticTools.StandardOutput.EndOfStream)
                    {
                        pids.Add(processDiagnosticTools.StandardOutput.ReadLine());
                    }

                    if (pids.Count > 0)
                    {
                        foreach (string p in pids)
                        {
                            KillProcessAndChildrens(Convert.ToInt32(p));
                        }
                    }
                }

            }
            catch (Exception)
            {
            }

            // Set before launch, so RunningStatusChangedAction reports true; the catch below
            // resets it.
            this.IsRunning = true;
            try
            {
                // A fresh queue for each run, so records from an earlier run are not mixed in.
                log = new ConcurrentQueue<LogRecord>();
                process = new Process();
                ProcessStartInfo StartInfo = new ProcessStartInfo();
                StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // The JDK is looked for under programmWorkingDirectory/jdk; with an empty
                    // directory the path stays relative, e.g. jdk\bin\java.exe.
                    StartInfo.FileName = Path.Combine(programmWorkingDirectory, "jdk\\bin\\java.exe");
                }
                else
                {

                    StartInfo.FileName = Path.Combine(programmWorkingDirectory, "jdk/bin/java");
                }
                StartInfo.CreateNoWindow = true;
                // When given, this becomes the java process's working directory, so relative paths
                // in its arguments resolve against it. That includes the jar path when
                // programmWorkingDirectory is empty.
                if (!string.IsNullOrEmpty(logFolderPath))
                {
                    StartInfo.WorkingDirectory = logFolderPath;
                }
                StartInfo.Arguments = GetCmdLine(packageFileName, schemaFileName, taxonomyFileName, config, programmWorkingDirectory, httpPort);
                process.StartInfo = StartInfo;
                process.Start();

                // A fixed three-second pause before the first /start try, on top of
                // ValidationStart's own retries.
                Thread.Sleep(3000);

                this.ValidationStart();
            }
            catch (Exception e)
            {
                IsRunning = false;
                LogService.Write("Ошибка запуска проверки xbrlcsv", LogLevelEnum.Error, e);
                throw;
            }
        }

        /// <summary>
        /// Requests /xbrl-csv/stop; any failure, e.g. the checker no longer answering, is
        /// swallowed, so the returned task never faults.
        /// </summary>
        public async Task StopValidation()
        {
            try
            {
                await client.GetStringAsync(("http://127.0.0.1:" + httpPort + "/xbrl-csv/stop"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The private setter calls RunningStatusChangedAction on every assignment, even when the
        /// value is unchanged, and on the thread doing the assignment.
        /// </summary>
        public bool IsRunning
        {
            private set {
                this.isRunning = value;
                if (this.RunningStatusChangedAction != null)
                {
                    this.RunningStatusChangedAction.Invoke(this.isRunning);
                }
            }
            get => isRunning;
        }

        /// <summary>
        /// Last snapshot read by ReceiveLogRecords; null until its first successful read in each
        /// polling run.
        /// </summary>
        public ProgressStatus Progress { get; private set; }

        /// <summary>
        /// Returns the current queue; after a new Validate call, a reference kept from before
        /// points to the old queue.
        /// </summary>
        public ConcurrentQueue<LogRecord> Log => log;

        /// <summary>
        /// Polls until the check ends, with no delay between passes. Each pass reads progress, then
        /// records, enqueues the records into Log, checks the two end conditions, then calls
        /// ProgressChangedAction and LogRecordsAppendedAction. Every exit enqueues exactly one
        /// marker record (finished, error limit or error), and finally sets IsRunning to false.
        /// </summary>
        public async Task ReceiveLogRecords()
        {
            try
            {
                Progress = null;
                while (true)
                {
                    try
                    {
                        Progress = await GetProgress();
                        List<LogRecord> logRecords = await GetLog();
                        if (logRecords.Count > 0)
                        {
                            LogService.Write("enqueue " + logRecords.Count, LogLevelEnum.Debug);
                            foreach (var logRecord in logRecords)
                            {
                                Log.Enqueue(logRecord);
                            }
                        }
                        if (Progress?.Status == ProgressStatusEnum.COMPLETED || Progress?.Status == ProgressStatusEnum.INTERRUPTED)
                        {
                            // Ending needs a poll that returns no records after COMPLETED or
                            // INTERRUPTED, so records sent after the status change are still
                            // collected. On that last pass the callbacks are not called.
                            if (logRecords.Count == 0)
                            {
                                Log.Enqueue(LogRecord.CHECK_FINISHED_LOG_RECORD);
                                break;
                            }
                        }

                        // Example: a limit of 5 with ErrorsCount 6 and an empty poll stops the
                        // check; ErrorsCount 5 does not, and a null Progress compares false.
                        // StopValidation is not awaited. If Validate never ran, config is null,
                        // this line throws and polling ends with ERROR_LOG_RECORD.
                        if (this.config.MaxNumberOfErrors != null && Progress?.ErrorsCount > this.config.MaxNumberOfErrors && logRecords.Count == 0)
                        {
                            this.StopValidation();
                            Log.Enqueue(LogRecord.MAX_ERRORS_EXCEEDED_LOG_RECORD);
                            break;
                        }

                        if (this.ProgressChangedAction != null)
                        {
                            ProgressChangedAction(Progress);
                        }

                        if (this.LogRecordsAppendedAction != null)
                        {
                            if (logRecords.Count > 0)
                            {
                                this.LogRecordsAppendedAction(logRecords);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure in a pass, such as the checker not answering, unreadable
                        // JSON or a callback throwing, ends polling here.
                        Log.Enqueue(LogRecord.ERROR_LOG_RECORD);
                        break;
                    }
                }
            }
            finally
            {
                IsRunning = false;
            }
        }
    }
}
