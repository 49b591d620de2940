// Stand-in for vMix's Web Controller API: answers its state as XML and takes AddInput with a
// "Browser|url" value; no other function.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace CastDeck.Stubs
{
    internal sealed class VMixStub : StubServer
    {
        private readonly List<string> browserUrls = new List<string>();

        public VMixStub(int port) : base(port)
        {
        }

        protected override string Handle(string path, HttpListenerRequest request, out int status, out string contentType)
        {
            status = 200;
            contentType = "text/xml";
            string function = request.QueryString["Function"];
            string value = request.QueryString["Value"] ?? "";
            if (!path.TrimEnd('/').Equals("/api", StringComparison.OrdinalIgnoreCase))
            {
                status = 404;
            }
            else if (function == null)
            {
                return new XElement("vmix",
                    new XElement("version", "stand-in"),
                    new XElement("inputs", browserUrls.Select((url, i) =>
                        new XElement("input", new XAttribute("number", i + 1), new XAttribute("type", "Browser"), url)))).ToString();
            }
            else if (function == "AddInput" && value.StartsWith("Browser|") && value.Length > 8)
            {
                browserUrls.Add(value.Substring(8));
                contentType = "text/plain";
                return "Function completed successfully.";
            }
            else
            {
                // Every function other than AddInput with a Browser URL gets 500 here, while vMix
                // itself carries out many more functions.
                status = 500;
            }
            contentType = "text/plain";
            return "Não suportado pelo stand-in: " + path + " " + function;
        }
    }
}
