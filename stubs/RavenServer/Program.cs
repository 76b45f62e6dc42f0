// Stand-in for a RavenDB 3.0 server: RavenDB's own server does not start under Mono. Started as
// "mono RavenServer.exe <port>", it listens on loopback and keeps documents, their metadata, index
// definitions and attachments in memory for any database name, answering only the requests that
// the RavenDB 3.0 client sends for this project's calls. Queries on the SamplesByTopPeaks index
// use the entries of the map that the server project puts for it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RavenServer
{
    class Database
    {
        public Dictionary<string, JObject> Docs = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, JObject> Indexes = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, KeyValuePair<byte[], JObject>> Attachments =
            new Dictionary<string, KeyValuePair<byte[], JObject>>(StringComparer.OrdinalIgnoreCase);
    }

    class Program
    {
        static readonly Dictionary<string, Database> databases = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);
        static long lastEtag;

        static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Prefixes.Add("http://localhost:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("RavenDB stand-in listening on port " + args[0]);
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Handle(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    Reply(context.Response, 500, new JObject { ["Error"] = e.Message });
                }
            }
        }

        static string NextEtag()
        {
            return Etag(++lastEtag);
        }

        static string Etag(long number)
        {
            return "01000000-0000-0001-0000-" + number.ToString("X12");
        }

        static IEnumerable<JObject> Collection(Database db, string name)
        {
            return db.Docs.Values.Where(d => string.Equals(
                d["@metadata"].Value<string>("Raven-Entity-Name"), name, StringComparison.OrdinalIgnoreCase));
        }

        static void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimEnd('/');
            var query = request.QueryString;
            string dbName = "<system>";
            var m = Regex.Match(path, "^/databases/([^/]+)(.*)$");
            if (m.Success)
            {
                dbName = m.Groups[1].Value;
                path = m.Groups[2].Value;
            }
            Database db;
            if (!databases.TryGetValue(dbName, out db))
                databases[dbName] = db = new Database();
            string method = request.HttpMethod;
            Console.WriteLine(method + " " + dbName + " " + request.Url.PathAndQuery);

            if (path == "/docs" && method == "GET")
            {
                JObject doc;
                if (!db.Docs.TryGetValue(query["id"], out doc))
                {
                    Reply(response, 404, null);
                    return;
                }
                var metadata = MetadataOf(doc);
                foreach (var property in metadata.Properties().Where(p => !p.Name.StartsWith("@")))
                    response.Headers[property.Name] = property.Value.ToString(Formatting.None).Trim('"');
                response.Headers["ETag"] = "\"" + metadata.Value<string>("@etag") + "\"";
                var data = (JObject)doc.DeepClone();
                data.Remove("@metadata");
                Reply(response, 200, data);
            }
            else if (path.StartsWith("/docs/") && method == "PUT")
            {
                var key = path.Substring("/docs/".Length);
                var metadata = new JObject();
                foreach (string header in request.Headers)
                    if (header.StartsWith("Raven-"))
                        metadata[header] = request.Headers[header];
                Reply(response, 201, new JObject { ["Key"] = key, ["Etag"] = Put(db, key, (JObject)ReadJson(request), metadata) });
            }
            else if (path == "/queries" && method == "GET")
            {
                var results = new JArray();
                foreach (var id in query.GetValues("id") ?? new string[0])
                {
                    JObject doc;
                    results.Add(db.Docs.TryGetValue(id, out doc) ? ForResults(doc) : null);
                }
                Reply(response, 200, new JObject { ["Results"] = results, ["Includes"] = new JArray() });
            }
            else if (path == "/bulk_docs" && method == "POST")
            {
                var results = new JArray();
                foreach (JObject command in ReadJson(request))
                {
                    var key = command.Value<string>("Key");
                    if (command.Value<string>("Method") == "DELETE")
                    {
                        results.Add(new JObject { ["Method"] = "DELETE", ["Key"] = key, ["Deleted"] = db.Docs.Remove(key) });
                        continue;
                    }
                    var etag = Put(db, key, (JObject)command["Document"], (JObject)command["Metadata"] ?? new JObject());
                    results.Add(new JObject
                    {
                        ["Etag"] = etag, ["Method"] = "PUT", ["Key"] = key,
                        ["Metadata"] = MetadataOf(db.Docs[key])
                    });
                }
                Reply(response, 200, results);
            }
            else if (path.StartsWith("/indexes/") && method == "PUT")
            {
                var name = path.Substring("/indexes/".Length);
                db.Indexes[name] = (JObject)ReadJson(request);
                Reply(response, 201, new JObject { ["Index"] = name });
            }
            else if (path.StartsWith("/indexes/") && query["definition"] == "yes")
            {
                JObject definition;
                var name = path.Substring("/indexes/".Length);
                if (db.Indexes.TryGetValue(name, out definition))
                    Reply(response, 200, new JObject { ["Index"] = definition });
                else
                    Reply(response, 404, null);
            }
            else if (path.StartsWith("/indexes/dynamic/") && method == "GET")
            {
                var collection = path.Substring("/indexes/dynamic/".Length);
                ReplyQuery(response, "dynamic/" + collection, Collection(db, collection), query);
            }
            else if (path == "/indexes/SamplesByTopPeaks" && method == "GET")
            {
                if (!db.Indexes.ContainsKey("SamplesByTopPeaks"))
                {
                    Reply(response, 404, new JObject { ["Error"] = "There is no index named: SamplesByTopPeaks" });
                    return;
                }
                var ranges = Regex.Matches(query["query"] ?? "", @"(\w+):\[(\S+) TO (\S+)\]").Cast<Match>().ToList();
                var docs = Collection(db, "Samples")
                    .Select(d => new { Doc = d, Entry = TopPeaksEntry(d) })
                    .Where(e => e.Entry != null && ranges.All(r => InRange(e.Entry, r)))
                    .Select(e => e.Doc);
                ReplyQuery(response, "SamplesByTopPeaks", docs, query);
            }
            else if (path.StartsWith("/static/") && method == "PUT")
            {
                var body = new MemoryStream();
                Body(request).CopyTo(body);
                var metadata = new JObject { ["@etag"] = NextEtag() };
                foreach (string header in request.Headers)
                    if (header.StartsWith("Raven-") || header == "Content-Type")
                        metadata[header] = request.Headers[header];
                db.Attachments[path.Substring("/static/".Length)] = new KeyValuePair<byte[], JObject>(body.ToArray(), metadata);
                response.Headers["ETag"] = "\"" + metadata["@etag"] + "\"";
                Reply(response, 201, null);
            }
            else if (path.StartsWith("/static/") && method == "GET")
            {
                KeyValuePair<byte[], JObject> attachment;
                if (!db.Attachments.TryGetValue(path.Substring("/static/".Length), out attachment))
                {
                    Reply(response, 404, null);
                    return;
                }
                foreach (var property in attachment.Value.Properties())
                    response.Headers[property.Name == "@etag" ? "ETag" : property.Name] = "" + property.Value;
                response.StatusCode = 200;
                response.ContentLength64 = attachment.Key.Length;
                response.OutputStream.Write(attachment.Key, 0, attachment.Key.Length);
                response.Close();
            }
            else if (path.StartsWith("/admin/databases/") && method == "PUT")
            {
                Put(db, "Raven/Databases/" + path.Substring("/admin/databases/".Length), (JObject)ReadJson(request), new JObject());
                Reply(response, 200, null);
            }
            else
            {
                Reply(response, 404, null);
            }
        }

        static string Put(Database db, string key, JObject document, JObject metadata)
        {
            metadata = (JObject)metadata.DeepClone();
            metadata["@id"] = key;
            metadata["@etag"] = NextEtag();
            metadata["Last-Modified"] = DateTime.UtcNow.ToString("r");
            metadata["Raven-Last-Modified"] = DateTime.UtcNow.ToString("o");
            document["@metadata"] = metadata;
            db.Docs[key] = document;
            return metadata.Value<string>("@etag");
        }

        static JObject MetadataOf(JObject doc)
        {
            return (JObject)doc["@metadata"].DeepClone();
        }

        static JObject ForResults(JObject doc)
        {
            var result = (JObject)doc.DeepClone();
            result["@metadata"]["Non-Authoritative-Information"] = false;
            return result;
        }

        // The map of SamplesByTopPeaks: P1..P3 the M of the three highest-V peaks, R1 = V1/V2, R2 = V2/V3.
        static Dictionary<string, double> TopPeaksEntry(JObject doc)
        {
            var peaks = doc["Peaks"] as JArray;
            if (peaks == null || peaks.Count < 3)
                return null;
            var top = peaks.OrderByDescending(p => p.Value<double>("V")).Take(3).ToList();
            return new Dictionary<string, double>
            {
                ["P1"] = top[0].Value<double>("M"), ["P2"] = top[1].Value<double>("M"), ["P3"] = top[2].Value<double>("M"),
                ["R1"] = top[0].Value<float>("V") / top[1].Value<float>("V"),
                ["R2"] = top[1].Value<float>("V") / top[2].Value<float>("V")
            };
        }

        static bool InRange(Dictionary<string, double> entry, Match range)
        {
            double value;
            if (!entry.TryGetValue(range.Groups[1].Value.Replace("_Range", ""), out value))
                return false;
            return (range.Groups[2].Value == "*" || value >= Number(range.Groups[2].Value))
                && (range.Groups[3].Value == "*" || value <= Number(range.Groups[3].Value));
        }

        static double Number(string term)
        {
            term = term.Replace("\\", "");
            return double.Parse(term.Substring(term.IndexOf('x') + 1), CultureInfo.InvariantCulture);
        }

        static void ReplyQuery(HttpListenerResponse response, string indexName, IEnumerable<JObject> docs, System.Collections.Specialized.NameValueCollection query)
        {
            var all = docs.ToList();
            int start = int.Parse(query["start"] ?? "0");
            int pageSize = int.Parse(query["pageSize"] ?? "128");
            string now = DateTime.UtcNow.ToString("o"), etag = Etag(lastEtag);
            response.Headers["ETag"] = "\"" + etag + "\"";
            Reply(response, 200, new JObject
            {
                ["Results"] = new JArray(all.Skip(start).Take(pageSize).Select(ForResults)),
                ["Includes"] = new JArray(),
                ["IsStale"] = false,
                ["IndexTimestamp"] = now,
                ["TotalResults"] = all.Count,
                ["SkippedResults"] = 0,
                ["IndexName"] = indexName,
                ["IndexEtag"] = etag,
                ["ResultEtag"] = etag,
                ["Highlightings"] = new JObject(),
                ["NonAuthoritativeInformation"] = false,
                ["LastQueryTime"] = now,
                ["DurationMilliseconds"] = 0
            });
        }

        static Stream Body(HttpListenerRequest request)
        {
            var body = request.InputStream;
            return request.Headers["Content-Encoding"] == "gzip" ? new GZipStream(body, CompressionMode.Decompress) : body;
        }

        static JToken ReadJson(HttpListenerRequest request)
        {
            using (var reader = new JsonTextReader(new StreamReader(Body(request), Encoding.UTF8)) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(reader);
        }

        static void Reply(HttpListenerResponse response, int status, JToken body)
        {
            response.StatusCode = status;
            var bytes = Encoding.UTF8.GetBytes(body == null ? "" : body.ToString(Formatting.None));
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
