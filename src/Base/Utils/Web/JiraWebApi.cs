/*
 * A client for an issue tracker's REST API version 2 that sends JSON requests with Basic
 * authorization through TrustyWebClientWithTimeout. CallGet and CallPost add Params to the query
 * string once Params has been created. UploadFile writes the bytes to a temporary file and posts
 * that file. CreateIssue first reads create metadata to map field display names to field keys,
 * then posts the issue and returns its key. Params is shared instance state, so values set by
 * CreateIssue are also sent by later calls on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Base.Utils.Web
{
    public class JiraWebApi
    {
        /// <summary>
        /// The tracker's address; the start argument -trackerUrl=URL sets it (Game.ApplyCommandLineArgs).
        /// </summary>
        public static string TrackerUri = "https://tracker.example";

        /// <summary>
        /// Every call appends its method path to this base after a slash.
        /// </summary>
        private static string JiraApiUri => TrackerUri + "/rest/api/2";
        
        /// <summary>
        /// GetIssueUrl fills the {0} placeholder with the issue key.
        /// </summary>
        private static string JiraIssueUri => TrackerUri + "/browse/{0}"; //key

        private NameValueCollection _params;

        public NameValueCollection Params {
            // Created on first read; until then _params stays null and requests carry no query
            // string.
            get => _params ?? (_params = new NameValueCollection());
        }

        public string CallGet(string method, string auth, float timeoutSeconds = 10)
        {
            // Seconds become milliseconds, e.g. the default 10 gives 10000.
            using (var client = new TrustyWebClientWithTimeout {TimeoutMilliseconds = (int) (timeoutSeconds * 1000)}) {
                if (_params != null)
                    client.QueryString.Add(_params);
                // auth is inserted verbatim after "Basic ", so it must already be the encoded
                // credential string.
                client.Headers.Add(HttpRequestHeader.Authorization, "Basic " + auth);
                client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                // HTTP error statuses surface as WebException, which GetErrorsFromException can
                // read.
                return client.DownloadString(JiraApiUri + "/" + method);
            }
        }

        public string CallPost(string method, string auth, string data, float timeoutSeconds = 10)
        {
            using (var client = new TrustyWebClientWithTimeout {TimeoutMilliseconds = (int) (timeoutSeconds * 1000)}) {
                if (data == null)
                    throw new InvalidOperationException("Calling web method with 'POST' verb without data");
                
                if (_params != null)
                    client.QueryString.Add(_params);

                client.Headers.Add(HttpRequestHeader.Authorization, "Basic " + auth);
                client.Headers.Add(HttpRequestHeader.ContentType, "application/json");

                var uri = JiraApiUri + "/" + method;
                return client.UploadString(uri, "POST", data);
            }
        }

        public void UploadFile(string method, string auth, string fileName, string contentType, byte[] data, float timeoutSeconds = 10) {
            if (data == null)
                throw new InvalidOperationException("Calling web method with 'POST' verb without data");
            // Attachments cannot be uploaded from memory, so use TMP
            var tempPath = Path.Combine(Path.GetTempPath(), fileName);
            try
            {
                using (var file = File.Create(tempPath))
                {
                    file.Write(data, 0, data.Length);
                    file.Close();
                }
                
                using (var client = new TrustyWebClientWithTimeout {TimeoutMilliseconds = (int) (timeoutSeconds * 1000)}) {        
                    if (_params != null)
                        client.QueryString.Add(_params);

                    client.Headers.Add(HttpRequestHeader.Authorization, "Basic " + auth);
                    client.Headers.Add(HttpRequestHeader.ContentType, contentType ?? "application/json");
                    client.Headers.Add("X-Atlassian-Token", "nocheck");

                    var uri = JiraApiUri + "/" + method;
                    client.UploadFile(uri, "POST", tempPath);
                }
            }
            finally
            {
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
            }
        }

        public string CreateIssue(string auth, string project, string issueType, IDictionary<string, object> fields) {
            
            // Clears any previous query values before setting the createmeta filters.
            Params.Clear();
            Params.Add("projectKeys", project);
            Params.Add("issuetypeNames", issueType);
            Params.Add("expand", "projects.issuetypes.fields");
            
            // Maps each field's display name to its field key. First throws
            // InvalidOperationException when the project or issue type is missing, and
            // ToDictionary throws on duplicate display names.
            var fm = JObject.Parse(CallGet("issue/createmeta", auth, 10))["projects"]
                .First(p => (string) p["key"] == project)["issuetypes"]
                .First(i => (string) i["name"] == issueType)["fields"]
                .ToDictionary(f => (string) ((JProperty)f).Value["name"], 
                    f => (string) ((JProperty)f).Value["key"]);
            
            var data = JObject.FromObject(new {
                fields = new {
                    project = new {
                        key = project
                    },
                    issuetype = new {
                        name = issueType
                    }
                }
            });
            
            // Caller keys may be display names or raw field keys; names with no match are sent
            // unchanged.
            foreach (var fieldData in fields) {
                if (!fm.TryGetValue(fieldData.Key, out var key))
                    key = fieldData.Key;

                // Only a Dictionary<string, object> value is built into a nested object entry by
                // entry, e.g. {"value": "High"}; any other value is converted as a whole by
                // JToken.FromObject.
                if (fieldData.Value is Dictionary<string, object> values) {
                    var cfv = new JObject();
                    foreach (var kv in values)
                        cfv[kv.Key] = JToken.FromObject(kv.Value);
                    data["fields"][key] = cfv;
                }
                else {
                    data["fields"][key] = JToken.FromObject(fieldData.Value);
                }
            }

            var jsonData = data.ToString(Formatting.None);
            // The created issue's key is read from the "key" property of the POST response.
            return JObject.Parse(CallPost("issue", auth, jsonData)).GetValue<string>("key");
        }
        
        public void AttachFileToIssue(string auth, string issueId, string fileName, string contentType, byte[] fileData) {
            var url = "issue/" + issueId + "/attachments";
            // Attachments get a 90 second timeout instead of the 10 second default.
            UploadFile(url, auth, fileName, contentType, fileData, timeoutSeconds: 90);
        }

        public static string GetIssueUrl(string key) {
            return string.Format(JiraIssueUri, key);
        }

        public static IList<string> GetErrorsFromException(Exception e) {
            // Only HTTP 400 responses are parsed; any other exception gives an empty list.
            if (e is WebException { Response: HttpWebResponse { StatusCode: HttpStatusCode.BadRequest } } webEx) {
                try {
                    string response = new StreamReader(webEx.Response.GetResponseStream()).ReadToEnd();
                    // e.g. {"errors":{"summary":"You must specify a summary of the issue.","description":"You must specify a description."}}

                    Debug.Log(response);
                    
                    var responseObject = JObject.Parse(response);
                    var errors = (JObject) responseObject["errors"];
                    // Returns the messages only and drops the field names. A missing "errors"
                    // object or unparsable body ends in the empty list below.
                    return errors.Properties().Select(tk => (string) tk.Value).ToList();
                }
                catch (Exception) {
                }
            }

            return new string[] {};
        }
    }

    public static class WebExtensionMethods {
        public static T GetValue<T>(this JObject obj, string name) {
            // E.g. obj.GetValue<string>("key") reads a created issue's key.
            return obj.GetValue(name).Value<T>();
        }
    }
}
