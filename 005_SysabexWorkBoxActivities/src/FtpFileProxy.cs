/*
 * Presents a file on an FTP server as a FileInfo by answering the calls made through a RealProxy's
 * transparent proxy. The constructors store the file's URL and optional credentials. Invoke
 * matches each intercepted call by method name, answers the name members from the URL string
 * alone, and turns size, timestamp and delete calls into one FTP request each. Any other member
 * throws NotSupportedException.
 */
using System;
using System.IO;
using Microsoft.SharePoint;
using System.Net;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting;

namespace Sysabex.WorkBox.Activities
{
    internal class FtpFileProxy : RealProxy
    {
        public string Path { get; set; }
        public ICredentials Credentials { get; set; }

        /// <summary>
        /// Passing typeof(FileInfo) to the base is what lets the transparent proxy be cast to
        /// FileInfo. Path must be a URL that WebRequest.Create turns into an FtpWebRequest, or the
        /// casts in Invoke fail.
        /// </summary>
        public FtpFileProxy(string path)
            : base(typeof(FileInfo))
        {
            Path = path;
        }
        public FtpFileProxy(string path, ICredentials c) : this(path)
        {
            Credentials = c;
        }
        public override IMessage Invoke(IMessage m)
        {
            IMethodCallMessage call = m as IMethodCallMessage;
            LogicalCallContext lContext = call.LogicalCallContext;

            // A new request is built on every call, so nothing is cached: SIZE fills ContentLength
            // and MDTM fills LastModified.
            if (call.MethodName == "get_Length" || call.MethodName == "get_LastWriteTimeUtc")
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(Path);
                if (Credentials != null)
                {
                    request.Credentials = Credentials;
                }

                if (call.MethodName == "get_Length")
                {
                    request.Method = "SIZE";
                }
                if (call.MethodName == "get_LastWriteTimeUtc")
                {
                    request.Method = "MDTM";
                }

                object returnValue = null;
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    if (call.MethodName == "get_Length")
                    {
                        returnValue = response.ContentLength;
                    }
                    if (call.MethodName == "get_LastWriteTimeUtc")
                    {
                        returnValue = response.LastModified;
                    }
                }
                return new ReturnMessage(returnValue, null, 0, lContext, call);
            }

            if (call.MethodName == "get_FullName")
            {
                object returnValue = Path;
                return new ReturnMessage(returnValue, null, 0, lContext, call);
            }
            if (call.MethodName == "get_Name")
            {
                object returnValue = Path.Substring(Path.LastIndexOf('/') + 1);
                return new ReturnMessage(returnValue, null, 0, lContext, call);
            }
            if (call.MethodName == "Delete")
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(Path);
                if (Credentials != null)
                {
                    request.Credentials = Credentials;
                }

                request.Method = "DELE";
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    // Only FileActionOK counts as success; any other status that reaches here
                    // becomes a plain Exception that names it.
                    if (response.StatusCode != FtpStatusCode.FileActionOK)
                    {
                        throw new Exception("Response StatusCode " + response.StatusCode + ".");
                    }
                }
                return new ReturnMessage(null, null, 0, lContext, call);
            }

            throw new NotSupportedException();

        }
    }
}
