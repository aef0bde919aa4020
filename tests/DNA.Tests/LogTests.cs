/*
 * Tests DefLogs against real files. UseLogDirectory first flushes anything queued earlier. It then
 * writes a config.json whose LogPath is a fresh scratch folder, clears Log's cached paths and runs
 * Setup again. O, W and E queue entries, and Flush writes them to one daily file per origin, named
 * through logFileFormat. The tests reset static fields of Log and GELF directly, so they share
 * state across the whole process. SettingsTests also rewrites config.json through TestEnv.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using DefLogs;
using DNA.IO;
using DNA.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DNA.Tests
{
    public class LogTests
    {
        /// <summary>
        /// Points LogPath at a new folder, as config.json does for a program, and resets Log's cache.
        /// </summary>
        static string UseLogDirectory(object extraConfig = null)
        {
            // This Flush writes entries queued under the previous directory there, before the path
            // changes.
            Log.Flush();
            var dir = TestEnv.Scratch();
            var config = JObject.FromObject(extraConfig ?? new object());
            config["LogPath"] = dir;
            TestEnv.WriteConfig(config);
            // Without clearing the cached directory and file path, Setup would keep writing to the
            // previous folder.
            Log._LogFileDirectory = null;
            Log.logFilePath = null;
            Log.Setup(false, false);
            return dir;
        }

        /// <summary>
        /// The file name is built as Log builds it: logFileFormat with the origin and today's date
        /// as dd_MM_yyyy.
        /// </summary>
        static string ReadLog(string dir, string origin) =>
            File.ReadAllText(Path.Combine(dir, string.Format(Log.logFileFormat, origin, DateTime.Now.ToString("dd_MM_yyyy"))));

        [Fact]
        public void EntriesReachTheDailyFileOfTheirOrigin()
        {
            var dir = UseLogDirectory();
            Log.O("plain {0} info", 5);
            Log.W("a warning");
            Log.E("an error", Group: "Errors");
            // After RegisterName, plain calls from here go to the "Registered" file. Clearing the
            // lookup in finally sends later entries back to Default.
            Log.RegisterName("Registered");
            try { Log.O("from a registered source file"); }
            finally { Log.CompiledFileLogLookup.Clear(); }
            Log.Flush();

            var main = ReadLog(dir, "Default");
            Assert.Contains("plain 5 info", main);
            Assert.Contains("[WARN]", main);
            Assert.Contains("a warning", main);
            Assert.DoesNotContain("an error", main);
            Assert.Contains("[ERR]", ReadLog(dir, "Errors"));
            Assert.Contains("from a registered source file", ReadLog(dir, "Registered"));
            Log.O("flushed by the timer");
            // No Flush is called here, so the entry must reach the file within five seconds on a
            // timer.
            Assert.True(TestEnv.WaitFor(() => ReadLog(dir, "Default").Contains("flushed by the timer"), 5));
        }

        [Fact]
        public void AFileThatCannotBeWrittenKeepsItsEntriesForTheNextFlush()
        {
            var dir = UseLogDirectory();
            var blocked = Path.Combine(dir, string.Format(Log.logFileFormat, "Blocked", DateTime.Now.ToString("dd_MM_yyyy")));
            // A folder with the log file's exact name makes writing that file fail.
            Directory.CreateDirectory(blocked);
            Log.O("kept for later", Group: "Blocked");
            Log.O("written at once", Group: "Other");
            Assert.ThrowsAny<Exception>(() => Log.Flush());
            Assert.Contains("written at once", ReadLog(dir, "Other"));
            Directory.Delete(blocked);
            // Once the folder is removed, the next Flush writes the entry that failed before, so
            // failed entries stay queued.
            Log.Flush();
            Assert.Contains("kept for later", ReadLog(dir, "Blocked"));
        }

        [Fact]
        public void MarkupColoursTheConsoleAndLeavesTheFileUnlessSaved()
        {
            var console = new StringWriter();
            var original = Console.Out;
            Console.SetOut(console);
            // QuakePrint strips the ^N colour markers, returns the plain text and prints it with
            // the origin in brackets.
            try { Assert.Equal("5 items ok done", Log.QuakePrint("5 items ^4ok^ done", ConsoleColor.White, true, "Origin")); }
            finally { Console.SetOut(original); }
            Assert.Equal("[Origin] 5 items ok done" + Console.Out.NewLine, console.ToString());

            var dir = UseLogDirectory();
            Log.O("stripped ^4markup^");
            // The flag is static, so it is turned back off before the flush, and the text is kept
            // already marked up.
            Log.SaveQuakeFormatting = true;
            Log.O("kept ^4markup^");
            Log.SaveQuakeFormatting = false;
            Log.Flush();
            var text = ReadLog(dir, "Default");
            Assert.Contains("stripped markup", text);
            Assert.Contains("kept ^4markup^", text);
        }

        [Fact]
        public void SetupPrintsTheStatusWithTheHostsRealBuildDate()
        {
            var dir = UseLogDirectory();
            // Passing true queues the status lines, including the build date, the admin state and
            // the uptime.
            Log.Setup(true, false);
            Log.Flush();
            var text = ReadLog(dir, "Default");
            Assert.Contains($"Assembly Build Date: {Log.AssemblyBuildDate}", text);
            Assert.Contains("Admin: ", text);
            Assert.Contains("Uptime: ", text);

            var example = TestEnv.CopyExample();
            Assert.Equal(0, TestEnv.RunExample(example, ""));
            var printed = DateTime.Parse(Regex.Match(TestEnv.ExampleLog(example), "Assembly Build Date: (.*?), V:").Groups[1].Value);
            var written = File.GetLastWriteTime(Path.Combine(TestEnv.ExampleDir, "Example.exe"));
            // The Example host's printed build date must fall between ten minutes before and one
            // minute after its exe's last write time.
            Assert.InRange(printed, written.AddMinutes(-10), written.AddMinutes(1));
        }

        [Fact]
        public void FlushedEntriesReachTheGelfServerWithTheirLevels()
        {
            // Port 0 lets the OS pick a free port, and the config then points GELFServer at it.
            using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                UseLogDirectory(new { GELFServer = "127.0.0.1:" + ((IPEndPoint)server.Client.LocalEndPoint).Port });
                // Clearing GELF's cached address and client makes it read the new config. The
                // finally block sets these fields back so they don't carry into later tests.
                GELF._GELFServerAddress = null;
                GELF._GELFServerCheck = false;
                GELF.udpClient = null;
                try
                {
                    Log.O("gelf info");
                    Log.W("gelf warning");
                    Log.E("gelf error");
                    Log.Flush();
                    // A lost packet then fails the test after five seconds instead of blocking
                    // forever.
                    server.Client.ReceiveTimeout = 5000;
                    var levels = new Dictionary<string, int>();
                    // Packets may come in any order and include other entries, so they are matched
                    // by text until all three levels are seen.
                    while (levels.Count < 3)
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        var gelf = JObject.Parse(Encoding.UTF8.GetString(server.Receive(ref from)));
                        Assert.Equal("1.1", (string)gelf["version"]);
                        Assert.Contains(ServiceHelper.Default.ServiceName, (string)gelf["host"]);
                        foreach (var text in new[] { "gelf info", "gelf warning", "gelf error" })
                            if (((string)gelf["short_message"]).Contains(text)) levels[text] = (int)gelf["level"];
                    }
                    // These are the syslog severities: 6 informational, 4 warning, 3 error.
                    Assert.Equal(new[] { 6, 4, 3 }, new[] { levels["gelf info"], levels["gelf warning"], levels["gelf error"] });
                    var date = new DateTime(2026, 7, 1, 12, 0, 1, DateTimeKind.Local);
                    // Build turns the entry's local time into Unix seconds, and DateTimeOffset
                    // gives the same conversion, so the check holds in any time zone.
                    Assert.Equal(new DateTimeOffset(date).ToUnixTimeSeconds(), (long)GELF.Build(new LogQueueObject { Message = "m", _line = 1, _date = date }).timestamp);
                }
                finally
                {
                    GELF._GELFServerAddress = null;
                    GELF._GELFServerCheck = true;
                    GELF.udpClient = null;
                }
            }
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void ConfigValuesAreReadByKeyAndMissingOnesAreDefault()
        {
            // WriteConfig replaces config.json beside the binary, and each top-level name becomes
            // a key.
            TestEnv.WriteConfig(new
            {
                LogPath = "Logs2",
                SQLConnectionStrings = new { Oracle = "Data Source=x.db" },
                SMTP = new { DEFAULT = new { Server = "mail", Port = 2525 } },
                Updater = new { Path = "http://127.0.0.1/App.zip", CheckForUpdates = false }
            });
            Assert.Equal("Logs2", Settings.GetConfigValue<string>("LogPath"));
            Assert.Equal("Data Source=x.db", Settings.GetConfigValue<Dictionary<string, string>>("SQLConnectionStrings")["Oracle"]);
            // Nested objects become dictionaries or settings classes through ToObject.
            var smtp = Settings.GetConfigValue<Dictionary<string, SMTPSettings>>("SMTP")["DEFAULT"];
            Assert.Equal(2525, smtp.Port);
            Assert.Equal("mail", smtp.Server);
            var updater = Settings.GetConfigValue<DownloaderSettings>("Updater");
            Assert.False(updater.CheckForUpdates);
            // InstallArgs is absent from the file, so it keeps the DownloaderSettings default.
            Assert.Equal("--sucopy={0}|{1}|{2}|{3}", updater.InstallArgs);
            Assert.Null(Settings.GetConfigValue<string>("GELFServer"));

            File.Delete(Path.Combine(TestEnv.BinDir, "config.json"));
            // Without config.json every key reads as null.
            Assert.Null(Settings.GetConfigValue<DownloaderSettings>("Updater"));
        }

        [Fact]
        public void GetSqlReadsTheScriptBesideTheBinary()
        {
            Directory.CreateDirectory(Path.Combine(TestEnv.BinDir, "SqlScripts"));
            File.WriteAllText(Path.Combine(TestEnv.BinDir, "SqlScripts", "CountRows.sql"), "select count(*) from Rows");
            // GetSql returns the text of SqlScripts/NAME.sql beside the binary, unchanged.
            Assert.Equal("select count(*) from Rows", SQL.GetSql("CountRows"));
        }
    }
}
