/*
 * Holds a network path and credentials; the net-use variant connects to the share when constructed
 * and removes that connection when disposed. Creating it in a using block ties the connection to
 * that scope. The subclass runs net.exe through ShellCommandExecuter.ExecuteProgram with a
 * timeout, and turns any non-zero exit code into an exception.
 */
using System;
using System.IO;
using System.Threading;

namespace Sysabex.WorkBox.Common
{
    /// <summary>
    /// Utility for use authentification on remote resources
    /// </summary>
    public abstract class ResourceAuthenticationProvider : IDisposable
    {
        private string _path;
        private string _user;
        private string _password;

        public string Path
        {
            get { return (_path); }
            protected set { _path = value; }
        }

        public string User
        {
            get { return (_user); }
            protected set { _user = value; }
        }

        public string Password
        {
            get { return (_password); }
            protected set { _password = value; }
        }

        protected ResourceAuthenticationProvider(string path, string user, string password)
        {
            Path = path;
            User = user;
            Password = password;
        }

        public abstract void Dispose();
    }

    /// <summary>
    /// Utility for use authentification on remote resources using Net Use shell command
    /// </summary>
    public class ShareNetUseResourceAuthenticationProvider : ResourceAuthenticationProvider
    {
        /// <summary>
        /// Milliseconds ShellCommandExecuter waits for net.exe before killing it. The constructor
        /// sets 7000 and uses it before any caller can change the value.
        /// </summary>
        public int Timeout { get; set; }

        private bool _connected;

        public ShareNetUseResourceAuthenticationProvider(string path, string user, string password)
            : base(path, user, password)
        {
            Timeout = 7000;

            // Keeps the text before the last backslash, turning a file path such as
            // \\server\share\a.txt into \\server\share. A path with no backslash makes Substring
            // throw ArgumentOutOfRangeException.
            Path = Path.Substring(0,Path.LastIndexOf('\\'));

            // Unless both a user and a password are given, no connection is made, _connected stays
            // false and Dispose does nothing.
            if (User != null && User.Length > 0 && Password != null && Password.Length > 0)
            {
                // /y answers yes to any prompt from net use.
                string arguments = String.Format("use {0} /user:{1} {2} /y", QuoteArgument(Path), QuoteArgument(User), QuoteArgument(Password));
                int exitCode = ShellCommandExecuter.ExecuteProgram("net.exe", arguments, Timeout);
                if (exitCode != 0)
                {
                    throw new Exception("Connection failed. Net use exit code " + exitCode + ".");
                }
                _connected = true;
            }
        }

        /// <summary>
        /// Deletes the connection for Path only when the constructor created one,
        /// and throws on a non-zero exit code.
        /// </summary>
        public override void Dispose()
        {
            if (!_connected)
            {
                return;
            }
            String arguments = String.Format("use {0} /delete", QuoteArgument(Path));
            int exitCode = ShellCommandExecuter.ExecuteProgram("net.exe", arguments, Timeout);
            if (exitCode != 0)
            {
                throw new Exception("Removing credential from cache failed. Net use exit code " + exitCode + ".");
            }
        }

        /// <summary>
        /// Wraps a value in double quotes and escapes inner quotes with a backslash, so a value
        /// containing spaces stays one argument. A null value becomes an empty quoted argument.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", "\\\"") + "\"";
        }
    }
}
