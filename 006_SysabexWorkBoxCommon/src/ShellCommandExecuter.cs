using System;
using System.Diagnostics;
using System.IO;

namespace Sysabex.WorkBox.Common
{
    static class ShellCommandExecuter
    {
        /// <summary>
        /// Execute the command in Shell
        /// </summary>
        public static int ExecuteCommand(String command, int timeout)
        {
            ProcessStartInfo processInfo = new ProcessStartInfo("cmd.exe", "/C " + command);
            processInfo.CreateNoWindow = true;
            processInfo.UseShellExecute = false;

            Process process = Process.Start(processInfo);
            // WaitForExit returns false after the timeout; reading ExitCode of a process still
            // running then throws InvalidOperationException.
            process.WaitForExit(timeout);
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
            process.WaitForExit(timeout);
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
            // Replaces this process's Console output with a writer that is never read.
            Console.SetOut(writer);
            
            ProcessStartInfo processInfo = new ProcessStartInfo("cmd.exe", "/C " + command);
            processInfo.CreateNoWindow = true;
            processInfo.UseShellExecute = false;
            // *** Redirect the output ***
            processInfo.RedirectStandardOutput = true;

            Process process = Process.Start(processInfo);
            // Output is read to the end before waiting, so a full output pipe cannot stall the
            // child; the read blocks until the child closes its output.
            output = process.StandardOutput.ReadToEnd();
            process.WaitForExit(timeout);
            int result = process.ExitCode;
            process.Close();

            return result;
        }
    }
}
