/*
 * Collects log lines from static calls, shows them on an interactive console with caret-digit
 * colour codes, and queues them for a timer that writes them to disk. O, W and E build a
 * LogQueueObject stamped with the caller's file, member and line. Its Origin comes from the Group
 * argument or from a name registered for the caller's source file, and the entry is added to
 * LogQueue. Every 500 ms Flush drains the queue and appends each Origin's lines to its own daily
 * file; when a GELF server is configured, it also sends each line as JSON over UDP. Setup records
 * build and runtime details and prints them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using DNA.IO;
using DNA.Utils;

namespace DefLogs {
    /// <summary>
    /// One queued log line. Message is the text that goes to the file and to GELF, while
    /// _originalmessage keeps the caller's text. _loglevel uses syslog severities as GELF does: 6
    /// for O, 4 for W and 3 for E.
    /// </summary>
    public class LogQueueObject : ICloneable {
        public string Origin;
        public String Message;
        public DateTime _date = DateTime.Now;
        public String _filename;
        public String _member;
        public Int32? _line;
        public String _originalmessage;
        public bool Processed = false;
        public int _loglevel = 6;
        /// <summary>
        /// This is a shallow copy, but every field is a string, a value type or a nullable int, so
        /// a copy shares nothing mutable.
        /// </summary>
        public object Clone() {
            return MemberwiseClone();
        }
        public override string ToString() {
            return string.Format("[{0}] {1}", Origin, Message);
        }
    }
    public class Log {
        public static string BinaryFilePath = null;
        public static string _LogFileDirectory = null;
        public static string LogFileDirectory {
            get {
                // Read once from the LogPath setting, or else the relative name Logs, which
                // GetLogFileName resolves under the executing assembly's directory.
                if(_LogFileDirectory == null) { _LogFileDirectory = DNA.Settings.GetConfigValue<string>("LogPath") ?? "Logs"; }
                return Log._LogFileDirectory;
            }
            // Assignments are ignored; the value comes only from the getter's lookup.
            set {
            }
        }

        public static string logFilePath = null;
        public static string assemblyFileName = Assembly.GetExecutingAssembly().GetName().Name;
        static string _logFileFormat = null;
        public static string logFileFormat {
            get {
                if(_logFileFormat == null) {
                    try {
                        // Double braces survive this Format as {0} and {1}, leaving a pattern that
                        // GetLogFileName fills with the Origin and the day. For service Svc this
                        // is Svc_{0}_{1}.log, which later becomes Svc_Default_ followed by the
                        // dd_MM_yyyy date and .log. If the service-name lookup throws, the
                        // assembly name is used instead.
                        _logFileFormat = string.Format("{0}_{{0}}_{{1}}.log", DNA.ServiceHelper.Default.ServiceName);
                    } catch(Exception e) {
                        _logFileFormat = string.Format("{0}_{{0}}_{{1}}.log", assemblyFileName);
                    }
                }
                return _logFileFormat;
            }
            set {
            }
        }

        public static object logLock = new object();
        public static bool SaveQuakeFormatting = true;
        public static DateTime AssemblyBuildDate;
        public static bool is64Bit;
        public static bool isNet45Plus;
        public static bool isDebug = true;
        public static bool isInteractive = Environment.UserInteractive;
        public static DateTime StartupTime = DateTime.Now;
        public static bool setupCalled = false;
        public static string appVersion = "";
        static PerformanceCounter cpuCounter = null;
        static PerformanceCounter ramCounter = null;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Setup(bool printState = true, bool saveQuakeFormatting = false) {
            // The counters are created off the calling thread. Until they exist,
            // GetCurrentCpuUsage and GetAvailableRAM print -- instead of a value.
            Task.Run(() =>
            {
                cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                ramCounter = new PerformanceCounter("Memory", "Available MBytes");
            });
            lock(PrintSetupLock) {
                // This is set before any printing because PrintStatusVerbose calls Log.O, whose
                // SetupCheck would otherwise call Setup again.
                Log.setupCalled = true;
                if(!Environment.UserInteractive) {
                    Console.OutputEncoding = Encoding.Unicode;
                }
                SaveQuakeFormatting = saveQuakeFormatting;
                Assembly a = Assembly.GetExecutingAssembly();
                AssemblyTitleAttribute t = a.GetCustomAttribute<AssemblyTitleAttribute>();
                // A title of DNA means the executing assembly is this library. In that case the
                // calling assembly is tried, then the entry assembly, and the executing assembly
                // again if there is no entry assembly. Build date and version come from whichever
                // assembly is chosen.
                if(t.Title == "DNA") {
                    a = Assembly.GetCallingAssembly();
                    t = a.GetCustomAttribute<AssemblyTitleAttribute>();
                }
                if(t?.Title == "DNA") a = Assembly.GetEntryAssembly();
                if(a == null) a = Assembly.GetExecutingAssembly();
                AssemblyBuildDate = DNA.Environment.GetLinkerTime(a, null);
                appVersion = a.GetName().Version.ToString();
                isNet45Plus = DNA.Environment.IsNet45OrNewer();
                try {
                    // Under a service, the service name replaces the assembly name in status lines
                    // and GELF fields. Any failure of that lookup leaves the assembly name in
                    // place.
                    if(DNA.ServiceHelper.Default.ServiceName != null) {
                        assemblyFileName = DNA.ServiceHelper.Default.ServiceName;
                    }
                } catch(Exception e) {
                }
                if(printState) {
                    PrintStatusVerbose();
                }
            }
        }
        public static void PrintStatusVerbose(bool starting = true) {
            if(starting) Log.O($"Starting {Log.assemblyFileName} {Log.StartupTime.ToLongDateString()} {Log.StartupTime.ToLongTimeString()}");
            // When QuakePrint writes these lines, a caret plus digit such as ^4 colours the text
            // that follows, and a bare ^ restores the normal colour.
            Log.O($"Assembly Build Date: ^4{Log.AssemblyBuildDate}^, V:^4{Log.appVersion}^, Build: {(Log.isDebug ? "^4DEBUG^" : "^5RELEASE^")}, Interactive: {(Environment.UserInteractive? "^4Yes^" : "^5No^")}, DST: {(DateTime.Now.IsDaylightSavingTime() ? "^4Yes^" : "^5No^")}");
            Log.O($"C# Env [V:^8 {Environment.Version}^] [>4.5: ^8{Log.isNet45Plus}^] [Bit: ^8{(Environment.Is64BitProcess ? "x64" : "x86")}^] Admin: ^7{DNA.Environment.IsAdministrator()}");
            int threadMinW;
            int threadMinIO;
            ThreadPool.GetMinThreads(out threadMinW, out threadMinIO);
            int threadMaxW;
            int threadMaxIO;
            ThreadPool.GetMaxThreads(out threadMaxW, out threadMaxIO);
            Log.O($"CPU Cores: ^4{Environment.ProcessorCount}^, ThreadPool: ^4{threadMinW}^-^4{threadMaxW}^ (^5{threadMinIO}^-^5{threadMaxIO}^)");
            PrintStatus();
        }
        public static void PrintStatus() {
            TimeSpan uptime = DateTime.Now - Log.StartupTime;
            String currentCpuUsage = GetCurrentCpuUsage();
            String currentRAM = GetAvailableRAM();
            int currentThreads = GetThreadCount();
            // This call goes through the object overload of O, which fills the placeholders with
            // string.Format.
            Log.O("Uptime: ^5{0}^, Cpu: ^4{1}^, Ram: ^8{2}^, Threads:^7{3}^", uptime, currentCpuUsage, currentRAM, currentThreads);
        }

        public static string GetCurrentCpuUsage() {
            // NextValue is read on every call, so each status line takes a fresh sample. A null
            // counter, before Setup's task finishes, prints --%.
            return (cpuCounter?.NextValue().ToString() ?? "--") + "%";
        }

        public static string GetAvailableRAM() {
            return (ramCounter?.NextValue().ToString() ?? "--") + "MB";
        }

        public static int GetThreadCount() {
            return Process.GetCurrentProcess().Threads.Count;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string GetLogFileName(String log = null) {
            // The directory is resolved once per process and cached in logFilePath. Only the file
            // name returned below changes per Origin and per day.
            if(logFilePath == null) {

                if(BinaryFilePath == null) BinaryFilePath = Disk.TryGetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var directory = LogFileDirectory;
                // A rooted LogPath is used as given. A relative one is joined with a backslash
                // under the directory of the executing assembly.
                if(Path.IsPathRooted(directory)) {
                    Log.logFilePath = new FileInfo(LogFileDirectory).FullName;
                } else {
                    Log.logFilePath = new FileInfo($"{BinaryFilePath}\\{(directory)}").FullName;
                }

                // If the directory cannot be created, this throws, and LogFlush treats that as a
                // failed group and requeues it.
                if(!Directory.Exists(logFilePath)) Directory.CreateDirectory(logFilePath);
                // The first file write triggers Setup, with formatting kept, if nothing has run it
                // yet.
                if(!setupCalled) Log.Setup(true, true);
                ServiceLog($"Log File Path [{log}]: {logFilePath}");
            }
            // The date is formatted on every call, so lines logged after midnight land in a new
            // file for that Origin.
            return $@"{logFilePath}\{string.Format(logFileFormat, log, DateTime.Now.ToString("dd_MM_yyyy"))}";
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void RegisterName(String logname = "Default", [System.Runtime.CompilerServices.CallerFilePath] string file = "") {
            lock(CompiledFileLogLookupLock) {
                if(!CompiledFileLogLookup.ContainsKey(file)) CompiledFileLogLookup.Add(file, logname);
                else CompiledFileLogLookup[file] = logname;
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string GetPluginName(String pluginCallerFilePath) {
            lock(CompiledFileLogLookupLock) {
                if(CompiledFileLogLookup.ContainsKey(pluginCallerFilePath)) return CompiledFileLogLookup[pluginCallerFilePath];
            }
            return "Default";
        }

        public static List<LogQueueObject> LogQueue = new List<LogQueueObject>();
        public static object LogQueueLock = new object();
        public static object LogFlushLock = new object();
        public static System.Timers.Timer BatchTimer = new System.Timers.Timer();

        public static Dictionary<string, string> CompiledFileLogLookup = new Dictionary<string, string>();
        public static object CompiledFileLogLookupLock = new object();
        public static object QuakeLock = new object();
        /// <summary>
        /// The timer starts on first use of Log, so queued lines reach disk within about half a
        /// second without an explicit Flush.
        /// </summary>
        static Log() {
            BatchTimer.Interval = 500;
            BatchTimer.Elapsed += BatchTimer_Elapsed;
            BatchTimer.Start();
        }

        private static void BatchTimer_Elapsed(object sender, ElapsedEventArgs e) {
            Log.Flush();
        }

        public static void LogFlush() {
            LogQueueObject[] LogQueueObjects = null;
            lock(LogQueueLock) {
                // The queue is swapped out under its lock and written outside it, so callers of O,
                // W and E never wait on file or network I/O.
                LogQueueObjects = LogQueue.Select(o => (LogQueueObject)o.Clone()).ToArray();
                LogQueue.Clear();
            }
            // Each Origin goes to its own file. Message already carries its own timestamp and
            // prefix. A group whose file cannot be written goes back to the queue for the next
            // flush, the other groups still go out, and the first failure is thrown at the end.
            var groups = LogQueueObjects.GroupBy(o => o.Origin).ToList();
            Exception failure = null;
            foreach(var logGroup in groups) {
                try {
                    var filepath = GetLogFileName(logGroup.Key);
                    var printmessages = logGroup.Select(o => o.Message).ToArray();
                    if(printmessages != null && printmessages.Length > 0) {
                        lock(logLock) {
                            File.AppendAllLines(filepath, printmessages);
                        }
                    }
                } catch(Exception e) {
                    // Reinserting at the front keeps the failed lines ahead of any logged since
                    // the snapshot, so file order holds when they are retried.
                    lock(LogQueueLock) LogQueue.InsertRange(0, logGroup);
                    failure = failure ?? e;
                    continue;
                }

                // GELF runs only after the file write succeeded. A GELF failure is not requeued,
                // since retrying the group would append its lines to the file a second time.
                try {
                    if(GELF.GELFServerAddress != null) {
                        var gelfObjects = logGroup.Select(o => GELF.Build(o));
                        foreach(var gelfObject in gelfObjects) gelfObject.Send();
                    }
                } catch(Exception e) {
                    failure = failure ?? e;
                }
            }
            // Rethrowing through ExceptionDispatchInfo keeps the original exception's stack trace.
            if(failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ServiceLog(string message) {
            // This always uses Logs under BinaryFilePath, whatever LogPath says, and writes at
            // once instead of queueing. GetLogFileName sets BinaryFilePath before calling here.
            if(ServiceLogDirectory == null) {
                ServiceLogDirectory = $"{BinaryFilePath}\\Logs";
                if(!Directory.Exists(ServiceLogDirectory)) Directory.CreateDirectory(ServiceLogDirectory);
            }
            File.AppendAllText($"{ServiceLogDirectory}\\ServiceLog_{DateTime.Now.ToString("dd_MM_yyyy")}.log", $"[{DateTime.Now.ToLongDateString()} {DateTime.Now.ToLongTimeString()}] {message}\n");
        }

        public static String ServiceLogDirectory = null;
        public static void Flush() {
            // LogFlushLock serialises timer ticks, which run on pool threads, with direct calls,
            // so two flushes never write groups at once.
            lock(LogFlushLock) {
                Log.LogFlush();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string QuakePrint(LogQueueObject lqo, ConsoleColor original = ConsoleColor.White, bool write = true) {
            return QuakePrint(lqo.Message, original, write, lqo.Origin);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string QuakePrint(string message, ConsoleColor original = ConsoleColor.White, bool write = true, String prefix = null) {
            // The [Origin] prefix goes only to the console, and the returned text leaves it out.
            if(prefix != null && write) {
                Console.Write("[{0}] ", prefix);
            }
            List<String> rawString = new List<string>();
            if(message.Contains('^')) {
                var substrings = message.Split('^').ToList();
                for(var i = 0; i < substrings.Count; i++) {

                    // A piece is a colour code when it starts with a digit and follows a caret.
                    // The first piece counts only if the message itself began with a caret;
                    // otherwise it came before any caret.
                    if(substrings[i].Length > 0 && Char.IsNumber(substrings[i][0]) && (i != 0 || message.StartsWith("^"))) {
                        // The digit plus 6 indexes ConsoleColor: ^4 gives 10, Green; ^8 gives 14,
                        // Yellow; ^0 gives 6, DarkYellow.
                        int newColor = substrings[i][0] + 6 - 48;
                        String substring = substrings[i].Substring(1);
                        rawString.Add(substring);
                        if(write) {
                            Console.ForegroundColor = (ConsoleColor)newColor;
                            Console.Write(substring);
                        }
                        continue;
                    }
                    // A piece with no leading digit switches back to the original colour; this
                    // includes the empty piece or plain text after a closing ^. For a ^4b^ c, the
                    // console shows b in green, and the returned text is a b c with all codes
                    // removed.
                    String normalstring = substrings[i];
                    rawString.Add(normalstring);
                    if(write) {
                        Console.ForegroundColor = original;
                        Console.Write(normalstring);
                    }
                }
                if(write) Console.WriteLine();
            } else {
                // A message with no caret is written and returned unchanged.
                if(write) Console.WriteLine(message);
                return message;
            }
            return string.Join("", rawString);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void O(object message,
            object T1 = null, object T2 = null, object T3 = null, object T4 = null, object T5 = null, object T6 = null,
                         object T7 = null, object T8 = null, object T9 = null, object T10 = null, object T11 = null,
                         object T12 = null, object T13 = null, object T14 = null, object T15 = null, object T16 = null,
                         [System.Runtime.CompilerServices.CallerFilePath] string file = "",[System.Runtime.CompilerServices.CallerMemberName] string member = "",
                         [System.Runtime.CompilerServices.CallerLineNumber] int line = 0, String Group = null) {
            // The 16 optional values feed string.Format. A placeholder whose value was not
            // supplied formats as empty, and a null message logs an empty line.
            O(string.Format(message?.ToString() ?? "", new object[] { T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16 }) ,file,member,line,Group);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void O(string message,
            [System.Runtime.CompilerServices.CallerFilePath] string file = "",[System.Runtime.CompilerServices.CallerMemberName] string member = "",
            [System.Runtime.CompilerServices.CallerLineNumber] int line = 0, String Group = null) {
            LogQueueObject lqo = new LogQueueObject() {
                Message = $"{DateTime.Now.ToLongTimeString()} {message}",
                Origin = Group ?? GetPluginName(file),
                _filename = file,
                _member = member,
                _line = line,
                _originalmessage = message,
                _loglevel = 6
            };
            if(Environment.UserInteractive) {

                SetupCheck(lqo);

                // QuakeLock keeps concurrent callers from interleaving colour changes with each
                // other's text. The caller's colour is restored afterwards.
                lock (QuakeLock) {
                    ConsoleColor origin = Console.ForegroundColor;
                    var result = QuakePrint(lqo, origin);
                    Console.ForegroundColor = origin;
                    // With SaveQuakeFormatting off, the file and GELF get the text with codes
                    // stripped. With it on, they keep the codes as written.
                    if(!Log.SaveQuakeFormatting) lqo.Message = result;
                }
            } else if(!Log.SaveQuakeFormatting) {
                // Without a console, QuakePrint only strips the codes and writes nothing.
                lqo.Message = QuakePrint(lqo, ConsoleColor.White, false);
            }
            lock (Log.LogQueueLock) {
                // The line reaches disk at the next flush, not here.
                Log.LogQueue.Add(lqo);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetupCheck(LogQueueObject lqo) {
            // This runs only when CommandLineProcessor.LogBeforeCommandLine is set and Setup has
            // not run. It then sets up with formatting kept and flushes at once instead of waiting
            // for the timer.
            if(CommandLineProcessor.LogBeforeCommandLine && !Log.setupCalled) {
                    Log.Setup(true, true);
                    Log.Flush();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void W(object message,
                         object T1 = null, object T2 = null, object T3 = null, object T4 = null, object T5 = null, object T6 = null,
                         object T7 = null, object T8 = null, object T9 = null, object T10 = null, object T11 = null,
                         object T12 = null, object T13 = null, object T14 = null, object T15 = null, object T16 = null,
                         [System.Runtime.CompilerServices.CallerFilePath] string file = "", [System.Runtime.CompilerServices.CallerMemberName] string member = "",
                         [System.Runtime.CompilerServices.CallerLineNumber] int line = 0, String Group = null) {
            W(string.Format(message?.ToString() ?? "", new object[] { T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16 }), file, member, line, Group);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void W(string message,
            [System.Runtime.CompilerServices.CallerFilePath] string file = "", [System.Runtime.CompilerServices.CallerMemberName] string member = "",
                     [System.Runtime.CompilerServices.CallerLineNumber] int line = 0, String Group = null) {
            LogQueueObject lqo = new LogQueueObject() {
                Message = $"[WARN] {DateTime.Now.ToLongTimeString()} {file} {member}:{line} {message}",
                Origin = Group ?? GetPluginName(file),
                _filename = file,
                _member = member,
                _line = line,
                _originalmessage = message,
                _loglevel = 4
            };
            if(Environment.UserInteractive) {

                SetupCheck(lqo);

                lock(QuakeLock) {
                    ConsoleColor origin = Console.ForegroundColor;
                    var result = QuakePrint(lqo, origin, true);
                    Console.ForegroundColor = origin;
                    if(!Log.SaveQuakeFormatting) lqo.Message = result;
                }
            } else if(!Log.SaveQuakeFormatting) {
                lqo.Message = QuakePrint(lqo, ConsoleColor.White, false);
            }
            lock (Log.LogQueueLock) {
                Log.LogQueue.Add(lqo);
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void E(object message,
                      object T1 = null, object T2 = null, object T3 = null, object T4 = null, object T5 = null, object T6 = null,
                      object T7 = null, object T8 = null, object T9 = null, object T10 = null, object T11 = null,
                      object T12 = null, object T13 = null, object T14 = null, object T15 = null, object T16 = null,
                      [System.Runtime.CompilerServices.CallerFilePath] string file = "", [System.Runtime.CompilerServices.CallerMemberName] string member = "",
                      [System.Runtime.CompilerServices.CallerLineNumber] int line = 0, String Group = null) {
            E(string.Format(message?.ToString() ?? "", new object[] { T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16 }), file, member, line, Group);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void E(string message, Exception ex,
            [System.Runtime.CompilerServices.CallerFilePath] string file = "", [System.Runtime.CompilerServices.CallerMemberName] string member = "",
                     [System.Runtime.CompilerServices.CallerLineNumber] int line = 0, String Group = null) {
            if(ex != null) {
                StackTrace t = new System.Diagnostics.StackTrace(ex, true);
                if(t.FrameCount > 0) {
                    List<string> stackTrace = new List<string>() { "^4==STACK TRACE==^" };
                    var frames = t.GetFrames().ToList();
                    for(int i = 0; i < frames.Count; i++) {
                        // Frames that report no line number are skipped, so the trace lists only
                        // frames that have file positions.
                        if(frames[i].GetFileLineNumber() < 1) continue;
                        // In ^Ln: the piece after the caret starts with a letter, so QuakePrint
                        // prints Ln: in the original colour and drops the caret.
                        stackTrace.Add($"^8{frames[i].GetFileName()}:^Ln:^5{frames[i].GetFileLineNumber()}^,Col:{frames[i].GetFileColumnNumber()}");
                    }
                    // The trace is appended as extra lines. LogFlush writes the embedded newlines
                    // as they are, so one entry spans several lines of the file.
                    message = $"{message}\n{string.Join("\n", stackTrace)}";
                }
            }
            E(message, file, member, line, Group);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void E(string message, 
            [System.Runtime.CompilerServices.CallerFilePath] string file = "", [System.Runtime.CompilerServices.CallerMemberName] string member = "",
                     [System.Runtime.CompilerServices.CallerLineNumber] int line = 0, String Group = null) {
            LogQueueObject lqo = new LogQueueObject() {
                Message = $"[ERR] {DateTime.Now.ToLongTimeString()} {file} {member}:{line} {message}",
                Origin = Group ?? GetPluginName(file),
                _filename = file,
                _member = member,
                _line = line,
                _originalmessage = message,
                _loglevel = 3
            };
            if(Environment.UserInteractive) {

                SetupCheck(lqo);

                lock(QuakeLock) {
                    ConsoleColor origin = Console.ForegroundColor;
                    var result = QuakePrint(lqo, origin, true);
                    Console.ForegroundColor = origin;
                    if(!Log.SaveQuakeFormatting) lqo.Message = result;
                }
            } else if(!Log.SaveQuakeFormatting) {
                lqo.Message = QuakePrint(lqo, ConsoleColor.White, false);
            }
            lock (Log.LogQueueLock) {
                Log.LogQueue.Add(lqo);
            }
        }
        public static object PrintSetupLock = new object();
        /// <summary>
        /// This writes straight to the console in cyan. Nothing is queued, so the text never
        /// reaches a log file or GELF.
        /// </summary>
        public static void A(String args) {
            var og = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine(args);
            Console.ForegroundColor = og;
        }
    }

    /// <summary>
    /// The fields are named after the GELF 1.1 message format and serialised by JSON.NET as named,
    /// so underscore-prefixed ones arrive as additional fields. JsonSerializerRules leaves out any
    /// field that is null.
    /// </summary>
    public class GELF {

        public string version = "1.1";
        public string host = null;
        public string short_message = null;
        public string full_message = null;
        public double? timestamp;
        public int? level = 6;
        public string _serviceversion = null;
        public string _origin = null;
        public string _filename = null;
        public string _member = null;
        public string _line = null;
        public static UdpClient udpClient = null;
        public static string _GELFServerAddress = null;
        public static int _GELFServerPort = 12201;
        /// <summary>
        /// While no address is known, this flag limits reading the setting to once per process.
        /// </summary>
        public static bool _GELFServerCheck = false;
        public static string GELFServerAddress {
            get {
                if(!_GELFServerCheck && _GELFServerAddress == null) {
                    _GELFServerCheck = true;
                    try {
                        // GELFServer holds a host and port separated by a colon, so name:5000 sets
                        // address name and port 5000. Without a colon the address is still set,
                        // reading the missing port throws inside the try, and the port stays
                        // 12201.
                        String[] endpoint = DNA.Settings.GetConfigValue<string>("GELFServer")?.Split(':');
                        if(endpoint != null) {
                            _GELFServerAddress = endpoint[0];
                            _GELFServerPort = int.Parse(endpoint[1]);
                        }
                    } catch(Exception e) {
                    }
                }
                return _GELFServerAddress;
            }
        }
        public void Send( bool useUDP = true) {
            // One UdpClient is shared by all messages and aimed at the server on the first send.
            // Because of that, Send needs no endpoint later.
            if(udpClient == null) {
                String GELFAddress = GELFServerAddress;
                udpClient = new UdpClient(GELFAddress, _GELFServerPort);
            }

            byte[] bytes = Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(this,JsonSerializerRules));
            try {
                // Send errors are dropped, so a lost datagram is never reported back to LogFlush.
                udpClient.Send(bytes, bytes.Length);
            } catch(Exception e) {
            }
        }
        public static GELF Build(string message) {
            return new GELF() {
                host = DNA.ServiceHelper.Default.ServiceName,
                short_message = message.Length > 1000 ? message.Substring(0, 1000) : message,
                full_message = message,
                _serviceversion = Environment.MachineName + " " + DefLogs.Log.assemblyFileName + " " + DefLogs.Log.appVersion + " "
            };
        }
        /// <summary>
        /// Unlike Build(string), host joins the machine and service names, and the level, caller
        /// fields and origin are taken from the entry.
        /// </summary>
        public static GELF Build(LogQueueObject lqo) {
            string message = lqo.Message;
            return new GELF() {
                host = Environment.MachineName + " " + DNA.ServiceHelper.Default.ServiceName,
                short_message = message.Length > 1000 ? message.Substring(0, 1000) : message,
                full_message = message,
                _serviceversion = "("+DefLogs.Log.assemblyFileName + ") " + DefLogs.Log.appVersion + " ",
                level = lqo._loglevel,
                _member = lqo._member,
                _filename = lqo._filename,
                _line = lqo._line.Value != 0 ? (lqo._line.ToString()) : null,
                _origin = lqo.Origin,
                timestamp = (int)lqo._date.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds
            };
        }

        public static Newtonsoft.Json.JsonSerializerSettings JsonSerializerRules = new Newtonsoft.Json.JsonSerializerSettings() {
            NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
        };
    }
}
