// Stand-in for Twitter's API on the loopback internet (api.twitter.com and the media-upload host):
// the three OAuth 1.0a sign-in steps, 1.1/*.json requests answered with JSON built from the
// request, and the image upload. Each request is recorded by the loopback internet. The signature
// is not checked; the access token is.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using Stubs.Internet;

namespace Stubs.Services
{
    public static class TwitterService
    {
        public enum Decision
        {
            Approve,
            Deny,
            Wait
        }

        public const string Host = "api.twitter.com";
        public const string UploadHost = "upload.twitter.com";
        public const string UserId = "4242";
        public const string ScreenName = "standin_player";

        private static readonly Dictionary<string, string> callbacks = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> verifiers = new Dictionary<string, string>();
        private static readonly HashSet<string> accessTokens = new HashSet<string>();

        /// <summary>What the user does on the authorize page: approve, deny, or nothing yet.</summary>
        public static Decision UserDecision = Decision.Approve;

        public static void Register(LoopbackInternet internet)
        {
            internet.Register(Host, Handle);
            internet.Register(UploadHost, Handle);
        }

        /// <summary>The oauth_* values of a request's Authorization header, decoded.</summary>
        public static Dictionary<string, string> OAuthValues(LoopbackRequest request)
        {
            string header;
            var values = new Dictionary<string, string>();
            if (request.Headers.TryGetValue("Authorization", out header) && header.StartsWith("OAuth "))
            {
                foreach (Match pair in Regex.Matches(header, "([a-z_]+)=\"([^\"]*)\""))
                {
                    values[pair.Groups[1].Value] = Uri.UnescapeDataString(pair.Groups[2].Value);
                }
            }
            return values;
        }

        private static LoopbackResponse Handle(LoopbackRequest request)
        {
            Dictionary<string, string> oauth = OAuthValues(request);
            lock (callbacks)
            {
                switch (request.Path)
                {
                    case "/oauth/request_token":
                        // The consumer key only has to be non-empty here, whereas Twitter rejects
                        // an unknown consumer key with 401 and error 32.
                        if (!oauth.ContainsKey("oauth_callback") || !oauth.ContainsKey("oauth_signature") || string.IsNullOrEmpty(oauth.GetValueOrDefault("oauth_consumer_key")))
                        {
                            return Error(401, 215, "Bad Authentication data.");
                        }
                        string requestToken = "req" + Guid.NewGuid().ToString("N");
                        callbacks[requestToken] = oauth["oauth_callback"];
                        return LoopbackResponse.Text("oauth_token=" + requestToken + "&oauth_token_secret=" + Guid.NewGuid().ToString("N") + "&oauth_callback_confirmed=true");
                    case "/oauth/authorize":
                        string token = request.Query.ContainsKey("oauth_token") ? request.Query["oauth_token"] : "";
                        if (!callbacks.ContainsKey(token))
                        {
                            return LoopbackResponse.Text("<html><body>This page is no longer valid.</body></html>", "text/html", 403);
                        }
                        if (UserDecision == Decision.Wait)
                        {
                            return LoopbackResponse.Text("<html><body><form>Authorize app? <button>Authorize</button></form></body></html>", "text/html");
                        }
                        string callback = callbacks[token] + (callbacks[token].Contains("?") ? "&" : "?");
                        if (UserDecision == Decision.Deny)
                        {
                            return LoopbackResponse.Redirect(callback + "denied=" + token);
                        }
                        verifiers[token] = "ver" + Guid.NewGuid().ToString("N");
                        return LoopbackResponse.Redirect(callback + "oauth_token=" + token + "&oauth_verifier=" + verifiers[token]);
                    case "/oauth/access_token":
                        string verifier;
                        if (!oauth.ContainsKey("oauth_token") || !verifiers.TryGetValue(oauth["oauth_token"], out verifier) || request.Form.GetValueOrDefault("oauth_verifier") != verifier)
                        {
                            return Error(401, 89, "Invalid or expired token.");
                        }
                        verifiers.Remove(oauth["oauth_token"]);
                        string accessToken = UserId + "-" + Guid.NewGuid().ToString("N");
                        accessTokens.Add(accessToken);
                        return LoopbackResponse.Text("oauth_token=" + accessToken + "&oauth_token_secret=" + Guid.NewGuid().ToString("N") + "&user_id=" + UserId + "&screen_name=" + ScreenName);
                }
                if (!request.Path.StartsWith("/1.1/") || !request.Path.EndsWith(".json"))
                {
                    return Error(404, 34, "Sorry, that page does not exist.");
                }
                if (!oauth.ContainsKey("oauth_token") || !accessTokens.Contains(oauth["oauth_token"]))
                {
                    return Error(401, 89, "Invalid or expired token.");
                }
            }
            var answer = new Dictionary<string, object>
            {
                { "method", request.Method },
                { "path", request.Path.Substring("/1.1/".Length, request.Path.Length - "/1.1/.json".Length) },
                { "user", new Dictionary<string, object> { { "id_str", UserId }, { "screen_name", ScreenName } } },
            };
            if (request.Host == UploadHost)
            {
                Match status = Regex.Match(request.BodyText, "name=\"?status\"?\r\n(?:[^\r\n]+\r\n)*\r\n([^\r]*)\r\n");
                answer["text"] = status.Groups[1].Value;
                answer["media_bytes"] = request.Body.Length;
            }
            else
            {
                answer["parameters"] = request.Method == "POST" ? request.Form : request.Query;
            }
            return LoopbackResponse.Json(JsonSerializer.Serialize(answer));
        }

        private static LoopbackResponse Error(int status, int code, string message)
        {
            return LoopbackResponse.Json("{\"errors\":[{\"code\":" + code + ",\"message\":\"" + message + "\"}]}", status);
        }
    }
}
