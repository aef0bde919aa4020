/*
 * Tests the command-line layer of DNA.Utils and the example program it drives, checking results
 * through logs, the service manager and files on disk. The argument tests work in process on the
 * static Commands list, which they must empty again afterwards. The other Program tests copy the
 * example into a scratch folder and run it there, so each run writes its own Logs folder.
 * ProcTests start real child processes through Proc and check exit codes, window settings and
 * killing a process by image name.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using DNA.Utils;
using Xunit;

namespace DNA.Tests
{
    /// <summary>
    /// The command line and the jobs it starts, run on the example program as its users run it.
    /// </summary>
    public class ProgramTests
    {
        [Fact]
        public void ArgumentsMatchTheirAliasesAndCarryValues()
        {
            string seen = null;
            // generateWindows: true adds a slash form. The short form comes from the first letter
            // of the long name, so "--zlevel" yields "-z", "--zlevel" and "/zlevel", in that
            // order.
            var level = new CommandLineArgument("--zlevel", arg => seen = (string)arg, generateWindows: true) { description = "Level." };
            Assert.Equal(new[] { "-z", "--zlevel", "/zlevel" }, level.aliases);
            // Either "=" or ":" separates a value from any alias, but a longer word that only
            // starts with an alias does not match.
            Assert.True(level.Test("--zlevel=5"));
            Assert.True(level.Test("-z:7"));
            Assert.False(level.Test("--zlevelx"));
            Assert.Equal("5", level.GetArgument("--zlevel=5"));
            Assert.Equal("7", level.GetArgument("-z:7"));
            Assert.Null(level.GetArgument("--zlevel"));
            // New arguments choose their short alias by checking the commands already registered
            // in this static list. The finally block clears it so later tests do not inherit these
            // entries.
            CommandLineProcessor.Commands.Add(level);
            try
            {
                // With "-z" taken, "--zone" falls back to upper case "-Z". Once "--Zed" is
                // registered as well, "--zoom" gets no short alias at all.
                Assert.Equal(new[] { "-Z", "--zone" }, new CommandLineArgument("--zone", null).aliases);
                CommandLineProcessor.Commands.Add(new CommandLineArgument("--Zed", null));
                Assert.Equal(new[] { "--zoom" }, new CommandLineArgument("--zoom", null).aliases);
                CommandLineProcessor.ProcessArguments(new[] { "/zlevel:9" });
                Assert.Equal("9", seen);
                // ToString puts the first alias, a comma, two tabs and the description on one
                // line, then each further alias on its own tab-indented line.
                Assert.Equal("\n\t-z,\t\tLevel.\n\t--zlevel\n\t/zlevel\n", level.ToString());
            }
            finally { CommandLineProcessor.Commands.Clear(); }
        }

        [Fact]
        public void HelpIsPrintedThroughTheLog()
        {
            var dir = TestEnv.CopyExample();
            Assert.Equal(0, TestEnv.RunExample(dir, "--help"));
            var log = TestEnv.ExampleLog(dir);
            Assert.Contains("Showing Help", log);
            Assert.Contains("--install", log);
            // --postbuild is left out of the help, although the packing test below shows that the
            // program accepts it.
            Assert.DoesNotContain("--postbuild", log);
            // Single requires exactly one service log per run. That log records the default log
            // folder, which lies inside the copied program's folder.
            var serviceLog = Directory.GetFiles(Path.Combine(dir, "Logs"), "ServiceLog_*.log").Single();
            Assert.Contains("Log File Path [Default]: " + Path.Combine(dir, "Logs"), File.ReadAllText(serviceLog));
        }

        [Fact]
        public void InstallAndUninstallRegisterTheProgramAsAService()
        {
            var dir = TestEnv.CopyExample();
            Assert.Equal(0, TestEnv.RunExample(dir, "--install"));
            var query = Sc("query Example");
            Assert.Contains("DISPLAY_NAME: DNA Example", query);
            Assert.Contains("BINARY_PATH_NAME: " + Path.Combine(dir, "Example.exe"), query);
            Assert.Contains("Install of service Example succeeded.", TestEnv.ExampleLog(dir));

            Assert.Equal(0, TestEnv.RunExample(dir, "--uninstall"));
            Assert.Contains("does not exist", Sc("query Example"));
            // A second uninstall still exits with 0, and the failure shows only in the log.
            Assert.Equal(0, TestEnv.RunExample(dir, "--uninstall"));
            Assert.Contains("Uninstall of service Example failed", TestEnv.ExampleLog(dir));
        }

        /// <summary>
        /// Only standard output is returned and the exit code is ignored, so a query for a service
        /// that does not exist still yields text to check.
        /// </summary>
        static string Sc(string arguments)
        {
            using (var sc = Process.Start(new ProcessStartInfo("sc", arguments) { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = System.Text.Encoding.UTF8 }))
                return sc.StandardOutput.ReadToEnd();
        }

        [Fact]
        public void PostBuildPacksTheFilesBesideTheHostIntoOneZip()
        {
            var dir = TestEnv.CopyExample();
            // When the host exe named is not in the folder, packing stops with a logged message,
            // the exit code is still 0, and no zip is made.
            Assert.Equal(0, TestEnv.RunExample(dir, "--postbuild=Missing.exe"));
            Assert.Contains("Cannot Pack files - No Host Exe", TestEnv.ExampleLog(dir));
            Assert.False(File.Exists(Path.Combine(dir, "Missing.zip")));

            Assert.Equal(0, TestEnv.RunExample(dir, "--postbuild=Example.exe"));
            using (var zip = ZipFile.OpenRead(Path.Combine(dir, "Example.zip")))
            {
                var names = zip.Entries.Select(e => e.FullName).ToList();
                Assert.Contains("Example.exe", names);
                Assert.Contains("DNA.dll", names);
                Assert.Contains("config.json", names);
                Assert.Equal(names.Count, names.Distinct().Count());
            }
            // Directory.GetFiles lists only files, so the Logs folder is not counted. Every other
            // file was taken into the zip, which leaves just the host and the zip, sorted so the
            // comparison is stable.
            Assert.Equal(new[] { "Example.exe", "Example.zip" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Contains("Finished Packing Files", TestEnv.ExampleLog(dir));
        }

        [Fact]
        public void CustomPostBuildRunsTheHostsMarkedMethods()
        {
            var dir = TestEnv.CopyExample();
            Assert.Equal(0, TestEnv.RunExample(dir, "--custompostbuild=Example.exe"));
            var log = TestEnv.ExampleLog(dir);
            Assert.Contains("Running Post Build Method Example.Program.AfterBuild", log);
            Assert.Contains("Post build step ran for Example.exe.", log);
        }
    }

    public class ProcTests
    {
        [Fact]
        public void CommandsRunThroughCmd()
        {
            // CmdRunWait blocks and returns the child's exit code, here 3 from the shell.
            Assert.Equal(3, Proc.CmdRunWait("sh -c 'exit 3'"));
            Assert.Equal("\"cmd\" \"/C echo hi\"", Proc.Cmd("echo hi").GetCMD());

            var file = Path.Combine(TestEnv.Scratch(), "made");
            // The sleep delays the file by a second, so finding it right after the call returns
            // shows that wait: true blocks until the child ends.
            var process = Proc.CmdRunEx($"sh -c 'sleep 1; touch {file}'", wait: true);
            Assert.True(process.HasExited);
            Assert.True(File.Exists(file));
            Assert.True(process.StartInfo.CreateNoWindow);
            Assert.Equal(ProcessWindowStyle.Hidden, process.StartInfo.WindowStyle);
            // With start: false the process is only prepared, and its FileName is still cmd.
            Assert.False(Proc.CmdRunEx("true", start: false).StartInfo.FileName != "cmd");
        }

        [Fact]
        public void TaskKillEndsTheProcessesOfAnImage()
        {
            // A copy of sleep under its own name lets TaskKill end this child by image name
            // without touching other sleep processes; 300 seconds outlasts the ten-second wait, so
            // an exit can only come from the kill.
            var sleeper = Path.Combine(TestEnv.Scratch(), "dnasleeper");
            File.Copy("/bin/sleep", sleeper);
            Proc.CmdRunWait($"chmod +x {sleeper}");
            using (var process = Process.Start(sleeper, "300"))
            {
                Proc.TaskKill("dnasleeper");
                Assert.True(process.WaitForExit(10000));
            }
        }
    }
}
