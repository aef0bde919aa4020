using System;
using DefLogs;
using DNA;
using DNA.Forms;
using DNA.PostBuild;
using DNA.Utils;

namespace Example
{
    /// <summary>
    /// A small host program of the kind DNA is made for: command line first, then logging and the
    /// self-update check.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Log.Setup();
            // Writes the start-up status now, which also loads what the log needs before
            // --postbuild packs the loose files away.
            Log.Flush();
            if (CommandLineProcessor.SetupWinformsArgs(args))
            {
                Log.O("^4Example^ started.");
                if (Settings.GetConfigValue<DownloaderSettings>("Updater") != null)
                    Updater.BeginCheck(false);
            }
            Log.Flush();
        }

        [PostBuildExecute]
        public static void AfterBuild(string exe)
        {
            Log.O($"Post build step ran for {exe}.");
        }
    }
}
