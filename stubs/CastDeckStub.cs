// Stand-in for the CastDeck server: serves the studio list it is given at /api/studios and a
// plain page for each of those studios at /out/{id}.
using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Script.Serialization;

namespace CastDeck.Stubs
{
    internal sealed class CastDeckStub : StubServer
    {
        private readonly string studiosJson;
        private readonly List<Dictionary<string, object>> studios;

        /// <summary>
        /// The list is a JSON array of objects with "id" and "name", served as it is given.
        /// </summary>
        public CastDeckStub(string studiosJson, int port) : base(port)
        {
            this.studiosJson = studiosJson;
            studios = new JavaScriptSerializer().Deserialize<List<Dictionary<string, object>>>(studiosJson);
        }

        protected override string Handle(string path, HttpListenerRequest request, out int status, out string contentType)
        {
            status = 200;
            contentType = "application/json";
            if (path == "/api/studios") return studiosJson;
            contentType = "text/html";
            string id = path.StartsWith("/out/") ? Uri.UnescapeDataString(path.Substring(5)) : null;
            foreach (var studio in studios)
            {
                object value;
                if (id == null || !studio.TryGetValue("id", out value) || Convert.ToString(value) != id) continue;
                object name;
                studio.TryGetValue("name", out name);
                string title = Convert.ToString(name);
                return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>CastDeck</title></head><body><h1>"
                    + WebUtility.HtmlEncode(title.Length == 0 ? id : title) + "</h1><p>Estúdio " + WebUtility.HtmlEncode(id)
                    + ", sinal " + WebUtility.HtmlEncode(request.QueryString["src"] ?? "pgm") + "</p></body></html>";
            }
            status = 404;
            contentType = "text/plain";
            return "Não encontrado.";
        }
    }
}
