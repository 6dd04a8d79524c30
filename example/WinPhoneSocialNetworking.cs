/*
 * Runs the Twitter and Facebook plug-ins through their static APIs as game scripts would. Each API
 * reports through a callback that completes a TaskCompletionSource, and reading its Result blocks
 * until then. So the steps run in order, and a callback that never fires stalls the run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using P31WinPhoneHelpers;
using Prime31.WinPhoneSocialNetworking;

namespace Example
{
    internal static partial class Program
    {
        /// <summary>The game's scripts sign in to Twitter and Facebook and make a request on each.</summary>
        private static void WinPhoneSocialNetworking()
        {
            // Keys and callback URL must be set before login.
            TwitterAccess.init("example-consumer-key", "example-consumer-secret", "http://game.example/twitter-callback");
            var twitterLogin = new TaskCompletionSource<bool>();
            TwitterAccess.login(ok => twitterLogin.SetResult(ok));
            // screenName and lastStatusMessage are read only after the login callback has fired.
            Console.WriteLine("Twitter login: " + twitterLogin.Task.Result + " as @" + TwitterAccess.screenName + " (" + TwitterAccess.lastStatusMessage + ")");

            var twitterGet = new TaskCompletionSource<string>();
            // The error text wins when present; otherwise the result is serialised to JSON for
            // printing.
            TwitterAccess.performGetRequest("account/verify_credentials", null, (result, error) => twitterGet.SetResult(error ?? SimpleJson.SerializeObject(result)));
            Console.WriteLine("Twitter GET account/verify_credentials: " + twitterGet.Task.Result);
            TwitterAccess.logout();

            // The application id must be set before login.
            FacebookAccess.applicationId = "example-app";
            var facebookLogin = new TaskCompletionSource<string>();
            // The callback gives either a token or an exception; the message shows whichever came
            // back.
            FacebookAccess.login("https://www.facebook.com/connect/login_success.html", "example-secret", new[] { "email" }, (token, error) => facebookLogin.SetResult(error == null ? "token " + token : "error " + error.Message));
            Console.WriteLine("Facebook login: " + facebookLogin.Task.Result);

            var me = new TaskCompletionSource<object>();
            FacebookAccess.graphRequestGet("me", null, result => me.SetResult(result));
            Console.WriteLine("Facebook Graph me: " + me.Task.Result);

            var request = new TaskCompletionSource<string>();
            // The dialog's result arrives as a string and is printed unchanged.
            FacebookAccess.showDialog("apprequests", new Dictionary<string, object> { { "message", "Come play with me!" } }, result => request.SetResult(result));
            Console.WriteLine("Facebook app request dialog: " + request.Task.Result);
            FacebookAccess.logout();
        }
    }
}
