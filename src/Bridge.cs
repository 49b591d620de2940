/*
 * Builds the two base URLs, one for the CastDeck server and one for the vMix web API, and makes
 * every network call as a plain HTTP GET with a timeout. DiscoverStudios reads the server's JSON
 * studio list into StudioItem objects. CastDeckUrl builds the output page address, and AddBrowser
 * wraps that address in an AddInput function call. VMixStatus reads the API root XML to find a
 * version element. The methods share no state, and network or parse errors go up to the caller
 * unhandled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace CastDeck.VMixBridge
{
    internal static class Bridge
    {
        public static string NormalizeServer(string value)
        {
            value = (value ?? "").Trim();
            if (value.Length == 0) value = "http://127.0.0.1:3000";
            return value.TrimEnd('/');
        }

        public static string NormalizeApi(string value)
        {
            value = (value ?? "").Trim();
            if (value.Length == 0) value = "http://127.0.0.1:8088/api/";
            value = value.TrimEnd('/');
            if (!value.EndsWith("/api", StringComparison.OrdinalIgnoreCase)) value += "/api";
            return value + "/";
        }

        /// <summary>
        /// One timeout covers both connecting and reading. A non-success HTTP status makes
        /// GetResponse throw a WebException. The body is decoded as UTF-8 whatever charset the
        /// response declares.
        /// </summary>
        public static string Get(string url, int timeoutMs)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "GET";
            req.Timeout = timeoutMs;
            req.ReadWriteTimeout = timeoutMs;
            req.UserAgent = "CastDeck-VMix-Bridge/1.0";
            using (var resp = (HttpWebResponse)req.GetResponse())
            using (var reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        public static List<StudioItem> DiscoverStudios(string castdeckServer)
        {
            var result = new List<StudioItem>();
            string raw = Get(NormalizeServer(castdeckServer) + "/api/studios", 2500);
            var ser = new JavaScriptSerializer();
            // A JSON body that is not an array of objects makes Deserialize throw. A body of
            // "null" yields null, which is handled next as an empty list.
            var list = ser.Deserialize<List<Dictionary<string, object>>>(raw);
            if (list == null) return result;
            foreach (var d in list)
            {
                object id;
                // Entries with a missing or null id are skipped. A missing or empty name falls
                // back to the id, so the display text is never blank.
                if (!d.TryGetValue("id", out id) || id == null) continue;
                object nm;
                d.TryGetValue("name", out nm);
                result.Add(new StudioItem
                {
                    Id = Convert.ToString(id),
                    Name = nm == null || Convert.ToString(nm).Length == 0 ? Convert.ToString(id) : Convert.ToString(nm)
                });
            }
            return result;
        }

        public static string CastDeckUrl(string server, string studioId, string signal)
        {
            // Any signal other than exactly "vpgm" becomes "pgm", so arbitrary command-line text
            // still produces a valid src value. The studio id is escaped because it may be free
            // text the user typed.
            return NormalizeServer(server) + "/out/" + Uri.EscapeDataString(studioId) + "?src=" + (signal == "vpgm" ? "vpgm" : "pgm");
        }

        public static string VMixStatus(string api)
        {
            string xml = Get(NormalizeApi(api), 2500);
            // XDocument.Parse throws if the reply is not XML. The version element is optional and
            // only changes the wording.
            var doc = XDocument.Parse(xml);
            var version = doc.Root == null ? null : doc.Root.Element("version");
            return version == null ? "vMix conectado" : "vMix conectado — versão " + version.Value;
        }

        public static void AddBrowser(string api, string castdeckUrl)
        {
            // The whole "Browser|url" value is escaped so the inner URL's "?" and "&" stay inside
            // the Value parameter. The response body is ignored; only an exception signals
            // failure.
            string url = NormalizeApi(api) + "?Function=AddInput&Value=" + Uri.EscapeDataString("Browser|" + castdeckUrl);
            Get(url, 5000);
        }
    }
}
