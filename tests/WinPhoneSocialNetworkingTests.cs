/*
 * Exercises Twitter OAuth sign-in, signed Twitter requests and image posting, plus Facebook
 * sign-in, graph calls and dialogs. Every HTTP call is answered by the loopback services in the
 * shared Hosts fixture. The constructor resets the static service behaviour and logs both networks
 * out, and xUnit builds a new instance per test, so each test starts signed out. The helpers turn
 * each callback into a task awaited with a timeout. Assertions then read the requests the services
 * recorded, such as the verifier, scope or signature.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using JalteVia.WinPhoneSocialNetworking;
using Prime31.WinPhoneSocialNetworking;
using Stubs.Internet;
using Stubs.Phone;
using Stubs.Services;
using Xunit;
using static Tests.Bridge;

namespace Tests
{
    [Collection("hosts")]
    public unsafe class WinPhoneSocialNetworkingTests
    {
        private const string Callback = "http://game.example/twitter-callback";
        private const string FacebookRedirect = "https://www.facebook.com/connect/login_success.html";
        /// <summary>
        /// Gives access to the recorded loopback requests and to registering services again.
        /// </summary>
        private readonly Hosts hosts;

        public WinPhoneSocialNetworkingTests(Hosts hosts)
        {
            this.hosts = hosts;
            // The service settings are static, so defaults are restored before each test and one
            // test's changes do not carry into the next.
            TwitterService.UserDecision = TwitterService.Decision.Approve;
            FacebookService.Login = FacebookService.LoginAnswer.Token;
            FacebookService.CancelDialogs = false;
            // init runs before logout, so the consumer values are set for every test.
            TwitterAccess.init("consumer-key", "consumer-secret", Callback);
            TwitterAccess.logout();
            FacebookAccess.logout();
        }

        private static T Await<T>(Task<T> task)
        {
            Assert.True(task.Wait(TimeSpan.FromSeconds(15)), "timed out");
            return task.Result;
        }

        private static bool TwitterLogin()
        {
            var done = new TaskCompletionSource<bool>();
            // Succeeds only when sign-in reports ok and the callback runs on the thread named
            // "Unity app thread". This checks that the callback is delivered on that thread.
            TwitterAccess.login(ok => done.TrySetResult(ok && Thread.CurrentThread.Name == "Unity app thread"));
            return Await(done.Task);
        }

        private static Tuple<object, string> TwitterRequest(string method, string path, Dictionary<string, string> parameters)
        {
            var done = new TaskCompletionSource<Tuple<object, string>>();
            Action<object, string> handler = (result, error) => done.TrySetResult(Tuple.Create(result, error));
            // Any method other than GET goes to the POST call.
            if (method == "GET")
            {
                TwitterAccess.performGetRequest(path, parameters, handler);
            }
            else
            {
                TwitterAccess.performPostRequest(path, parameters, handler);
            }
            return Await(done.Task);
        }

        private static object Graph(Bridge.Entry entry, string path, Dictionary<string, object> parameters)
        {
            var done = new TaskCompletionSource<object>();
            Action<object> handler = result => done.TrySetResult(result);
            // The entry chooses which graph call runs. The path is passed with Str and the other
            // arguments with H.
            Call(entry, null, Str(path), H(parameters), H(handler));
            return Await(done.Task);
        }

        private static string Dialog(string type, Dictionary<string, object> parameters)
        {
            var done = new TaskCompletionSource<string>();
            Action<string> handler = result => done.TrySetResult(result);
            Call(FacebookAccess.ShowDialogBridge, null, Str(type), H(parameters), H(handler));
            return Await(done.Task);
        }

        private static Tuple<string, Exception> FacebookLogin()
        {
            var done = new TaskCompletionSource<Tuple<string, Exception>>();
            Action<string, Exception> handler = (token, error) => done.TrySetResult(Tuple.Create(token, error));
            // The permissions become the dialog's scope, joined by commas as checked later.
            Call(FacebookAccess.LoginBridge, null, Str(FacebookRedirect), Str("app-secret"), H(new[] { "email", "user_friends" }), H(handler));
            return Await(done.Task);
        }

        [Fact]
        public void TwitterSignInRunsTheThreeStepsAndKeepsTheGrant()
        {
            Assert.True(TwitterLogin());

            Assert.True(TwitterAccess.isLoggedIn);
            Assert.Equal(TwitterService.ScreenName, TwitterAccess.screenName);
            Assert.Equal(TwitterService.UserId, TwitterAccess.userId);
            Assert.Equal("Access granted", TwitterAccess.lastStatusMessage);
            // The access token starts with the user id and a dash.
            Assert.StartsWith(TwitterService.UserId + "-", OAuthMessageHandler.token);
            LoopbackRequest exchange = hosts.Internet.RequestsTo(TwitterService.Host).Last(r => r.Path == "/oauth/access_token");
            // The verifier from the authorize step was forwarded in the access token exchange.
            Assert.StartsWith("ver", exchange.Form["oauth_verifier"]);
            PhoneHost.Flush();
            // No sign-in view remains on the grid after the flow ends.
            Assert.Empty(PhoneHost.UnityGrid.Children);

            // With the token cleared, init must restore it from the stored grant and return true.
            OAuthMessageHandler.token = "";
            Assert.True(TwitterAccess.init("consumer-key", "consumer-secret", Callback));
            Assert.StartsWith(TwitterService.UserId + "-", OAuthMessageHandler.token);

            TwitterAccess.logout();
            // After logout no grant remains, so init returns false and leaves the token empty.
            Assert.False(TwitterAccess.init("consumer-key", "consumer-secret", Callback));
            Assert.Equal("", OAuthMessageHandler.token);
        }

        [Fact]
        public void TwitterRequestsAreSignedAndAnsweredAsParsedJson()
        {
            Assert.True(TwitterLogin());

            // The value with a space and a plus must come back unchanged in the echoed parameters.
            Tuple<object, string> get = TwitterRequest("GET", "account/verify_credentials", new Dictionary<string, string> { { "include_entities", "true" }, { "q", "a b+c" } });
            var answer = (Dictionary<string, object>)get.Item1;
            Assert.Null(get.Item2);
            Assert.Equal("account/verify_credentials", answer["path"]);
            Assert.Equal("a b+c", ((Dictionary<string, object>)answer["parameters"])["q"]);

            LoopbackRequest signed = hosts.Internet.RequestsTo(TwitterService.Host).Last(r => r.Path == "/1.1/account/verify_credentials.json");
            Dictionary<string, string> oauth = TwitterService.OAuthValues(signed);
            // Builds the OAuth 1.0a parameter string: the query and oauth parameters, minus the
            // signature, are percent-encoded, sorted ordinally and joined with &.
            string parameters = string.Join("&", signed.Query.Concat(oauth.Where(p => p.Key != "oauth_signature"))
                .Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)).OrderBy(p => p, StringComparer.Ordinal));
            // The base string is the method, the encoded URL and the encoded parameters. The short
            // path maps to the versioned .json URL on the API host.
            string signatureBase = "GET&" + Uri.EscapeDataString("https://api.twitter.com/1.1/account/verify_credentials.json") + "&" + Uri.EscapeDataString(parameters);
            // The HMAC-SHA1 key is the consumer secret and the token secret joined by &.
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes("consumer-secret&" + OAuthMessageHandler.tokenSecret)))
            {
                Assert.Equal(Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(signatureBase))), oauth["oauth_signature"]);
            }
            Assert.Equal("consumer-key", oauth["oauth_consumer_key"]);

            // A leading slash on the path is accepted.
            Tuple<object, string> post = TwitterRequest("POST", "/statuses/update", new Dictionary<string, string> { { "status", "hello world!" } });
            Assert.Equal("POST", ((Dictionary<string, object>)post.Item1)["method"]);
            Assert.Equal("hello world!", ((Dictionary<string, object>)((Dictionary<string, object>)post.Item1)["parameters"])["status"]);

            TwitterAccess.logout();
            // Signed out, the request is refused: the handler gets "Unknown Error" along with the
            // parsed body, which holds "errors".
            Tuple<object, string> refused = TwitterRequest("GET", "account/verify_credentials", null);
            Assert.Equal("Unknown Error", refused.Item2);
            Assert.Contains("errors", (Dictionary<string, object>)refused.Item1);

            // A 503 with an empty body yields an empty result and the same error text.
            hosts.Internet.Register(TwitterService.Host, r => LoopbackResponse.Text("", "text/plain", 503));
            try
            {
                Assert.Equal(Tuple.Create((object)"", "Unknown Error"), TwitterRequest("GET", "account/verify_credentials", null));
            }
            finally
            {
                // Restores the normal Twitter service so later tests are unaffected.
                TwitterService.Register(hosts.Internet);
            }
        }

        [Fact]
        public void TwitterPostsAnImageThroughTweetWithMedia()
        {
            Assert.True(TwitterLogin());
            var done = new TaskCompletionSource<Tuple<object, string>>();
            TwitterAccess.postImage("look at this", new byte[] { 137, 80, 78, 71, 1, 2, 3 }, (result, error) => done.TrySetResult(Tuple.Create(result, error)));

            Tuple<object, string> posted = Await(done.Task);
            Assert.Null(posted.Item2);
            Assert.Equal("look at this", ((Dictionary<string, object>)posted.Item1)["text"]);
            LoopbackRequest upload = hosts.Internet.RequestsTo(TwitterService.UploadHost).Last();
            // The media upload is signed with the same access token.
            Assert.Equal(OAuthMessageHandler.token, TwitterService.OAuthValues(upload)["oauth_token"]);
        }

        [Fact]
        public void TwitterSignInFailuresReportFalseAndTheirStatus()
        {
            TwitterService.UserDecision = TwitterService.Decision.Deny;
            Assert.False(TwitterLogin());
            // The status message names why sign-in failed.
            Assert.Equal("Denied by user", TwitterAccess.lastStatusMessage);

            TwitterService.UserDecision = TwitterService.Decision.Wait;
            var done = new TaskCompletionSource<bool>();
            TwitterAccess.login(ok => done.TrySetResult(ok));
            // Waits until the sign-in view is shown and the authorize page has been requested,
            // then pauses briefly before pressing back.
            SpinWait.SpinUntil(() => PhoneHost.UnityGrid.Children.Count == 1 && hosts.Internet.RequestsTo(TwitterService.Host).Last().Path == "/oauth/authorize", 5000);
            Thread.Sleep(200);
            // The sign-in view must handle back, which ends the login with false.
            Assert.True(PhoneHost.PressBackKey());
            Assert.False(Await(done.Task));
            Assert.False(TwitterAccess.isLoggedIn);

            // An empty consumer key makes the first step fail.
            TwitterAccess.init("", "consumer-secret", Callback);
            Assert.False(TwitterLogin());
            Assert.Equal("Step 1 failed", TwitterAccess.lastStatusMessage);

            IWebProxy online = HttpClient.DefaultProxy;
            // Binding to port 0 yields a free port. Stopping the listener leaves nothing there, so
            // connections through the proxy are refused.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            closed.Stop();
            // DefaultProxy is process-wide, so it is restored in the finally block.
            HttpClient.DefaultProxy = new WebProxy("http://localhost:" + ((IPEndPoint)closed.LocalEndpoint).Port);
            try
            {
                Assert.False(TwitterLogin());
            }
            finally
            {
                HttpClient.DefaultProxy = online;
            }
        }

        [Fact]
        public void TwitterDictionaryParsesAndWritesItsThreeForms()
        {
            // Only the query is parsed. The pair without = and the one with two = signs are
            // dropped, keys come back sorted, and values stay escaped.
            var parsed = new TwitterDictionary("http://cb.example/x?oauth_verifier=v%201&oauth_token=t&bad&a=b=c");
            Assert.Equal(new[] { "oauth_token", "oauth_verifier" }, parsed.Keys);
            Assert.Equal("v%201", parsed["oauth_verifier"]);

            var values = new TwitterDictionary { { "b", "2 3" }, { "a", "1" } };
            // Each form sorts by key. ToStringA joins raw pairs, ToStringQ quotes values and
            // separates them with a comma and space, and ToQuerystring escapes the space as %20.
            Assert.Equal("a=1&b=2 3", values.ToStringA());
            Assert.Equal("a=\"1\", b=\"2 3\"", values.ToStringQ());
            Assert.Equal("a=1&b=2%203", values.ToQuerystring());
            // A repeated key throws.
            Assert.Throws<ArgumentException>(() => new TwitterDictionary("a=1&a=2"));
        }

        [Fact]
        public void FacebookSignsInShowsDialogsAndCallsTheGraph()
        {
            int activities = FacebookService.Activities.Count;
            Call(FacebookAccess.SetApplicationIdBridge, null, Str("app-123"));
            // Setting the app id is recorded asynchronously, so the test waits up to five seconds
            // for the new activity.
            SpinWait.SpinUntil(() => FacebookService.Activities.Count > activities, 5000);
            Assert.Equal("app-123", FacebookService.Activities.Last()["app"]);

            Tuple<string, Exception> login = FacebookLogin();
            Assert.Null(login.Item2);
            Assert.StartsWith("EAAB", login.Item1);
            Assert.Equal(true, Call(FacebookAccess.CheckSessionValid, null));
            // The token is persisted under this settings key.
            Assert.Equal(login.Item1, IsolatedStorageSettings.Load()["FBAccessTokenKey"]);
            LoopbackRequest dialog = hosts.Internet.RequestsTo("www.facebook.com").Last(r => r.Path == "/dialog/oauth");
            Assert.Equal("email,user_friends", dialog.Query["scope"]);

            var me = (JsonObject)Graph(FacebookAccess.GetGraphRequest, "me", new Dictionary<string, object> { { "fields", "id,name" } });
            Assert.Equal(FacebookService.UserName, (string)me["name"]);
            var posted = (JsonObject)Graph(FacebookAccess.PostGraphRequest, "me/feed", new Dictionary<string, object> { { "message", "hi" } });
            Assert.Equal("hi", hosts.Internet.RequestsTo("graph.facebook.com").Last().Form["message"]);
            // The id returned by the post is the object that gets deleted.
            var deleted = (JsonObject)Graph(FacebookAccess.DeleteGraphRequest, (string)posted["id"], null);
            Assert.True((bool)deleted["success"]);

            var invite = new Dictionary<string, object> { { "message", "play with me" }, { "to", "2002" } };
            Assert.Matches(@"^\?request=\d+&to%5B0%5D=2002$", Dialog("apprequests", invite));
            // A second identical dialog must also succeed, so the first leaves no state behind
            // that blocks it.
            Assert.Matches(@"^\?request=\d+&to%5B0%5D=2002$", Dialog("apprequests", invite));
            Assert.Equal("play with me", hosts.Internet.RequestsTo("m.facebook.com").Last().Query["message"]);

            // In code mode, login trades a code for a token and sends the app secret to the token
            // endpoint, giving a different token.
            FacebookService.Login = FacebookService.LoginAnswer.Code;
            Tuple<string, Exception> traded = FacebookLogin();
            Assert.Null(traded.Item2);
            Assert.NotEqual(login.Item1, traded.Item1);
            Assert.Equal("app-secret", hosts.Internet.RequestsTo("graph.facebook.com").Last(r => r.Path == "/oauth/access_token").Query["client_secret"]);

            Call(FacebookAccess.LogoutBridge, null);
            Assert.Equal(false, Call(FacebookAccess.CheckSessionValid, null));
        }

        [Fact]
        public void FacebookFailuresReachTheirHandlers()
        {
            // The constructor logged out, so the graph call gets the error text, and the last
            // error message matches it.
            object refused = Graph(FacebookAccess.GetGraphRequest, "me", null);
            Assert.Contains("Invalid OAuth access token.", (string)refused);
            Assert.Equal("Invalid OAuth access token.", Call(FacebookAccess.GetLastErrorMessageHandle, null));

            FacebookService.CancelDialogs = true;
            // A cancelled dialog returns an error query rather than a request id.
            Assert.StartsWith("?error_code=4201", Dialog("feed", null));

            FacebookService.Login = FacebookService.LoginAnswer.Deny;
            Assert.Equal("User Cancelled", FacebookLogin().Item2.Message);

            FacebookService.Login = FacebookService.LoginAnswer.Wait;
            var done = new TaskCompletionSource<Tuple<string, Exception>>();
            FacebookAccess.login(FacebookRedirect, "app-secret", new[] { "email" }, (token, error) => done.TrySetResult(Tuple.Create(token, error)));
            // As with Twitter, back is pressed once the sign-in view is up and the OAuth dialog
            // has been requested.
            SpinWait.SpinUntil(() => PhoneHost.UnityGrid.Children.Count == 1 && hosts.Internet.RequestsTo("www.facebook.com").Last().Path == "/dialog/oauth", 5000);
            Thread.Sleep(200);
            PhoneHost.PressBackKey();
            Assert.Equal("User Cancelled via Back Button", Await(done.Task).Item2.Message);
            Assert.False(FacebookAccess.isSessionValid());
        }
    }
}
