/*
 * Builds and runs commands through cmd /C. Cmd only configures the process; CmdRun starts it, and
 * CmdRunWait also waits and returns the exit code. CmdRunEx controls shell execution, window
 * hiding, starting and waiting, and TaskKill sends a forced taskkill through CmdRunEx.
 */
using System.Diagnostics;

namespace DNA.Utils {
    public class Proc {
        public static Process Cmd(string cmdCommand) {
            var proc = new Process() {
                StartInfo = new ProcessStartInfo {
                    FileName = "cmd",
                    Arguments = $"/C { cmdCommand }"
                }
            };
            return proc;
        }

        public static Process CmdRun(string cmdCommand) {
            Process proc = Cmd(cmdCommand);
            proc.Start();
            return proc;
        }

        public static Process CmdRunEx(string cmdCommand, bool start = true, bool wait = false, bool shellExec = true, bool hide = true) {
            Process proc = Cmd(cmdCommand);
            proc.StartInfo.UseShellExecute = shellExec;
            // Both settings are needed: CreateNoWindow applies only without shell execution, and
            // WindowStyle applies only with it.
            if(hide) {
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }
            if(start)
                proc.Start();
            // Waiting on a process that was never started throws, so wait must be combined with
            // start.
            if (wait)
                proc.WaitForExit();
            return proc;
        }

        public static int CmdRunWait(string cmdCommand) {
            using (Process proc = CmdRun(cmdCommand)) {
                proc.WaitForExit();
                return proc.ExitCode;
            }
        }

        public static void TaskKill(string appname, bool wait = true) {
            // Quotes are stripped so the name can be wrapped in quotes safely on the command line.
            string imageName = (appname ?? "").Replace("\"", "");
            // /F forces termination and /T also ends child processes; start /b with an empty title
            // runs taskkill without opening a new window.
            string cmd = $@"start /b """" ""taskkill"" /F /T /IM ""{imageName}""";
            Process p = CmdRunEx(cmd, true, false, true, true);
            if (wait)
                p.WaitForExit();
        }
    }

}
