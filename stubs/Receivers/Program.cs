// Stand-in of the two servers that the game sends to, which can't be had here: the telemetry
// collector (its HTTP API takes a form with an api_key and an event: one JSON event or an array of
// them) and the issue tracker (its REST API: create metadata, new tickets, attachments). One
// program listens on 127.0.0.1 at the port given on its command line, prints what it gets, and
// answers as those servers do. Given a process id too, it stops when that process (the player) ends.
//   dotnet run --project stubs/Receivers -- 5080 [PID]
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;

namespace Receivers
{
    public static class Program
    {
        private static readonly Dictionary<string, JsonObject> Tickets = new Dictionary<string, JsonObject>();

        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            if (args.Length > 1)
            {
                Process parent = Process.GetProcessById(int.Parse(args[1]));
                new Thread(() => { parent.WaitForExit(); Environment.Exit(0); }) { IsBackground = true }.Start();
            }
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"[receivers] listening on http://127.0.0.1:{port}/: telemetry at /httpapi, tracker at /rest/api/2");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Console.WriteLine("[receivers] " + e.Message);
                    Answer(context.Response, 500, "{\"errorMessages\":[\"" + HttpUtility.JavaScriptStringEncode(e.Message) + "\"]}");
                }
            }
        }

        private static void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath.TrimEnd('/');
            byte[] body;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }
            if (request.HttpMethod == "POST" && path == "/httpapi")
            {
                Telemetry(Encoding.UTF8.GetString(body), response);
                return;
            }
            if (!path.StartsWith("/rest/api/2/"))
            {
                Answer(response, 404, "{\"errorMessages\":[\"No such resource\"]}");
                return;
            }
            // The tracker takes Basic credentials only.
            string auth = request.Headers["Authorization"] ?? "";
            // Any non-empty Basic credential is let through; the real tracker checks the user and
            // password.
            if (!auth.StartsWith("Basic ") || auth.Length == 6)
            {
                Answer(response, 401, "{\"errorMessages\":[\"Not authenticated\"]}");
                return;
            }
            string[] parts = path.Substring("/rest/api/2/".Length).Split('/');
            if (request.HttpMethod == "GET" && path == "/rest/api/2/issue/createmeta")
            {
                CreateMeta(request.QueryString["projectKeys"], request.QueryString["issuetypeNames"], response);
            }
            else if (request.HttpMethod == "POST" && path == "/rest/api/2/issue")
            {
                CreateIssue(request, JsonNode.Parse(Encoding.UTF8.GetString(body)).AsObject(), response);
            }
            else if (request.HttpMethod == "POST" && parts.Length == 3 && parts[0] == "issue" && parts[2] == "attachments")
            {
                Attach(parts[1], request, body, response);
            }
            else
            {
                Answer(response, 404, "{\"errorMessages\":[\"No such resource\"]}");
            }
        }

        private static void Telemetry(string form, HttpListenerResponse response)
        {
            var values = HttpUtility.ParseQueryString(form);
            // Only the presence of api_key is checked; the real collector rejects keys it does not
            // know.
            if (string.IsNullOrEmpty(values["api_key"]) || string.IsNullOrEmpty(values["event"]))
            {
                Answer(response, 400, "missing_event");
                return;
            }
            JsonNode events = JsonNode.Parse(values["event"]);
            List<JsonNode> batch = events is JsonArray array ? array.ToList() : new List<JsonNode> { events };
            Console.WriteLine($"[telemetry] batch of {batch.Count} event(s): {string.Join(", ", batch.Select(e => (string) e["event_type"]))}");
            foreach (JsonNode ev in batch)
            {
                Console.WriteLine("[telemetry]   " + ev.ToJsonString());
            }
            Answer(response, 200, "success");
        }

        /// <summary>
        /// The fields that a ticket of any project and type takes, by their names and keys.
        /// </summary>
        private static void CreateMeta(string project, string issueType, HttpListenerResponse response)
        {
            // Echoes any project key and type name with the same four fields, whereas the real
            // tracker lists only projects the caller can create issues in, each with its own
            // configured fields.
            var fields = new JsonObject();
            foreach (string name in new[] { "Summary", "Description", "Environment", "Labels" })
            {
                fields[name.ToLowerInvariant()] = new JsonObject { ["name"] = name, ["key"] = name.ToLowerInvariant() };
            }
            var type = new JsonObject { ["name"] = issueType, ["fields"] = fields };
            var meta = new JsonObject { ["projects"] = new JsonArray(new JsonObject { ["key"] = project, ["issuetypes"] = new JsonArray(type) }) };
            Answer(response, 200, meta.ToJsonString());
        }

        private static void CreateIssue(HttpListenerRequest request, JsonObject data, HttpListenerResponse response)
        {
            JsonObject fields = data["fields"]?.AsObject();
            var errors = new JsonObject();
            if (string.IsNullOrWhiteSpace((string) fields?["project"]?["key"]))
                errors["project"] = "project is required";
            if (string.IsNullOrWhiteSpace((string) fields?["summary"]))
                errors["summary"] = "You must specify a summary of the issue.";
            if (errors.Count > 0)
            {
                Answer(response, 400, new JsonObject { ["errors"] = errors }.ToJsonString());
                return;
            }
            // Ids and key numbers come from one count across all projects, so after TEST-1 the
            // first ticket in project DEMO becomes DEMO-2, while the real tracker numbers each
            // project from 1.
            int id = 10000 + Tickets.Count + 1;
            string key = $"{(string) fields["project"]["key"]}-{Tickets.Count + 1}";
            Tickets[key] = fields;
            Console.WriteLine($"[tracker] ticket {key} ({(string) fields["issuetype"]?["name"]}): {(string) fields["summary"]}");
            Console.WriteLine("[tracker]   " + fields.ToJsonString());
            Answer(response, 201, new JsonObject { ["id"] = id.ToString(), ["key"] = key, ["self"] = $"{request.Url.GetLeftPart(UriPartial.Authority)}/rest/api/2/issue/{id}" }.ToJsonString());
        }

        /// <summary>
        /// Takes a multipart form's file parts, as a browser or WebClient.UploadFile sends them.
        /// </summary>
        private static void Attach(string key, HttpListenerRequest request, byte[] body, HttpListenerResponse response)
        {
            if (!Tickets.ContainsKey(key))
            {
                Answer(response, 404, "{\"errorMessages\":[\"Issue does not exist\"]}");
                return;
            }
            if (request.Headers["X-Atlassian-Token"] != "nocheck")
            {
                Answer(response, 403, "{\"errorMessages\":[\"XSRF check failed\"]}");
                return;
            }
            string contentType = request.ContentType ?? "";
            int boundaryAt = contentType.IndexOf("boundary=", StringComparison.Ordinal);
            if (!contentType.StartsWith("multipart/form-data") || boundaryAt < 0)
            {
                Answer(response, 415, "{\"errorMessages\":[\"Expected a multipart form\"]}");
                return;
            }
            byte[] boundary = Encoding.ASCII.GetBytes("--" + contentType.Substring(boundaryAt + 9).Trim('"'));
            var answer = new JsonArray();
            int at = IndexOf(body, boundary, 0);
            while (at >= 0)
            {
                int headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), at);
                int next = IndexOf(body, boundary, at + boundary.Length);
                if (headersEnd < 0 || next < 0)
                    break;
                string headers = Encoding.UTF8.GetString(body, at, headersEnd - at);
                int size = next - 2 - (headersEnd + 4);
                int nameAt = headers.IndexOf("filename=\"", StringComparison.Ordinal);
                if (nameAt >= 0)
                {
                    string fileName = headers.Substring(nameAt + 10, headers.IndexOf('"', nameAt + 10) - nameAt - 10);
                    string type = headers.Split("\r\n").FirstOrDefault(h => h.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase))?.Substring(13).Trim();
                    Console.WriteLine($"[tracker] {key} attachment {fileName} ({type}, {size} bytes)");
                    // The real tracker's answer also carries each attachment's id and links; this
                    // one gives only name, size and type, and keeps no content.
                    answer.Add(new JsonObject { ["filename"] = fileName, ["size"] = size, ["mimeType"] = type });
                }
                at = next;
            }
            Answer(response, 200, answer.ToJsonString());
        }

        private static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            for (int i = start; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }

        private static void Answer(HttpListenerResponse response, int status, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = text.StartsWith("{") || text.StartsWith("[") ? "application/json" : "text/plain";
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
