/*
 * Helpers shared by all test classes. Paths are derived from the folder of the loaded library, and
 * the example's output is found by swapping one path segment. Test parallelization is switched off
 * for the whole assembly, because the tests share config.json beside the binaries and static
 * settings in the library.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DNA.Tests
{
    /// <summary>
    /// Shared helpers: config.json beside the binaries, scratch folders, the example program run as
    /// its users run it, and the servers' addresses that .ci/test hands in.
    /// </summary>
    static class TestEnv
    {
        public static string BinDir => Path.GetDirectoryName(typeof(Settings).Assembly.Location);
        /// <summary>
        /// Replaces the tests/DNA.Tests segment with example, so …/tests/DNA.Tests/bin/Debug
        /// becomes …/example/bin/Debug.
        /// </summary>
        public static string ExampleDir => BinDir.Replace(Path.Combine("tests", "DNA.Tests"), "example");

        /// <summary>
        /// A null config is written as "{}".
        /// </summary>
        public static void WriteConfig(object config) =>
            File.WriteAllText(Path.Combine(BinDir, "config.json"), config == null ? "{}" : JsonConvert.SerializeObject(config));

        /// <summary>
        /// Fails with a message naming the variable instead of returning null.
        /// </summary>
        public static string Variable(string name) =>
            System.Environment.GetEnvironmentVariable(name) ?? throw new InvalidOperationException($"{name} is not set: run the tests through .ci/test");

        public static string Scratch()
        {
            var dir = Path.Combine(Path.GetTempPath(), "dna-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// A copy of the example program and its libraries in a scratch folder, with its own config.json.
        /// </summary>
        public static string CopyExample(object config = null)
        {
            var dir = Scratch();
            // Only top-level files are copied, so folders such as Logs do not come along.
            foreach (var file in Directory.GetFiles(ExampleDir))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            File.WriteAllText(Path.Combine(dir, "config.json"), JsonConvert.SerializeObject(config ?? new object()));
            return dir;
        }

        public static int RunExample(string dir, string arguments, string exe = "Example.exe")
        {
            // Runs the exe under mono from the copy's folder, so config.json and Logs resolve
            // inside that copy.
            var start = new ProcessStartInfo("mono", $"{exe} {arguments}") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = System.Text.Encoding.UTF8 };
            using (var process = Process.Start(start))
            {
                // Standard output is drained before waiting, because a full pipe could stall the
                // child and then the wait.
                process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000), "the example did not end");
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Joins all files matching name_Default_*.log with newlines, in the order GetFiles returns
        /// them.
        /// </summary>
        public static string ExampleLog(string dir, string name = "Example") =>
            string.Join("\n", Directory.GetFiles(Path.Combine(dir, "Logs"), name + "_Default_*.log").Select(File.ReadAllText));

        public static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            // Polls every 100 ms for up to seconds×10 tries, then checks once more so the result
            // reflects the final state.
            for (var i = 0; i < seconds * 10 && !condition(); i++) Thread.Sleep(100);
            return condition();
        }

        public static int FreePort()
        {
            // Port 0 gets a free port from the system. The listener is stopped at once so the
            // caller can bind that port.
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
