// Stand-in for Facebook on the loopback internet. www/m.facebook.com: the login dialog redirects to
// its redirect_uri with an access token (or a code, or an error, or shows its page and waits, as
// the host sets), and the other dialogs redirect with their result; payments answer unpaid.
// graph.facebook.com: code -> token, "me", "debug_token", objects that a POST keeps, a GET reads
// and a DELETE removes, and {app}/activities, which it records. A Graph call with an unknown token
// gets Graph's OAuth error, one on an unknown object error 100.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using Stubs.Internet;

namespace Stubs.Services
{
    public static class FacebookService
    {
        public enum LoginAnswer
        {
            Token,
            Code,
            Deny,
            Wait
        }

        public const string UserId = "1001";
        public const string UserName = "Stand-in Player";
        public const int TokenLifetimeSeconds = 5183999;

        private static readonly Dictionary<string, DateTimeOffset> tokens = new Dictionary<string, DateTimeOffset>();
        private static readonly HashSet<string> codes = new HashSet<string>();
        private static readonly List<Dictionary<string, string>> activities = new List<Dictionary<string, string>>();
        private static readonly Dictionary<string, Dictionary<string, object>> objects = new Dictionary<string, Dictionary<string, object>>();
        private static int nextId = 5000;

        public static LoginAnswer Login = LoginAnswer.Token;

        /// <summary>When set, the user cancels every dialog other than login.</summary>
        public static bool CancelDialogs;

        /// <summary>The app events and activities posted to {app}/activities, oldest first.</summary>
        public static List<Dictionary<string, string>> Activities
        {
            get { lock (tokens) { return new List<Dictionary<string, string>>(activities); } }
        }

        public static void Register(LoopbackInternet internet)
        {
            internet.Register("www.facebook.com", Dialog);
            internet.Register("m.facebook.com", Dialog);
            internet.Register("graph.facebook.com", Graph);
        }

        private static LoopbackResponse Dialog(LoopbackRequest request)
        {
            Dictionary<string, string> query = request.Query;
            string redirect;
            if (!request.Path.StartsWith("/dialog/") || !query.TryGetValue("redirect_uri", out redirect))
            {
                return LoopbackResponse.Text("<html><body>Success</body></html>", "text/html");
            }
            string dialog = request.Path.Substring("/dialog/".Length);
            lock (tokens)
            {
                if (dialog == "oauth")
                {
                    switch (Login)
                    {
                        case LoginAnswer.Wait:
                            return LoopbackResponse.Text("<html><body><form>Log in to continue</form></body></html>", "text/html");
                        case LoginAnswer.Deny:
                            return LoopbackResponse.Redirect(redirect + "?error=access_denied&error_code=200&error_description=Permissions+error&error_reason=user_denied");
                        case LoginAnswer.Code:
                            string code = "code" + Guid.NewGuid().ToString("N");
                            codes.Add(code);
                            return LoopbackResponse.Redirect(redirect + "?code=" + code);
                        default:
                            return LoopbackResponse.Redirect(redirect + "#access_token=" + NewToken() + "&expires_in=" + TokenLifetimeSeconds);
                    }
                }
                if (CancelDialogs)
                {
                    return LoopbackResponse.Redirect(redirect + "?error_code=4201&error_message=User+canceled+the+Dialog+flow");
                }
                switch (dialog)
                {
                    case "apprequests":
                        string to = query.ContainsKey("to") ? query["to"] : UserId;
                        return LoopbackResponse.Redirect(redirect + "?request=" + nextId++ + "&" + string.Join("&", to.Split(',').Select((id, i) => "to%5B" + i + "%5D=" + id)));
                    case "feed":
                        return LoopbackResponse.Redirect(redirect + "?post_id=" + UserId + "_" + nextId++);
                    case "pay":
                        return LoopbackResponse.Redirect(redirect + "?error_code=1383001&error_message=" + WebUtility.UrlEncode("Payment not completed: no payment method on file"));
                    default:
                        return LoopbackResponse.Redirect(redirect + "?error_code=100&error_message=" + WebUtility.UrlEncode("Unknown dialog " + dialog));
                }
            }
        }

