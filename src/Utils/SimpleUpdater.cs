/*
 * Performs a self-update in steps that UpdateSynchronous runs in order and blocks on.
 * NeedsUpdating compares the server file's Last-Modified time with the calling assembly's link
 * time. UpdatePrep resets a temp folder and starts the download, and Extract unpacks the archive.
 * PostExtraction then starts the extracted executable with arguments for the --sucopy command,
 * which copies the new files over the install. Locations and arguments come from the lazily loaded
 * DownloaderSettings.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using SharpCompress.Archives;

namespace DNA.Utils
{
    public class SimpleUpdater
    {
        public static bool NeedsUpdating()
        {
            if (!DownloaderSettings.Instance.CheckForUpdates)
                return false;
            try
            {

                var request = WebRequest.Create(DownloaderSettings.Instance.Path);
                request.Method = "HEAD";

                using (var response = request.GetResponse())
                {
                    DateTime parsed;
                    // If the header is absent or unparsable, parsed stays DateTime.MinValue and
                    // subtracting an hour below throws, which the catch turns into false.
                    DateTime.TryParse(response.Headers["Last-Modified"], out parsed);

                    Assembly currentAssembly = Assembly.GetCallingAssembly();

                    var linkerTime = Environment.GetLinkerTime(currentAssembly);

                    // Gives an hour of slack: a file modified at 12:30 against a 12:00 build
                    // becomes 11:30, so no update is reported.
                    parsed = parsed.AddHours(-1);
                    return parsed > linkerTime;
                }
            }
            catch (Exception e)
            {
            }

            return false;
        }

        public static WebClient UpdatePrep(out string outputFile, out string extracted)
        {
            if (Directory.Exists(DownloaderSettings.Instance.TempPath))
            {
                var count = 0;
                // Delete is called five times whatever the outcome, ignoring every exception;
                // CreateDirectory below makes sure the folder exists.
                while(count < 5)
                {
                    try
                    {
                        Directory.Delete(DownloaderSettings.Instance.TempPath, true);
                    }
                    catch(Exception e)
                    {

                    }
                    count++;
                }
            }

            Directory.CreateDirectory(DownloaderSettings.Instance.TempPath);

            // The file keeps the name after the last slash or backslash of Path, e.g. a Path
            // ending in /app.zip is saved as app.zip in TempPath; extracted is only a path here.
            outputFile = Path.Combine(DownloaderSettings.Instance.TempPath, DownloaderSettings.Instance.Path.Split('\\', '/').Last());
            extracted = Path.Combine(DownloaderSettings.Instance.TempPath, "extracted");

            return GetFile(DownloaderSettings.Instance.Path, outputFile);
        }
        public static bool PostExtraction(string extracted)
        {
            var currentAssembly = Assembly.GetEntryAssembly();

            var filename = new FileInfo(currentAssembly.Location).Name;
            var directory = new FileInfo(currentAssembly.Location).Directory;

            var exePath = Path.Combine(extracted, filename);

            var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            var id = currentProcess.Id;

            // Fills {0} with the extracted folder, {1} with this process's id, {2} with its
            // install directory and {3} with its file name. With the default InstallArgs this
            // gives the '|'-separated value the --sucopy handler splits, and that handler kills
            // the process with the passed id, which is this one.
            var killCur = $"{exePath} \"{string.Format(DownloaderSettings.Instance.InstallArgs, extracted, id, directory, filename)}\"";

            var newProcess = Proc.CmdRunEx(killCur, true, false, true, true);
            newProcess.WaitForExit();
            

            return true;
        }

        public static bool UpdateSynchronous()
        {
            try
            {
                string file;
                string extracted;
                // The download starts with no synchronization context, so its completion is not
                // posted to a UI thread that is waiting below.
                var context = System.Threading.SynchronizationContext.Current;
                System.Threading.SynchronizationContext.SetSynchronizationContext(null);
                WebClient client;
                try { client = UpdatePrep(out file, out extracted); }
                finally { System.Threading.SynchronizationContext.SetSynchronizationContext(context); }
                // Unstarted task used as a signal: the completion handler runs it synchronously,
                // so the Wait below returns true.
                var completed = new System.Threading.Tasks.Task(() => { });
                System.ComponentModel.AsyncCompletedEventArgs result = null;
                client.DownloadFileCompleted += (object sender, System.ComponentModel.AsyncCompletedEventArgs e) =>
                            {
                                result = e;
                                completed.RunSynchronously();

                            };
                // A download that ended before the handler was attached never runs completed, so
                // the wait also ends once the client is idle.
                while (!completed.Wait(100) && client.IsBusy) { }
                client.Dispose();
                // A failed or cancelled download leaves a missing or partial archive, which does
                // not extract either.
                if (result?.Error != null || result?.Cancelled == true || !Extract(file, extracted))
                    return false;
                PostExtraction(extracted);
            }
            catch(Exception e)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns at once with the download running; the caller owns the client and must dispose
        /// it.
        /// </summary>
        public static WebClient GetFile(string Url, string Filename)
        {
            var client = new WebClient();
            client.DownloadFileAsync(new Uri(Url), Filename);
            return client;
        }

        /// <summary>
        /// Recursive. The result is false if any subfolder copy failed, and an exception at one
        /// level returns false at once, leaving already copied files in place.
        /// </summary>
        public static bool CopyAllFiles(string source, string destination, bool overwrite = true)
        {
            var result = true;
            try
            {
                Directory.CreateDirectory(destination);
                foreach (string file in Directory.GetFiles(source))
                    File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), overwrite);

                foreach (string folder in Directory.GetDirectories(source))
                    result &= CopyAllFiles(folder, Path.Combine(destination, Path.GetFileName(folder)), overwrite);
            }
            catch (Exception e)
            {
                return false;
            }

            return result;
        }

        public static bool Extract(string file, string output)
        {
            var info = new FileInfo(file);
            // Extension matching is case-sensitive, so .ZIP reaches the final false; an .exe needs
            // no extraction and returns true without writing.
            switch (info.Extension)
            {
                case ".zip":
                case ".rar":
                case ".7z":
                    try
                    {
                        using (var fs = new FileStream(file, FileMode.Open))
                        using (var archive = ArchiveFactory.Open(fs))
                            foreach (var entry in archive.Entries)
                            {
                                try
                                {
                                    // A file whose full path does not start with output is not
                                    // written, although its directory is still created. Any entry
                                    // error returns false and leaves earlier entries on disk.
                                    var filePath = Path.GetFullPath(Path.Combine(output, entry.Key));

                                    Directory.CreateDirectory(new FileInfo(filePath).Directory.ToString());

                                    if (!entry.IsDirectory)
                                    {
                                        if (filePath.StartsWith(output, StringComparison.Ordinal))
                                            entry.WriteToFile(filePath);
                                    }
                                }
                                catch (Exception e) { return false; }

                            }
                    }
                    catch (Exception e)
                    {

                        return false;
                    }
                    return true;
                case ".exe":
                    return true;
            }
            return false;
        }

    }


    public class DownloaderSettings
    {
        public static DownloaderSettings _Instance;
        /// <summary>
        /// Read from the Updater configuration on first access, then cached in _Instance.
        /// </summary>
        public static DownloaderSettings Instance
        {
            get
            {
                if (_Instance == null)
                    _Instance = Settings.GetConfigValue<DownloaderSettings>("Updater");
                return _Instance;
            }
        }
        public string Path = "";
        public string TempPath = @"C:\temp\DNAUpdate\";
        /// <summary>
        /// The '|'-separated order must match the parts indexing in the --sucopy handler.
        /// </summary>
        public string InstallArgs = @"--sucopy={0}|{1}|{2}|{3}";
        public bool CheckForUpdates = true;
    }
}
