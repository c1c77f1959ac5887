/*
 * Provides process-level tools for the tests. A Stands instance owns a temp folder and a Tds.exe
 * process that listens on a free loopback port and logs SQL to sql.log in that folder. It runs
 * other programs under Mono, with SP_FARM pointing at a farm file copied into the folder. Its
 * static members serve in-process tests: UseFarm and UseSampleFarm switch the farm through
 * SP_FARM, and Request sets an HttpContext for a URL and login. ServedFarm starts
 * SharePointHost.exe on its own copy of the sample farm and adds HTTP and SOAP helpers. Each
 * type's Dispose ends the process it started.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;

namespace Sysabex.Tests
{
    /// <summary>Runs the stand-ins and the programs as a user would: each in its own process.</summary>
    internal sealed class Stands : IDisposable
    {
        /// <summary>
        /// A new folder per instance, so separate runs do not share files; Dispose deletes it with
        /// everything in it.
        /// </summary>
        internal readonly string Folder = Path.Combine(Path.GetTempPath(), "sysabex-" + Guid.NewGuid().ToString("N"));
        internal readonly string SqlLog;
        internal readonly int Port;
        private readonly Process sql;

        internal Stands()
        {
            Directory.CreateDirectory(Folder);
            SqlLog = Path.Combine(Folder, "sql.log");
            // The port is found free and then handed to Tds.exe. WaitForPort holds the constructor
            // until the process listens, so the first program run does not find the port closed.
            Port = FreePort();
            sql = Start("Tds.exe", Port + " " + SqlLog, null);
            WaitForPort(Port);
        }

        /// <summary>A port of this machine that nothing listens on.</summary>
        internal static int FreePort()
        {
            // Binding port 0 makes the system choose one. The port is released before returning,
            // so it is only free at the moment of the probe.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Waits, ten seconds at most, until something listens on the port of this machine.</summary>
        internal static void WaitForPort(int port)
        {
            // 100 tries with 100 ms between them, about ten seconds. When time runs out it returns
            // silently, and the caller's next connect shows the failure.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        internal static string Root
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // Walks up from the test binaries to the folder holding Sysabex.sln; every stubs/
                // path is built from it.
                while (!File.Exists(Path.Combine(dir.FullName, "Sysabex.sln")))
                {
                    dir = dir.Parent;
                }
                return dir.FullName;
            }
        }

        /// <summary>Copies a farm file of stubs/ into the folder, its database server on this run's port.</summary>
        internal string Farm(string name, Action<XDocument> change = null)
        {
            string path = Path.Combine(Folder, name);
            var farm = XDocument.Parse(File.ReadAllText(Path.Combine(Root, "stubs", name)).Replace("127.0.0.1,14330", "127.0.0.1," + Port));
            if (change != null)
            {
                change(farm);
            }
            farm.Save(path);
            return path;
        }

        /// <summary>Points the farm stand-in of this process at the sample farm, fresh.</summary>
        internal static void UseSampleFarm()
        {
            UseFarm(Path.Combine(Root, "stubs", "farm.xml"));
        }

        /// <summary>Makes a request to the URL by the user the current one of this thread.</summary>
        internal static void Request(string url, string login)
        {
            // An application at the test's folder, so that settings read within the request are found.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            // The file name and query string are empty, so only the URL matters; the response
            // writes to TextWriter.Null.
            System.Web.HttpContext.Current = new System.Web.HttpContext(new System.Web.HttpRequest(string.Empty, url, string.Empty), new System.Web.HttpResponse(TextWriter.Null));
            // The login becomes the current user's identity, with no roles.
            System.Web.HttpContext.Current.User = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity(login), new string[0]);
        }

        /// <summary>Points the farm stand-in of this process at a farm file.</summary>
        internal static void UseFarm(string path)
        {
            Environment.SetEnvironmentVariable("SP_FARM", path);
            // The HttpContext is cleared and FarmFile.Reset is called after the variable changes,
            // so the next farm access starts from the new path.
            System.Web.HttpContext.Current = null;
            Microsoft.SharePoint.Administration.FarmFile.Reset();
        }

        internal string Run(string program, string farm)
        {
            using (Process process = Start(program, string.Empty, farm))
            {
                // Output is read to the end before WaitForExit, and the call returns only once the
                // program has exited.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        internal string Sql
        {
            get
            {
                // FileShare.ReadWrite lets the log be read while Tds.exe still holds it open for
                // writing.
                using (var reader = new StreamReader(new FileStream(SqlLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>Starts a program of the test's folder under Mono, its input closed.</summary>
        internal static Process Start(string program, string arguments, string farm, string folder, string user = null)
        {
            // Programs are taken from the test binaries folder and run through mono.
            // WorkingDirectory is the given folder, so files a program writes by relative name,
            // such as the migration data file, land there.
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program) + "\" " + arguments)
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            if (farm != null)
            {
                // SP_FARM and SP_USER are set only when given; otherwise the child inherits this
                // process's environment.
                info.EnvironmentVariables["SP_FARM"] = farm;
            }
            if (user != null)
            {
                info.EnvironmentVariables["SP_USER"] = user;
            }
            Process process = Process.Start(info);
            // Input is closed at once, so a program reading standard input sees its end instead of
            // waiting.
            process.StandardInput.Close();
            return process;
        }

        private Process Start(string program, string arguments, string farm)
        {
            return Start(program, arguments, farm, Folder);
        }

        public void Dispose()
        {
            try
            {
                // Kill throws InvalidOperationException when the process has already exited. That
                // exception is ignored so the folder is still deleted.
                sql.Kill();
            }
            catch (InvalidOperationException)
            {
            }
            sql.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>The host serving a fresh copy of the sample farm after its commands; Log holds its output up to the Serving line.</summary>
    public class ServedFarm : IDisposable
    {
        private readonly Process host;
        internal readonly string Log;
        internal readonly string Folder = Path.Combine(Path.GetTempPath(), "host-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Copies the sample farm and the stubs/workflows markup into a fresh folder. It then
        /// starts the host with 'commands then serve', or just 'serve' when commands is empty. The
        /// host's output is collected up to the first line starting with Serving and kept in Log.
        /// </summary>
        protected ServedFarm(string commands)
        {
            Directory.CreateDirectory(Folder);
            File.Copy(Path.Combine(Stands.Root, "stubs", "farm.xml"), Path.Combine(Folder, "farm.xml"));
            Directory.CreateDirectory(Path.Combine(Folder, "workflows"));
            foreach (string markup in Directory.GetFiles(Path.Combine(Stands.Root, "stubs", "workflows")))
            {
                File.Copy(markup, Path.Combine(Folder, "workflows", Path.GetFileName(markup)));
            }
            host = Stands.Start("SharePointHost.exe", (commands.Length == 0 ? string.Empty : commands + " then ") + "serve", Path.Combine(Folder, "farm.xml"), Folder);
            var log = new System.Text.StringBuilder();
            // Reading stops at the Serving line. If the host exits first, ReadLine returns null
            // and the loop ends.
            for (string line = host.StandardOutput.ReadLine(); line != null; line = host.StandardOutput.ReadLine())
            {
                log.Append(line + "\n");
                if (line.StartsWith("Serving", StringComparison.Ordinal))
                {
                    break;
                }
            }
            Log = log.ToString();
            // Then waits for something to listen on port 2013, the port Get and Soap callers
            // address.
            Stands.WaitForPort(2013);
        }

        /// <summary>A page of the served farm, and its status.</summary>
        internal static string Get(string url, out HttpStatusCode status)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = 60000;
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    status = response.StatusCode;
                    return reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                // Error statuses arrive as a WebException; their body and status are returned the
                // same way as a success.
                using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                {
                    status = ((HttpWebResponse)ex.Response).StatusCode;
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>A SOAP call to a web service of the served farm: the method's element, in the service's namespace, holding the parameters.</summary>
        internal static string Soap(string url, string space, string method, string parameters)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            // SOAPAction is the namespace without its trailing slash, then the method, in quotes;
            // for example, space 'ns/' and method 'M' give "ns/M".
            request.Headers["SOAPAction"] = "\"" + space.TrimEnd('/') + "/" + method + "\"";
            // Parameters are inserted as raw XML, so callers escape any text they pass.
            byte[] body = System.Text.Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><"
                + method + " xmlns=\"" + space + "\">" + parameters + "</" + method + "></soap:Body></soap:Envelope>");
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        public void Dispose()
        {
            host.Kill();
            host.WaitForExit();
        }
    }
}