        private static LoopbackResponse Graph(LoopbackRequest request)
        {
            Dictionary<string, string> values = request.Method == "POST" ? request.Form : request.Query;
            string path = request.Path.Trim('/');
            lock (tokens)
            {
                if (path == "oauth/access_token")
                {
                    string code = values.GetValueOrDefault("code");
                    // Any non-empty client_secret is accepted, and client_id and redirect_uri are
                    // not checked, whereas Graph rejects a code exchange whose redirect_uri
                    // differs from the one the login dialog used.
                    if (code == null || !codes.Remove(code) || string.IsNullOrEmpty(values.GetValueOrDefault("client_secret")))
                    {
                        return GraphError("Invalid verification code format.", 100);
                    }
                    return LoopbackResponse.Text("access_token=" + NewToken() + "&expires=" + TokenLifetimeSeconds);
                }
                if (path.EndsWith("/activities") && request.Method == "POST")
                {
                    values["app"] = path.Substring(0, path.Length - "/activities".Length);
                    activities.Add(values);
                    return LoopbackResponse.Json("{\"success\":true}");
                }
                // Only whether the token was issued here is checked, never its stored expiry, so
                // tokens in this stub never expire. Graph answers an expired token with
                // OAuthException code 190.
                if (!tokens.ContainsKey(values.GetValueOrDefault("access_token") ?? ""))
                {
                    return GraphError("Invalid OAuth access token.", 190);
                }
                if (path == "debug_token")
                {
                    DateTimeOffset expires;
                    bool valid = tokens.TryGetValue(values.GetValueOrDefault("input_token") ?? "", out expires);
                    return LoopbackResponse.Json("{\"data\":{\"is_valid\":" + (valid ? "true" : "false") + ",\"user_id\":\"" + UserId + "\",\"expires_at\":" + (valid ? expires.ToUnixTimeSeconds() : 0) + "}}");
                }
                var user = new Dictionary<string, object> { { "id", UserId }, { "name", UserName } };
                Dictionary<string, object> kept;
                if (request.Method == "POST")
                {
                    kept = values.Where(pair => pair.Key != "access_token").ToDictionary(pair => pair.Key, pair => (object)pair.Value);
                    kept["id"] = UserId + "_" + nextId++;
                    kept["from"] = user;
                    objects.Add((string)kept["id"], kept);
                    return LoopbackResponse.Json(JsonSerializer.Serialize(new Dictionary<string, object> { { "id", kept["id"] } }));
                }
                if (request.Method == "DELETE" && objects.Remove(path))
                {
                    return LoopbackResponse.Json("{\"success\":true}");
                }
                if (request.Method == "GET" && (path == "me" || path == UserId))
                {
                    return LoopbackResponse.Json(JsonSerializer.Serialize(user));
                }
                if (request.Method == "GET" && objects.TryGetValue(path, out kept))
                {
                    return LoopbackResponse.Json(JsonSerializer.Serialize(kept));
                }
                return GraphError("Unsupported " + request.Method.ToLowerInvariant() + " request. Object with ID '" + path + "' does not exist.", 100);
            }
        }

        private static string NewToken()
        {
            string token = "EAAB" + Guid.NewGuid().ToString("N");
            tokens.Add(token, DateTimeOffset.UtcNow.AddSeconds(TokenLifetimeSeconds));
            return token;
        }

        private static LoopbackResponse GraphError(string message, int code)
        {
            return LoopbackResponse.Json("{\"error\":{\"message\":" + JsonSerializer.Serialize(message) + ",\"type\":\"OAuthException\",\"code\":" + code + "}}", 400);
        }
    }
}
