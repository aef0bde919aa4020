/*
 * Tests SimpleUpdater end to end. A small HTTP server in the test process offers a zip with a
 * chosen Last-Modified date, and copies of the example decide from it whether to update, download,
 * unpack and restart. Update packs are built by the example's own --postbuild from a copy carrying
 * marker.txt, so finding "newer" in the target folder shows the pack was installed. The server's
 * GET count tells whether a download happened. The in-process check clears
 * DownloaderSettings._Instance so that config.json is read again.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using DNA.Utils;
using Xunit;

namespace DNA.Tests
{
    /// <summary>
    /// Serves one update file over HTTP on 127.0.0.1 with a chosen Last-Modified, and counts downloads.
    /// </summary>
    sealed class UpdateServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Url;
        public DateTime LastModified;
        public byte[] File = new byte[0];
        /// <summary>
        /// GETs beyond this count get a 404, and int.MaxValue means every GET is served.
        /// </summary>
        public int ServeTimes = int.MaxValue;
        /// <summary>
        /// Counts GET requests only. It is raised with Interlocked because requests are handled on
        /// a background task.
        /// </summary>
        public int Gets;

        public UpdateServer(string name)
        {
            // The listener prefix ends in "/". The file name is added only to the Url handed out,
            // so any path returns the same file.
            var prefix = $"http://127.0.0.1:{TestEnv.FreePort()}/";
            Url = prefix + name;
            listener.Prefixes.Add(prefix);
            listener.Start();
            // When Dispose closes the listener, GetContext throws, the catch absorbs it, and
            // IsListening then ends the loop.
            Task.Run(() => { while (listener.IsListening) try { Serve(listener.GetContext()); } catch (Exception) { } });
        }

        void Serve(HttpListenerContext context)
        {
            var response = context.Response;
            // Every response, GET or not, carries Last-Modified in RFC 1123 form.
            response.Headers.Add("Last-Modified", LastModified.ToUniversalTime().ToString("R"));
            // The count is raised before the comparison. With ServeTimes 1 the first GET gets the
            // file and the second gets a 404; with ServeTimes 0 even the first fails.
            if (context.Request.HttpMethod == "GET" && Interlocked.Increment(ref Gets) > ServeTimes)
                response.StatusCode = 404;
            else if (context.Request.HttpMethod == "GET")
                response.OutputStream.Write(File, 0, File.Length);
            response.Close();
        }

        public void Dispose() => listener.Close();
    }

    public class UpdaterTests
    {
        [Fact]
        public void AnUpdateIsDueWhenTheServedFileIsMoreThanAnHourNewerThanTheBuild()
        {
            // The served dates below are set relative to this linker time.
            var built = DNA.Environment.GetLinkerTime(typeof(UpdaterTests).Assembly);
            using (var server = new UpdateServer("App.zip"))
            {
                TestEnv.WriteConfig(new { Updater = new { Path = server.Url } });
                // Clears the cached settings so the config just written is read. The last line
                // clears them again for the tests that follow.
                DownloaderSettings._Instance = null;
                // Two hours newer counts as due; fifty minutes newer does not.
                server.LastModified = built.AddHours(2);
                Assert.True(SimpleUpdater.NeedsUpdating());
                server.LastModified = built.AddMinutes(50);
                Assert.False(SimpleUpdater.NeedsUpdating());
                server.LastModified = built.AddHours(2);
                // Turning CheckForUpdates off on the cached settings makes the same newer file not
                // due.
                DownloaderSettings.Instance.CheckForUpdates = false;
                Assert.False(SimpleUpdater.NeedsUpdating());
                DownloaderSettings._Instance = null;
            }
        }

        /// <summary>
        /// A newer build of the program, packed by its own --postbuild, with a marker file and a
        /// config.json, by default one that does not check again.
        /// </summary>
        static byte[] NewerPack(string exe = "Example.exe", Action<string> addFiles = null, object config = null)
        {
            // config becomes the pack's config.json; without one it is "{}".
            var dir = TestEnv.CopyExample(config);
            File.WriteAllText(Path.Combine(dir, "marker.txt"), "newer");
            addFiles?.Invoke(dir);
            Assert.Equal(0, TestEnv.RunExample(dir, "--postbuild=" + exe));
            // The zip is named after the host, so Updating.exe packs into Updating.zip.
            return File.ReadAllBytes(Path.Combine(dir, Path.ChangeExtension(exe, ".zip")));
        }

        /// <summary>
        /// Each call makes a new scratch TempPath, so two copies never share a download folder.
        /// </summary>
        static object UpdaterConfig(UpdateServer server) =>
            new { Updater = new { Path = server.Url, TempPath = Path.Combine(TestEnv.Scratch(), "update") } };

        [Fact]
        public void TheUpdaterWindowDownloadsInstallsAndRestartsTheProgram()
        {
            // Dated a day ahead, so an update is due.
            using (var server = new UpdateServer("Example.zip") { File = NewerPack(), LastModified = DateTime.Now.AddDays(1) })
            {
                var dir = TestEnv.CopyExample(UpdaterConfig(server));
                TestEnv.RunExample(dir, "");
                Assert.Equal("newer", File.ReadAllText(Path.Combine(dir, "marker.txt")));
                // config.json now holds the pack's "{}", which has no Updater section.
                Assert.Equal("{}", File.ReadAllText(Path.Combine(dir, "config.json")));
                // Two "Starting Example" lines appear: one from the run that updated and one from
                // the restarted copy.
                Assert.True(TestEnv.WaitFor(() => Regex.Matches(TestEnv.ExampleLog(dir), "Starting Example").Count == 2), "the new copy did not start");
                Assert.Equal(1, server.Gets);
            }
        }

        [Fact]
        public void TheUpdaterWindowClosesWithoutDownloadingWhenNoUpdateIsDue()
        {
            using (var server = new UpdateServer("Example.zip") { File = NewerPack(), LastModified = DateTime.Now.AddDays(-1) })
            {
                var dir = TestEnv.CopyExample(UpdaterConfig(server));
                Assert.Equal(0, TestEnv.RunExample(dir, ""));
                // Zero GETs shows that deciding against an update downloaded nothing.
                Assert.Equal(0, server.Gets);
                Assert.False(File.Exists(Path.Combine(dir, "marker.txt")));
                Assert.Contains("Example started.", TestEnv.ExampleLog(dir));
            }
        }

        [Fact]
        public void TheUpdaterWindowReportsAFailedDownloadAndCloses()
        {
            // ServeTimes 0 turns the first GET into a 404.
            using (var server = new UpdateServer("Example.zip") { ServeTimes = 0, LastModified = DateTime.Now.AddDays(1) })
            {
                var dir = TestEnv.CopyExample(UpdaterConfig(server));
                Assert.Equal(0, TestEnv.RunExample(dir, ""));
                Assert.Equal(1, server.Gets);
                // The download error's text reaches the log, and the exit code stays 0.
                Assert.Contains("Update failed: The remote server returned an error: (404)", TestEnv.ExampleLog(dir));
            }
        }

        [Fact]
        public void SevenZipUpdatesAreExtracted()
        {
            var dir = TestEnv.Scratch();
            var archive = Path.Combine(dir, "App.7z");
            File.WriteAllBytes(archive, Convert.FromBase64String("N3q8ryccAAQGeN+xCQAAAAAAAABiAAAAAAAAAF+ivjsBAARuZXdlcgABBAYAAQkJAAcLAQABISEBAAwFAAgKASfI5xsAAAUBGQwAAAAAAAAAAAAAAAARFwBtAGEAcgBrAGUAcgAuAHQAeAB0AAAAGQQAAAAAFAoBAFla7kBzi90BFQYBACCApIEAAA=="));
            // Extract returns true, and the out folder, which the test never creates, exists
            // afterwards with the unpacked file.
            Assert.True(SimpleUpdater.Extract(archive, Path.Combine(dir, "out")));
            Assert.Equal("newer", File.ReadAllText(Path.Combine(dir, "out", "marker.txt")));
        }

        /// <summary>
        /// Writes Updating.exe, a host whose Main is "if (SetupWinformsArgs(args))
        /// SimpleUpdater.UpdateSynchronous();" on a UI thread, one with a WinForms synchronization
        /// context, since the update acts on the running program.
        /// </summary>
        static void WriteSynchronousHost(string dir)
        {
            // With AssemblyBuilderAccess.Save and dir as the target folder, the Save call below
            // writes Updating.exe there.
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Updating"), AssemblyBuilderAccess.Save, dir);
            var type = assembly.DefineDynamicModule("Updating", "Updating.exe").DefineType("Program", TypeAttributes.Public);
            var main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), new[] { typeof(string[]) });
            var il = main.GetILGenerator();
            var end = il.DefineLabel();
            // Installs the WinForms synchronization context on the main thread before anything
            // else runs.
            il.Emit(OpCodes.Newobj, typeof(System.Windows.Forms.WindowsFormsSynchronizationContext).GetConstructor(Type.EmptyTypes));
            il.Emit(OpCodes.Call, typeof(SynchronizationContext).GetMethod("SetSynchronizationContext"));
            // Pushes args, then 1 for true, as the two arguments of SetupWinformsArgs.
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldc_I4_1);
            // GetMethod by name alone needs exactly one public method of that name, otherwise
            // reflection throws.
            il.Emit(OpCodes.Call, typeof(CommandLineProcessor).GetMethod("SetupWinformsArgs"));
            // A false result jumps to the return and skips the update.
            il.Emit(OpCodes.Brfalse, end);
            il.Emit(OpCodes.Call, typeof(SimpleUpdater).GetMethod("UpdateSynchronous"));
            // Drops the value UpdateSynchronous returns so the stack is empty at ret.
            il.Emit(OpCodes.Pop);
            il.MarkLabel(end);
            il.Emit(OpCodes.Ret);
            // CreateType finishes the type before the entry point is set and the assembly is
            // saved.
            type.CreateType();
            assembly.SetEntryPoint(main, PEFileKinds.ConsoleApplication);
            assembly.Save("Updating.exe");
        }

        [Fact]
        public void UpdateSynchronousInstallsWithoutAWindow()
        {
            // ServeTimes 1 means only the first GET gets the pack.
            using (var server = new UpdateServer("Updating.zip") { LastModified = DateTime.Now, ServeTimes = 1 })
            {
                // The installed copy updates again at its start, which the server answers with 404.
                server.File = NewerPack("Updating.exe", WriteSynchronousHost, UpdaterConfig(server));
                // The running copy points at the same server but has its own TempPath.
                var dir = TestEnv.CopyExample(UpdaterConfig(server));
                WriteSynchronousHost(dir);
                TestEnv.RunExample(dir, "", "Updating.exe");
                Assert.Equal("newer", File.ReadAllText(Path.Combine(dir, "marker.txt")));
                // The second GET can only come from the installed copy, so reaching 2 shows that
                // copy started.
                Assert.True(TestEnv.WaitFor(() => server.Gets == 2), "the new copy did not start");
            }
        }
    }
}
