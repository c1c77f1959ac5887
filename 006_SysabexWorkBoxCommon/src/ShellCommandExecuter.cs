using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Sysabex.WorkBox.Common
{
    static class ShellCommandExecuter
    {
        /// <summary>
        /// Waits for the process up to the timeout; one still running then is killed, so its
        /// ExitCode can be read.
        /// </summary>
        private static void WaitOrKill(Process process, int timeout)
        {
            if (!process.WaitForExit(timeout))
            {
                process.Kill();
                process.WaitForExit();
            }
        }

        /// <summary>
        /// Execute the command in Shell
        /// </summary>
        public static int ExecuteCommand(String command, int timeout)
        {
            ProcessStartInfo processInfo = new ProcessStartInfo("cmd.exe", "/C " + command);
            processInfo.CreateNoWindow = true;
            processInfo.UseShellExecute = false;

            Process process = Process.Start(processInfo);
            WaitOrKill(process, timeout);
            int result = process.ExitCode;
            process.Close();

            return result;
        }

        /// <summary>
        /// Execute the program directly, without a shell
        /// </summary>
        public static int ExecuteProgram(String fileName, String arguments, int timeout)
        {
            ProcessStartInfo processInfo = new ProcessStartInfo(fileName, arguments);
            processInfo.CreateNoWindow = true;
            processInfo.UseShellExecute = false;

            Process process = Process.Start(processInfo);
            WaitOrKill(process, timeout);
            int result = process.ExitCode;
            process.Close();

            return result;
        }

        /// <summary>
        /// Execute the command in Shell
        /// </summary>
        public static int ExecuteCommandCaptureOutput(String command, int timeout, out string output)
        {
            StringWriter writer = new StringWriter();
            TextWriter originalOut = Console.Out;
            // Temporarily replaces this process's Console output with a writer that is never read.
            Console.SetOut(writer);
            
            ProcessStartInfo processInfo = new ProcessStartInfo("cmd.exe", "/C " + command);
            processInfo.CreateNoWindow = true;
            processInfo.UseShellExecute = false;
            // *** Redirect the output ***
            processInfo.RedirectStandardOutput = true;

            Process process = Process.Start(processInfo);
            // Output is read asynchronously while waiting, so a full output pipe cannot stall the
            // child and the timeout still applies.
            Task<string> readTask = process.StandardOutput.ReadToEndAsync();
            WaitOrKill(process, timeout);
            output = readTask.Wait(timeout) ? readTask.Result : string.Empty;
            int result = process.ExitCode;
            process.Close();
            Console.SetOut(originalOut);

            return result;
        }
    }
}
