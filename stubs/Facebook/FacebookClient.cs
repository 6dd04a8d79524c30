// Replacement for the Facebook C# client library, which no registry here serves: only the members
// the plug-ins call, doing the real work — login and dialog URLs, OAuth callback parsing, and
// Graph API calls over HTTP with the access token, answered as parsed JSON (JsonNode).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Facebook
{
    public class FacebookApiEventArgs : EventArgs
    {
        public FacebookApiEventArgs(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; private set; }
    }

    public class FacebookOAuthResult
    {
        public bool IsSuccess { get { return Error == null; } }
        public string AccessToken { get; internal set; }
        public DateTime Expires { get; internal set; }
        public string Code { get; internal set; }
        public string Error { get; internal set; }
        public string ErrorDescription { get; internal set; }
    }

    public class FacebookClient
    {
        private const string GraphUrl = "https://graph.facebook.com/";

        public string AppId { get; set; }
        public string AccessToken { get; set; }

        public event EventHandler<FacebookApiEventArgs> GetCompleted;
        public event EventHandler<FacebookApiEventArgs> PostCompleted;
        public event EventHandler<FacebookApiEventArgs> DeleteCompleted;

        /// <summary>The OAuth dialog URL with the given parameters; response_type=token unless one is given.</summary>
        public Uri GetLoginUrl(object parameters)
        {
            Dictionary<string, object> query = ToDictionary(parameters);
            if (!query.ContainsKey("response_type"))
            {
                query["response_type"] = "token";
            }
            return new Uri("https://www.facebook.com/dialog/oauth?" + ToQuery(query));
        }

        public Uri GetDialogUrl(string dialog, object parameters)
        {
            Dictionary<string, object> query = ToDictionary(parameters);
            if (!query.ContainsKey("app_id") && AppId != null)
            {
                query["app_id"] = AppId;
            }
            return new Uri("https://m.facebook.com/dialog/" + dialog + "?" + ToQuery(query));
        }

        /// <summary>
        /// Reads an OAuth callback: the access token and expiry, a code, or an error with its
        /// description, from the query and the fragment. Any other URL is not a callback.
        /// </summary>
        public bool TryParseOAuthCallbackUrl(Uri url, out FacebookOAuthResult result)
        {
            result = null;
            var values = new Dictionary<string, string>();
            foreach (string part in new[] { url.Query, url.Fragment })
            {
                foreach (KeyValuePair<string, string> pair in Stubs.Internet.LoopbackRequest.ParsePairs(part.TrimStart('?', '#')))
                {
                    values[pair.Key] = pair.Value;
                }
            }
            string token, code, error, expires, description;
            values.TryGetValue("access_token", out token);
            values.TryGetValue("code", out code);
            values.TryGetValue("error", out error);
            if (token == null && code == null && error == null)
            {
                return false;
            }
            result = new FacebookOAuthResult { AccessToken = token, Code = code, Error = error };
            if (values.TryGetValue("expires_in", out expires))
            {
                result.Expires = DateTime.UtcNow.AddSeconds(double.Parse(expires, CultureInfo.InvariantCulture));
            }
            if (values.TryGetValue("error_description", out description))
            {
                result.ErrorDescription = description;
            }
            return true;
        }

        public Task<object> GetTaskAsync(string path, object parameters)
        {
            return Call(HttpMethod.Get, path, parameters, GetCompleted, CancellationToken.None);
        }

        public Task<object> PostTaskAsync(string path, object parameters)
        {
            return Call(HttpMethod.Post, path, parameters, PostCompleted, CancellationToken.None);
        }

        public Task<object> DeleteTaskAsync(string path, object parameters, CancellationToken cancellationToken)
        {
            return Call(HttpMethod.Delete, path, parameters, DeleteCompleted, cancellationToken);
        }

        /// <summary>
        /// One Graph API call; the completion event is raised before the task ends, with the error
        /// (the Graph error's message) or the parsed result.
        /// </summary>
        private async Task<object> Call(HttpMethod method, string path, object parameters, EventHandler<FacebookApiEventArgs> completed, CancellationToken cancellationToken)
        {
            Dictionary<string, object> values = ToDictionary(parameters);
            if (AccessToken != null && !values.ContainsKey("access_token"))
            {
                values["access_token"] = AccessToken;
            }
            string url = GraphUrl + path.TrimStart('/');
            var request = new HttpRequestMessage(method, method == HttpMethod.Post ? url : url + (url.Contains("?") ? "&" : "?") + ToQuery(values));
            if (method == HttpMethod.Post)
            {
                request.Content = new FormUrlEncodedContent(values.ToDictionary(p => p.Key, p => Format(p.Value)));
            }
            object result = null;
            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    HttpResponseMessage response = await client.SendAsync(request, cancellationToken);
                    string body = await response.Content.ReadAsStringAsync();
                    JsonNode parsed = JsonNode.Parse(body);
                    if (!response.IsSuccessStatusCode)
                    {
                        JsonNode message = parsed is JsonObject && parsed["error"] != null ? parsed["error"]["message"] : null;
                        // A Graph error becomes a plain Exception carrying the error message,
                        // unlike the Facebook C# SDK, which throws FacebookApiException or a
                        // subtype such as FacebookOAuthException.
                        throw new Exception(message != null ? message.GetValue<string>() : "(" + (int)response.StatusCode + ") " + body);
                    }
                    // The result is a System.Text.Json JsonNode, unlike the Facebook C# SDK, whose
                    // results are its own JsonObject and JsonArray types.
                    result = parsed;
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            if (completed != null)
            {
                completed(this, new FacebookApiEventArgs(error));
            }
            if (error != null)
            {
                throw error;
            }
            return result;
        }

        private static Dictionary<string, object> ToDictionary(object parameters)
        {
            var dictionary = parameters as IDictionary<string, object>;
            if (dictionary != null)
            {
                return new Dictionary<string, object>(dictionary);
            }
            var values = new Dictionary<string, object>();
            if (parameters != null)
            {
                foreach (PropertyInfo property in parameters.GetType().GetProperties())
                {
                    values[property.Name] = property.GetValue(parameters);
                }
            }
            return values;
        }

        private static string ToQuery(Dictionary<string, object> values)
        {
            return string.Join("&", values.Where(p => p.Value != null).Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(Format(p.Value))));
        }

        private static string Format(object value)
        {
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }
            var list = value as IEnumerable;
            if (list != null && !(value is string))
            {
                return string.Join(",", list.Cast<object>().Select(Format));
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
