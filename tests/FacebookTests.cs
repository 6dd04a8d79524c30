/*
 * Drives the Facebook plugin through the same bridge entry points the engine calls, with the stub
 * Facebook service and the loopback internet from the shared hosts fixture standing in for the
 * network. Each test gets a fresh instance made from the type registry and initialized before the
 * test body runs. Results come back either directly from Call as GC-handle objects or through a
 * FacebookDelegate whose handle Respond appends as the last slot. Assertions then read the
 * returned texts, the requests the loopback internet recorded and the activities the stub service
 * logged. The stub settings are static and outlive a test, so the constructor resets them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Facebook;
using Prime31.WinPhoneEssentials;
using Stubs.Services;
using UnityEngine;
using UnityEngine.Internal;
using UnityEngine.Internal.Types;
using Xunit;
using static Tests.Bridge;

namespace Tests
{
    /// <summary>
    /// Joins the shared collection so the single Hosts fixture is injected, and these tests run one
    /// after another with the other classes that change the same static stubs.
    /// </summary>
    [Collection("hosts")]
    public unsafe class FacebookTests
    {
        private readonly Hosts hosts;
        /// <summary>
        /// Instance built by Initialized in the constructor; a test calls every entry point on it
        /// unless it builds another one.
        /// </summary>
        private readonly object facebook;

        public FacebookTests(Hosts hosts)
        {
            this.hosts = hosts;
            // xUnit creates a new instance of this class for each test, so these static switches
            // go back to the token login and non-cancelling dialogs before each one, after a test
            // such as the dialog test has set CancelDialogs.
            FacebookService.Login = FacebookService.LoginAnswer.Token;
            FacebookService.CancelDialogs = false;
            facebook = Initialized();
        }

        /// <summary>A new instance from the registry, after its Init callback has run.</summary>
        private static object Initialized()
        {
            // Registry id 3002 gives an IntPtr to a GCHandle around a type factory; the handle's
            // target is cast and asked for a new instance.
            object instance = ((UnityTypeFactoryBase)GCHandle.FromIntPtr(FacebookTypeRegistry.GetUnityType(3002)).Target).CreateInstance();
            var initialized = new TaskCompletionSource<bool>();
            // The callback reports whether Init completed on the thread named Unity app thread, so
            // the assertion below fails both when the callback never comes and when it comes from
            // another thread.
            InitDelegate onInit = () => initialized.TrySetResult(Thread.CurrentThread.Name == "Unity app thread");
            HideUnityDelegate hide = shown => { };
            // Slots follow the engine layout: the Init delegate handle, the app id as a native
            // UTF-16 string, seven raw integer slots and the hide-Unity delegate handle last.
            Call(FacebookCallBridge.InvokeInit, instance, H(onInit), Str("app-42"), 1, 0, 1, 0, 0, 0, 1, H(hide));
            Assert.True(Await(initialized.Task));
            return instance;
        }

        private static T Await<T>(Task<T> task)
        {
            // Bounds every wait to fifteen seconds so a callback that never arrives fails the test
            // instead of hanging it; Result is read only after the wait succeeded.
            Assert.True(task.Wait(TimeSpan.FromSeconds(15)), "timed out");
            return task.Result;
        }

        /// <summary>Calls an entry point whose last slot is a FacebookDelegate and waits for its result.</summary>
        private FBResult Respond(Bridge.Entry entry, params long[] slots)
        {
            var done = new TaskCompletionSource<FBResult>();
            // TrySetResult keeps only the first result and never throws, so a delegate raised
            // twice does not throw on the plugin's thread.
            FacebookDelegate callback = result => done.TrySetResult(result);
            // The callback's GC handle goes after the caller's slots, matching entry points whose
            // last argument is the completion delegate.
            Call(entry, facebook, slots.Concat(new[] { H(callback) }).ToArray());
            return Await(done.Task);
        }

        private static long Float(float value)
        {
            // Sends a float as its raw bits in the low 32 bits of the slot; the uint cast stops
            // sign extension, so the upper half stays zero even for negative values.
            return (uint)BitConverter.SingleToInt32Bits(value);
        }

        /// <summary>The first activity posted since before that holds the given text.</summary>
        private static Dictionary<string, string> Activity(int before, string text)
        {
            // Skipping the first before entries ignores activities logged earlier, and the match
            // is on any value containing the text, not on a key.
            Func<Dictionary<string, string>> find = () => FacebookService.Activities.Skip(before).FirstOrDefault(a => a.Values.Any(v => v.Contains(text)));
            // Activities may appear later than the call, so this polls for up to ten seconds and
            // then runs the same query again to return the match.
            Assert.True(SpinWait.SpinUntil(() => find() != null, 10000), "no activity posted with " + text);
            return find();
        }

        [Fact]
        public void InitLoginAndTheSessionReachTheEngine()
        {
            // The requested scope has a space after the comma; the oauth dialog request checked
            // below must carry it as email,user_friends.
            FBResult login = Respond(FacebookCallBridge.InvokeLogin, Str("email, user_friends"));
            Assert.Null(login.Error);
            Assert.Contains("\"user_id\":\"" + FacebookService.UserId + "\"", login.Text);
            Assert.Equal("email,user_friends", hosts.Internet.RequestsTo("www.facebook.com").Last(r => r.Path == "/dialog/oauth").Query["scope"]);

            // Getters return boxed values through the result handle, so a bool compares as true
            // and the expiry can be unboxed as a DateTime.
            Assert.Equal(true, Call(FacebookCallBridge.GetIsLoggedIn, facebook));
            Assert.Equal(FacebookService.UserId, Call(FacebookCallBridge.GetUserId, facebook));
            Assert.StartsWith("EAAB", (string)Call(FacebookCallBridge.GetAccessToken, facebook));
            var expires = (DateTime)Call(FacebookCallBridge.GetAccessTokenExpiresAt, facebook);
            // The token expiry is expected about sixty days ahead, with a day of slack either
            // side.
            Assert.InRange(expires, DateTime.UtcNow.AddDays(59), DateTime.UtcNow.AddDays(61));
            Assert.Contains("\"access_token\":\"" + Call(FacebookCallBridge.GetAccessToken, facebook) + "\"", Respond(FacebookCallBridge.InvokeGetAuthResponse).Text);

            // A second instance initialized in the same process must see the same user and expiry,
            // so the session has to survive a new plugin object.
            object restarted = Initialized();
            Assert.Equal(FacebookService.UserId, Call(FacebookCallBridge.GetUserId, restarted));
            Assert.Equal(expires, Call(FacebookCallBridge.GetAccessTokenExpiresAt, restarted));

            // Logout returns nothing to check; its effect is read back through the getter and the
            // auth response JSON.
            Call(FacebookCallBridge.InvokeLogout, facebook);
            Assert.Equal(false, Call(FacebookCallBridge.GetIsLoggedIn, facebook));
            Assert.Contains("\"is_logged_in\":false", Respond(FacebookCallBridge.InvokeGetAuthResponse).Text);
        }

        [Fact]
        public void ApiCallsGetPostAndDeleteAndReportFailures()
        {
            Respond(FacebookCallBridge.InvokeLogin, Str("publish_actions"));

            // The HTTP method and the query dictionary travel as GC handles, while the graph path
            // is a native string.
            FBResult me = Respond(FacebookCallBridge.InvokeApi, Str("me"), H(Facebook.HttpMethod.GET), H(new Dictionary<string, string> { { "fields", "id,name" } }));
            Assert.Contains(FacebookService.UserName, me.Text);
            Assert.Equal("id,name", hosts.Internet.RequestsTo("graph.facebook.com").Last().Query["fields"]);

            var form = new WWWForm();
            form.AddField("message", "hello from the game");
            // The WWWForm goes through the form entry point, and its field must reach the graph
            // request as a form field.
            FBResult posted = Respond(FacebookCallBridge.InvokeApiWithForm, Str("me/feed"), H(Facebook.HttpMethod.POST), H(form));
            Assert.Equal("hello from the game", hosts.Internet.RequestsTo("graph.facebook.com").Last().Form["message"]);
            // The new post's id is read from the JSON reply and used as the graph path for the
            // read and delete calls that follow.
            string id = (string)((Dictionary<string, object>)P31WinPhoneHelpers.SimpleJson.DeserializeObject(posted.Text))["id"];
            FBResult read = Respond(FacebookCallBridge.InvokeApi, Str(id), H(Facebook.HttpMethod.GET), H(null));
            Assert.Equal("hello from the game", ((Dictionary<string, object>)P31WinPhoneHelpers.SimpleJson.DeserializeObject(read.Text))["message"]);

            FBResult deleted = Respond(FacebookCallBridge.InvokeApi, Str(id), H(Facebook.HttpMethod.DELETE), H(null));
            Assert.Contains("success", deleted.Text);
            Assert.Equal("DELETE", hosts.Internet.RequestsTo("graph.facebook.com").Last().Method);
            // After the delete, reading the same id must fail with a does-not-exist error instead
            // of returning data.
            Assert.Contains("does not exist", Respond(FacebookCallBridge.InvokeApi, Str(id), H(Facebook.HttpMethod.GET), H(null)).Error);

            Call(FacebookCallBridge.InvokeLogout, facebook);
            // Once logged out, a graph call gives an empty Text and puts the invalid-token message
            // in Error.
            FBResult refused = Respond(FacebookCallBridge.InvokeApi, Str("me"), H(Facebook.HttpMethod.GET), H(null));
            Assert.Equal("", refused.Text);
            Assert.Contains("Invalid OAuth access token.", refused.Error);
        }

        [Fact]
        public void AppRequestsAndFeedRequestsShowTheirDialogs()
        {
            Respond(FacebookCallBridge.InvokeLogin, Str("email"));

            // Recipients go as a string array handle and the maximum as a boxed nullable int of 5;
            // the reply text is the dialog's redirect query, with the to array written as
            // percent-encoded brackets, to%5B0%5D and to%5B1%5D.
            FBResult request = Respond(FacebookCallBridge.InvokeAppRequestWithRecipients, Str("Play with me"), H(new[] { "2002", "2003" }), Str("app_users"), H(null), H((int?)5), Str("level=3"), Str("Invite"));
            Assert.Matches(@"^\?request=\d+&to%5B0%5D=2002&to%5B1%5D=2003$", request.Text);
            Dictionary<string, string> shown = hosts.Internet.RequestsTo("m.facebook.com").Last().Query;
            // The last m.facebook.com request is the dialog the plugin opened, and its query must
            // hold each argument unchanged.
            Assert.Equal(new[] { "Play with me", "app_users", "5", "level=3", "Invite" }, new[] { shown["message"], shown["filters"], shown["max_recipients"], shown["data"], shown["title"] });

            // Unused string slots are null strings, which Str turns into a zero pointer, and
            // unused objects are handles of null.
            FBResult askFor = Respond(FacebookCallBridge.InvokeAppRequestWithAction, Str("Send me a life"), H(OGActionType.ASKFOR), Str("life-object"), H(new[] { "2002" }), Str(null), H(null), H(null), Str(null), Str(null));
            Assert.Null(askFor.Error);
            shown = hosts.Internet.RequestsTo("m.facebook.com").Last().Query;
            Assert.Equal("askfor", shown["action_type"]);
            Assert.Equal("life-object", shown["object_id"]);

            FBResult feed = Respond(FacebookCallBridge.InvokeFeedRequest, Str(""), Str("http://game.example/"), Str("My Game"), Str("caption"), Str("description"), Str("http://game.example/p.png"), Str(null), Str("Play"), Str("http://game.example/play"), Str("ref1"), H(new Dictionary<string, string[]> { { "level", new[] { "3" } } }));
            // The feed reply carries a post_id that starts with the user id and an underscore.
            Assert.StartsWith("?post_id=" + FacebookService.UserId + "_", feed.Text);
            shown = hosts.Internet.RequestsTo("m.facebook.com").Last().Query;
            // The action name and link become a one-element JSON array in the actions query
            // parameter.
            Assert.Equal("[{\"name\":\"Play\",\"link\":\"http://game.example/play\"}]", shown["actions"]);

            FacebookService.CancelDialogs = true;
            // With CancelDialogs set, the feed dialog must end in an Error holding
            // error_code=4201; unused fields are sent as zero slots.
            Assert.Contains("error_code=4201", Respond(FacebookCallBridge.InvokeFeedRequest, Str(""), Str("http://game.example/"), 0, 0, 0, 0, 0, 0, 0, 0, H(null)).Error);
        }

        [Fact]
        public void PayIsAnsweredUnpaid()
        {
            Respond(FacebookCallBridge.InvokeLogin, Str("email"));

            // The quantity is a raw slot value of 2, not a handle, and must appear in the pay
            // dialog's query.
            FBResult paid = Respond(FacebookCallBridge.InvokePay, Str("http://game.example/og/gems.html"), Str("purchaseitem"), 2, H(null), H(null), Str("order-1"), Str(null), Str(null));

            // The pay answer has empty Text and the error code in Error, as the test name says.
            Assert.Equal("", paid.Text);
            Assert.Contains("error_code=1383001", paid.Error);
            Assert.Equal("2", hosts.Internet.RequestsTo("m.facebook.com").Last(r => r.Path == "/dialog/pay").Query["quantity"]);
        }

        [Fact]
        public void AppEventsInstallsDeepLinksAndSettingsWork()
        {
            // Setters take raw integer slots; with 1 the logged event must report
            // application_tracking_enabled as 0.
            Call(FacebookCallBridge.SetLimitEventUsage, facebook, 1);
            Assert.Equal(true, Call(FacebookCallBridge.GetLimitEventUsage, facebook));
            Call(FacebookCallBridge.SetDialogMode, facebook, 2);
            Assert.Equal(2, Call(FacebookCallBridge.GetDialogMode, facebook));

            // The activity count taken here is the starting point for every Activity lookup below.
            int before = FacebookService.Activities.Count;
            // The event value goes as a boxed float handle, whereas LogPurchase below takes the
            // amount as raw float bits.
            Call(FacebookCallBridge.InvokeAppEventsLogEvent, facebook, Str("level_up"), H(3.5f), H(new Dictionary<string, object> { { "level", 4 } }));
            Dictionary<string, string> logged = Activity(before, "level_up");
            Assert.Equal("app-42", logged["app"]);
            Assert.Equal("0", logged["application_tracking_enabled"]);
            // Parameters come first in the custom event JSON, followed by the event name and the
            // value to sum.
            Assert.Equal("[{\"level\":4,\"_eventName\":\"level_up\",\"_valueToSum\":3.5}]", logged["custom_events"]);

            Call(FacebookCallBridge.SetLimitEventUsage, facebook, 0);
            Call(FacebookCallBridge.InvokeAppEventsLogPurchase, facebook, Float(4.99f), Str("USD"), H(null));
            Dictionary<string, string> purchase = Activity(before, "fb_mobile_purchase");
            // With the limit cleared just above, tracking is reported as 1.
            Assert.Equal("1", purchase["application_tracking_enabled"]);
            Assert.Contains("\"fb_currency\":\"USD\",\"_eventName\":\"fb_mobile_purchase\",\"_valueToSum\":4.99", purchase["custom_events"]);

            // PublishInstall answers through the delegate and also posts a MOBILE_APP_INSTALL
            // activity for the app id.
            FBResult install = Respond(FacebookCallBridge.InvokePublishInstall, Str("app-42"));
            Assert.Contains("success", install.Text);
            Assert.Equal("app-42", Activity(before, "MOBILE_APP_INSTALL")["app"]);

            // The deep link is the URI the push helper recorded as having opened the app, returned
            // unchanged.
            Push.uriUsedToOpenApplication = "/MainPage.xaml?deep_link=level5";
            Assert.Equal("/MainPage.xaml?deep_link=level5", Respond(FacebookCallBridge.InvokeGetDeepLink).Text);
        }

        [Fact]
        public void TheRegistryBuildsEachBoundType()
        {
            // The same factory lookup as Initialized, taking the registry id as a parameter.
            Func<int, object> create = id => ((UnityTypeFactoryBase)GCHandle.FromIntPtr(FacebookTypeRegistry.GetUnityType(id)).Target).CreateInstance();
            Assert.IsType<FBResult>(create(3001));
            Assert.IsType<AsyncRequestString>(create(3003));
            Assert.IsType<FBAppEventName>(create(3004));
            Assert.IsType<FBAppEventParameterName>(create(3005));
            Assert.IsType<FBComponentFactory>(create(3007));
            Assert.IsType<Facebook.HttpMethod>(create(3010));
            Assert.IsType<IntegratedPluginCanvasLocation>(create(3014));
            Assert.IsType<OGActionType>(create(3015));
            // These ids still return a factory, since GCHandle.FromIntPtr would throw on a zero
            // pointer, but the factory creates null.
            foreach (int reserved in new[] { 3006, 3008, 3009, 3011, 3012, 3013 })
            {
                Assert.Null(create(reserved));
            }
            // Past the last id the registry returns IntPtr.Zero instead of a handle.
            Assert.Equal(IntPtr.Zero, FacebookTypeRegistry.GetUnityType(3016));
        }
    }
}
