/*
 * Registers built-in command-line handlers in one shared static set and runs each program argument
 * through every handler whose Test accepts it. The Enable flags only choose which handlers
 * SetupCommandLine adds, so they must be set before it runs. Handlers set ExitAfterCommandLine,
 * which SetupWinformsArgs reads once all arguments are processed. The --sucopy handler completes
 * the self-update that SimpleUpdater.PostExtraction starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DNA.Utils
{
    public class CommandLineProcessor
    {
        /// <summary>
        /// As a HashSet its enumeration order is not guaranteed, so neither the order in which
        /// matching handlers run nor the help listing order follows registration order.
        /// </summary>
        public static HashSet<CommandLineArgument> Commands = new HashSet<CommandLineArgument>();
        public static bool EnableHelp = true;
        public static bool EnableWindowsServiceCommands = true;
        public static bool EnableSimpleUpdateCommands = true;

        public static bool LogBeforeCommandLine = true;
        public static bool ExitAfterCommandLine = false;
        public static bool ExitAfterStartup = false;
        public static bool EnablePostBuild = true;

        public static void SetupCommandLine()
        {
            if(EnableHelp)
            {
                // Help leaves ExitAfterCommandLine unchanged, so startup continues after printing;
                // it is hidden from its own listing and also answers to /?.
                var helpArg = new CommandLineArgument("--help", arg =>
                {
                    ShowHelp();
                }) { showInHelp = false };

                helpArg.aliases.Add("/?");
                Commands.Add(helpArg);
            }
            if(EnableSimpleUpdateCommands)
            {
                Commands.Add(new CommandLineArgument("--sucopy", arg =>
                {
                    ExitAfterCommandLine = true;
                    // Parts follow DownloaderSettings.InstallArgs: source folder, process id,
                    // destination folder and executable name; a missing part makes the indexing
                    // below throw, which Process catches and logs.
                    var parts = ((string)arg).Split('|');
                    try
                    {
                        // The old process is killed and awaited before its files are overwritten;
                        // any exception from finding or killing it is ignored and the copy still
                        // runs.
                        int.TryParse(parts[1], out var id);
                        var process = System.Diagnostics.Process.GetProcessById(id);
                        process.Kill();
                        process.WaitForExit();

                    }catch(Exception e)
                    {

                    }
                    SimpleUpdater.CopyAllFiles(parts[0], parts[2], true);

                    Proc.CmdRunEx(Path.Combine(parts[2], parts[3]), true, false, true, true);
                }, true, false, false) { showInHelp = false });
            }

            if(EnableWindowsServiceCommands)
            {
                Commands.Add(new CommandLineArgument("--install", arg =>
                {
                    ExitAfterCommandLine = true;
                    ServiceHelper.AutoInstall();
                    
                }) {
                    description = "Install this process as a service."
                });

                Commands.Add(new CommandLineArgument("--uninstall", arg =>
                {
                    ExitAfterCommandLine = true;
                    ServiceHelper.AutoInstall(true);

                })
                {
                    description = "Uninstall this process as a service."
                });
            }
            if(EnablePostBuild)
            {
                Commands.Add(new CommandLineArgument("--postbuild", arg =>
                {

                    var exe = (string)arg;
                    ExitAfterCommandLine = true;
                    if(File.Exists(exe))
                    {
                        // ZipFiles runs before CleanupFiles, so files are removed only after being
                        // packed; a missing exe logs an error and packs nothing.
                        var files = PostBuild.Packer.FindPackableFiles();
                        DefLogs.Log.O($"Packing {files.Count} Files");
                        DefLogs.Log.O($"Host Executable: {arg}");
                        PostBuild.Packer.ZipFiles(files, exe);
                        PostBuild.Packer.CleanupFiles(files);
                        DefLogs.Log.O($"Finished Packing Files");
                    } else
                    {
                        DefLogs.Log.E("Cannot Pack files - No Host Exe");
                    }
                })
                {
                    showInHelp = false
                });
                Commands.Add(new CommandLineArgument("--custompostbuild", arg =>
                {
                    try
                    {
                        var exe = (string)arg;
                        // The same path is passed as both arguments, and ExitAfterCommandLine is
                        // left unchanged.
                        PostBuild.CustomPostBuild.ExecutePostBuildMethods(exe, exe);
                    } catch(Exception e)
                    {
                        DefLogs.Log.E($"Cannot Run Custom Build {e.ToString()}");
                    }
                    
                    
                })
                {
                    showInHelp = false
                });
            }
        }

        /// <summary>
        /// Returns false when any handler asked to exit. For example, args {"--install"} runs the
        /// install handler, which sets ExitAfterCommandLine, so the result is false.
        /// </summary>
        public static bool SetupWinformsArgs(string[] args, bool useDefaults=true)
        {
            if(useDefaults)
                SetupCommandLine();

            ProcessArguments(args);
            return !ExitAfterCommandLine;
        }

        public static void ProcessArguments(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                Process(args[i]);
            }
        }

        /// <summary>
        /// Every matching handler runs, not just the first; an exception in one is logged with its
        /// description and does not stop the rest.
        /// </summary>
        public static void Process(string fullArgument)
        {
            foreach(var arg in Commands)
            {
                if(arg.Test(fullArgument))
                {
                    try
                    {
                        var arguments = arg.GetArgument(fullArgument);
                        arg.Run(arguments);
                    }
                    catch(Exception e)
                    {
                        var message = $"Command Line Argument Error: {e.ToString()}\n{arg.ToString()}.";
                        DefLogs.Log.E(message);

                        if(EnableHelp)
                        {
                            DefLogs.Log.O("For help try --help.");
                        }
                        
                    }
                }
            }
        }

        public static void ShowHelp()
        {
            // Entries are joined with no separator, so any line breaks come from each argument's
            // ToString.
            var helpArgs = Commands.Where(o => o.showInHelp).Select(o => o.ToString()).ToList();
            helpArgs.Insert(0, "^6Showing Help^\n");

            DefLogs.Log.O(string.Join("", helpArgs));
        }

    }

}
