// Stand-ins for the two hosts the bridge talks to, which can't be had here: a small working
// replacement of the CastDeck server and a plain stand-in for vMix's Web Controller API.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace CastDeck.Stubs
{
    internal static class Program
    {
        /// <summary>
        /// Arguments are positional and optional: studio list file, CastDeck port, vMix port.
        /// </summary>
        private static void Main(string[] args)
        {
            string file = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "studios.json");
            int castdeckPort = args.Length > 1 ? int.Parse(args[1]) : 3000;
            int vmixPort = args.Length > 2 ? int.Parse(args[2]) : 8088;
            new CastDeckStub(File.ReadAllText(file), castdeckPort).Start();
            new VMixStub(vmixPort).Start();
            Console.WriteLine("CastDeck (stand-in): http://127.0.0.1:" + castdeckPort + "/");
            Console.WriteLine("vMix API (stand-in): http://127.0.0.1:" + vmixPort + "/api/");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// Answers one request at a time on 127.0.0.1, on a background thread.
    /// </summary>
    internal abstract class StubServer
    {
        private readonly HttpListener listener = new HttpListener();

        protected StubServer(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        private void Loop()
        {
            while (true)
            {
                var context = listener.GetContext();
                int status;
                string contentType;
                string path = context.Request.RawUrl.Split('?')[0];
                var body = Encoding.UTF8.GetBytes(Handle(path, context.Request, out status, out contentType));
                context.Response.StatusCode = status;
                context.Response.ContentType = contentType + "; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// The path is still escaped, so an escaped slash stays inside its segment.
        /// </summary>
        protected abstract string Handle(string path, HttpListenerRequest request, out int status, out string contentType);
    }
}
