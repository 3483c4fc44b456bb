// Stand-in for the vendor's update server, bound to 127.0.0.1: `UpdateServer.exe <port> <root>`.
// GET returns the file under <root> at the URL's path; POST /getVersion.php with the form field
// "id" returns that id's entry of <root>/customers.json, and 404 with an empty body for an
// unknown id.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace UpdateServer
{
    public static class Program
    {
        public static void Main(string[] xArgs)
        {
            Start(int.Parse(xArgs[0]), xArgs[1]);
            Console.WriteLine($"UpdateServer: http://127.0.0.1:{xArgs[0]}/ serves {Path.GetFullPath(xArgs[1])}");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Startet den Server; die Anfragen werden nacheinander in einem Hintergrund-Thread
        /// beantwortet.
        /// </summary>
        /// <param name="xPort">Port auf 127.0.0.1</param>
        /// <param name="xRoot">Ordner, dessen Dateien ausgeliefert werden</param>
        public static void Start(int xPort, string xRoot)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{xPort}/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    Answer(listener.GetContext(), xRoot);
                }
            }) { IsBackground = true }.Start();
        }

        private static void Answer(HttpListenerContext xContext, string xRoot)
        {
            byte[] body = null;
            string path = Path.Combine(xRoot, Uri.UnescapeDataString(xContext.Request.Url.AbsolutePath).TrimStart('/'));
            if (xContext.Request.HttpMethod == "POST" && xContext.Request.Url.AbsolutePath == "/getVersion.php")
            {
                string id = new StreamReader(xContext.Request.InputStream).ReadToEnd().Split('&').Select(xField => xField.Split('='))
                                .Where(xField => xField[0] == "id").Select(xField => WebUtility.UrlDecode(xField[1])).FirstOrDefault();
                JToken customer = id == null ? null : JObject.Parse(File.ReadAllText(Path.Combine(xRoot, "customers.json")))[id];
                if (customer != null) body = Encoding.UTF8.GetBytes(customer.ToString());
            }
            else if (xContext.Request.HttpMethod == "GET" && File.Exists(path))
            {
                body = File.ReadAllBytes(path);
            }

            xContext.Response.StatusCode = body == null ? 404 : 200;
            xContext.Response.ContentLength64 = body?.Length ?? 0;
            if (body != null) xContext.Response.OutputStream.Write(body, 0, body.Length);
            xContext.Response.Close();
        }
    }
}
