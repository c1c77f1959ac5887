// Stand-in for the WorkBox box-functions service: an HTTP listener on this machine (prefix from the
// first argument, default http://127.0.0.1:8733/Pudelko/). GetFunctionList answers the functions it
// offers; Ask (form fields fn and the arguments) runs one: Echo answers its arguments as
// name=value pairs, Sum adds them up, Upper gives them in capitals.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace BoxFunctions
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:8733/Pudelko/");
            listener.Start();
            Console.WriteLine("Box functions stand-in listening on " + listener.Prefixes.First());
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string answer;
                int status = 200;
                try
                {
                    answer = Answer(context.Request);
                }
                catch (Exception ex)
                {
                    status = 400;
                    answer = ex.Message;
                }
                byte[] body = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private static string Answer(HttpListenerRequest request)
        {
            string operation = request.Url.Segments.Last();
            if (operation == "GetFunctionList")
            {
                return "<Functions><Function Name=\"Echo\" /><Function Name=\"Sum\" /><Function Name=\"Upper\" /></Functions>";
            }
            if (operation != "Ask")
            {
                throw new InvalidOperationException("Unknown operation " + operation);
            }
            NameValueCollection form;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                form = HttpUtility.ParseQueryString(reader.ReadToEnd());
            }
            string[] names = form.AllKeys.Where(k => k != "fn").ToArray();
            switch (form["fn"])
            {
                case "Echo":
                    return string.Join(";", names.Select(n => n + "=" + form[n]));
                case "Sum":
                    return names.Sum(n => double.Parse(form[n], CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
                case "Upper":
                    return string.Join(";", names.Select(n => form[n].ToUpperInvariant()));
                default:
                    throw new InvalidOperationException("Unknown function " + form["fn"]);
            }
        }
    }
}
