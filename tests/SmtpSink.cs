/*
 * Listens on a loopback port and behaves as a minimal SMTP server. It greets, answers every other
 * command with success, and keeps the text between DATA and a lone dot as one message. Accept runs
 * on a background thread, serving one connection at a time, and adds to Messages under a lock on
 * that list, so readers lock it too. ForWorkBoxLoggers keeps one process-wide instance, hands its
 * port to WBGlobals, and clears its messages on each access. Decoded turns a kept message into
 * readable text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Sysabex.Tests
{
    /// <summary>A mail server on this machine that keeps every message it is sent.</summary>
    internal sealed class SmtpSink : IDisposable
    {
        private readonly TcpListener listener;
        /// <summary>
        /// Written by the accept thread; lock on the list itself when reading or clearing it.
        /// </summary>
        internal readonly List<string> Messages = new List<string>();
        private static SmtpSink shared;

        /// <summary>
        /// The sink that WorkBox's mail loggers send to: they keep the port they were made with for
        /// the life of the process, so every test that reads their mail shares this one.
        /// </summary>
        internal static SmtpSink ForWorkBoxLoggers
        {
            get
            {
                // The first access creates the sink and points WBGlobals at its port; later
                // accesses reuse it.
                if (shared == null)
                {
                    shared = new SmtpSink();
                    Sysabex.WorkBox.Common.WBGlobals.MailLoggerSmtpPort = shared.Port;
                }
                lock (shared.Messages)
                {
                    // Every access clears earlier mail, so a test sees only the messages sent
                    // after it took the sink.
                    shared.Messages.Clear();
                }
                return shared;
            }
        }

        /// <summary>
        /// Port 0 lets the system pick a free port; Port reports the one chosen.
        /// </summary>
        internal SmtpSink(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            // A background thread, so it does not keep the process alive.
            new Thread(Accept) { IsBackground = true }.Start();
        }

        internal int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Loops until Dispose stops the listener. The socket or disposal exception that follows
        /// ends the thread without error.
        /// </summary>
        private void Accept()
        {
            try
            {
                while (true)
                {
                    // Each client is served to the end before the next one is accepted.
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                    using (var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        writer.WriteLine("220 sink");
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (line.StartsWith("DATA", StringComparison.OrdinalIgnoreCase))
                            {
                                writer.WriteLine("354 go on");
                                var message = new StringBuilder();
                                // A line holding only '.' ends the message and is not kept.
                                while ((line = reader.ReadLine()) != null && line != ".")
                                {
                                    message.AppendLine(line);
                                }
                                lock (Messages)
                                {
                                    Messages.Add(message.ToString());
                                }
                                writer.WriteLine("250 kept");
                            }
                            else if (line.StartsWith("QUIT", StringComparison.OrdinalIgnoreCase))
                            {
                                writer.WriteLine("221 bye");
                                break;
                            }
                            else
                            {
                                writer.WriteLine("250 ok");
                            }
                        }
                    }
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>A message's text: its headers, then its body decoded from Base64 when sent so.</summary>
        internal static string Decoded(string message)
        {
            // Normalizes line ends so that the header/body split is simply the first blank line.
            message = message.Replace("\r\n", "\n");
            int split = message.IndexOf("\n\n", StringComparison.Ordinal);
            // The message is returned unchanged when it has no blank line or no base64 transfer
            // header anywhere.
            if (split < 0 || message.IndexOf("Content-Transfer-Encoding: base64", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return message;
            }
            // The body after the blank line has its line breaks removed and is Base64-decoded as
            // UTF-8; for example, 'aGk=' becomes 'hi'.
            string body = Encoding.UTF8.GetString(Convert.FromBase64String(message.Substring(split + 2).Replace("\n", string.Empty)));
            return message.Substring(0, split) + "\n\n" + body;
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
