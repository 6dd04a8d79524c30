/*
 * Implements the game's Facebook interface on top of FacebookAccess's static state. The token and
 * the session check live in FacebookAccess, while this object keeps only the app id, the loaded
 * user id and the token expiry. Init should run first, because it stores the app id that app
 * events are posted under. Init with a saved session and a successful Login both end in loadUser,
 * which chains two Graph requests before calling back. Dialog-based calls gather name-value pairs
 * into dialog, Graph calls go through API, and every outcome reaches the caller through respond.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using P31WinPhoneHelpers;
using Prime31.WinPhoneEssentials;
using Prime31.WinPhoneSocialNetworking;
using UnityEngine;

namespace Facebook
{
    /// <summary>
    /// The phone's IFacebook: sign-in, dialogs and Graph calls go through FacebookAccess's web view
    /// and Graph client. Every callback gets its FBResult on the engine's thread.
    /// </summary>
    public class AbstractFacebook : IFacebook
    {
        const string RedirectUrl = "https://www.facebook.com/connect/login_success.html";

        string appId;
        string userId;
        /// <summary>
        /// Stays default(DateTime) (year 1) until a debug_token answer carries expires_at, so
        /// authResponse reports -62135596800 before that.
        /// </summary>
        DateTime accessTokenExpiresAt;

        protected internal AbstractFacebook(UIntPtr dummy)
        {
        }

        public int DialogMode { get; set; }

        public bool LimitEventUsage { get; set; }

        public string AccessToken
        {
            // An empty string rather than null when no token is held, so authResponse always
            // writes a string here.
            get { return FacebookAccess.accessToken ?? ""; }
        }

        public bool IsLoggedIn
        {
            get { return FacebookAccess.isSessionValid(); }
        }

        public string UserId
        {
            // Null after Logout or a failed "me" lookup; it is reported as an empty string.
            get { return userId ?? ""; }
        }

        public DateTime AccessTokenExpiresAt
        {
            get { return accessTokenExpiresAt; }
        }

        public void Init(InitDelegate onInitComplete, string appId, bool cookie, bool logging, bool status, bool xfbml, string channelUrl, string authResponse, bool frictionlessRequests, HideUnityDelegate hideUnityDelegate)
        {
            // Kept for AppEventsLogEvent, whose activities are posted under this id.
            this.appId = appId;
            FacebookAccess.applicationId = appId;
            // The null check and the hop to the engine thread are wrapped once here so both
            // branches below finish the same way.
            Action initComplete = () =>
            {
                if (onInitComplete != null)
                    UIHelper.runOnUnityThread(() => onInitComplete());
            };
            // a session saved by an earlier run has its user loaded before the callback
            if (FacebookAccess.isSessionValid())
                loadUser(FacebookAccess.accessToken, initComplete);
            else
                initComplete();
        }

        /// <summary>
        /// After sign-in the user is loaded as loadUser says, before the callback gets the auth
        /// response.
        /// </summary>
        public void Login(string scope, FacebookDelegate callback)
        {
            // For example, the scope " email, ,user_friends" gives ["email", "user_friends"]. A
            // null or empty scope gives an empty array.
            var permissions = (scope ?? "").Split(',').Select(permission => permission.Trim()).Where(permission => permission.Length > 0).ToArray();
            FacebookAccess.login(RedirectUrl, null, permissions, (token, error) =>
            {
                // A missing token with no error still counts as a failure and is reported with the
                // fixed text "login failed".
                if (error != null || token == null)
                {
                    respond(callback, new FBResult("", error == null ? "login failed" : error.Message));
                    return;
                }
                // The auth response is built only after loadUser finishes, so it already holds the
                // new user id and expiry.
                loadUser(token, () => respond(callback, new FBResult(authResponse())));
            });
        }

        /// <summary>
        /// The user id comes from Graph "me" and the token's expiry from "debug_token".
        /// </summary>
        void loadUser(string token, Action done)
        {
            // debug_token is requested only inside the "me" callback, so the two requests run one
            // after the other. If "me" fails, field gives null and userId becomes null, but the
            // chain still goes on.
            FacebookAccess.graphRequestGet("me", null, me =>
            {
                userId = field(me, "id") as string;
                FacebookAccess.graphRequestGet("debug_token", new Dictionary<string, object> { { "input_token", token } }, debug =>
                {
                    var data = field(debug, "data") as Dictionary<string, object>;
                    // expires_at is seconds since the Unix epoch and is turned into UTC.
                    // Convert.ToInt64 accepts the long or double that SimpleJson yields. Without
                    // the field, the previous expiry is kept.
                    if (data != null && data.ContainsKey("expires_at"))
                        accessTokenExpiresAt = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(data["expires_at"])).UtcDateTime;
                    // Runs after the second answer whatever it held, so callers continue even when
                    // the lookups failed.
                    done();
                });
            });
        }

        public void Logout()
        {
            FacebookAccess.logout();
            // The local user state is cleared along with the session, so a later auth response
            // shows an empty id and the year-1 expiry.
            userId = null;
            accessTokenExpiresAt = default(DateTime);
        }

        public void GetAuthResponse(FacebookDelegate callback)
        {
            respond(callback, new FBResult(authResponse()));
        }

        public void GetDeepLink(FacebookDelegate callback)
        {
            // A null launch URI is reported as empty text.
            respond(callback, new FBResult(Push.uriUsedToOpenApplication ?? ""));
        }

        public void API(string query, HttpMethod method, Dictionary<string, string> formData, FacebookDelegate callback)
        {
            // Values are widened to object to match FacebookAccess's parameter dictionaries. A
            // null formData sends no parameters.
            var parameters = formData == null ? new Dictionary<string, object>() : formData.ToDictionary(pair => pair.Key, pair => (object)pair.Value);
            Action<object> handler = result => respond(callback, graphResult(result));

            // HttpMethod values are compared by reference. Anything other than POST or DELETE,
            // including null, is sent as GET.
            if (method == HttpMethod.POST)
                FacebookAccess.graphRequestPost(query, parameters, handler);
            else if (method == HttpMethod.DELETE)
                FacebookAccess.graphRequestDelete(query, parameters, handler);
            else
                FacebookAccess.graphRequestGet(query, parameters, handler);
        }

        public void API(string query, HttpMethod method, WWWForm formData, FacebookDelegate callback)
        {
            var fields = new Dictionary<string, string>();
            if (formData != null)
            {
                // For example, "a=1&b=x%20y&c" gives a="1", b="x y" and c="". The split limit of 2
                // keeps a value that contains "=" whole. A key that appears again overwrites the
                // earlier one.
                foreach (var pair in Encoding.UTF8.GetString(formData.data).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var parts = pair.Split(new[] { '=' }, 2);
                    fields[WebUtility.UrlDecode(parts[0])] = parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : "";
                }
            }
            API(query, method, fields, callback);
        }

        public void AppRequest(string message, string[] to, string filters, string[] excludeIds, int? maxRecipients, string data, string title, FacebookDelegate callback)
        {
            // A null action type and object id are then left out by dialog.
            AppRequest(message, null, null, to, filters, excludeIds, maxRecipients, data, title, callback);
        }

        public void AppRequest(string message, OGActionType actionType, string objectId, string[] to, string filters, string[] excludeIds, int? maxRecipients, string data, string title, FacebookDelegate callback)
        {
            // Recipient and excluded id arrays are joined with commas. Unset nullable values such
            // as maxRecipients are dropped by dialog.
            dialog("apprequests", callback,
                "message", message,
                "action_type", actionType == null ? null : actionType.Name,
                "object_id", objectId,
                "to", to == null ? null : string.Join(",", to),
                "filters", filters,
                "exclude_ids", excludeIds == null ? null : string.Join(",", excludeIds),
                "max_recipients", maxRecipients,
                "data", data,
                "title", title);
        }

        public void FeedRequest(string toId, string link, string linkName, string linkCaption, string linkDescription, string picture, string mediaSource, string actionName, string actionLink, string reference, Dictionary<string, string[]> properties, FacebookDelegate callback)
        {
            // Actions are sent only when actionName is given, as a JSON array holding a single
            // object with the name and link.
            var actions = string.IsNullOrEmpty(actionName) ? null : new List<object> { new Dictionary<string, object> { { "name", actionName }, { "link", actionLink } } };
            // An empty properties dictionary is treated like null, so the "properties" field is
            // left out.
            dialog("feed", callback,
                "to", toId,
                "link", link,
                "name", linkName,
                "caption", linkCaption,
                "description", linkDescription,
                "picture", picture,
                "source", mediaSource,
                "actions", actions == null ? null : SimpleJson.SerializeObject(actions),
                "ref", reference,
                "properties", properties == null || properties.Count == 0 ? null : SimpleJson.SerializeObject(properties));
        }

        public void Pay(string product, string action, int quantity, int? quantityMin, int? quantityMax, string requestId, string pricepointId, string testCurrency, FacebookDelegate callback)
        {
            // quantity is always sent because it is a plain int. The nullable bounds are sent only
            // when set.
            dialog("pay", callback,
                "product", product,
                "action", action,
                "quantity", quantity,
                "quantity_min", quantityMin,
                "quantity_max", quantityMax,
                "request_id", requestId,
                "pricepoint_id", pricepointId,
                "test_currency", testCurrency);
        }

        public void AppEventsLogEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters)
        {
            // The caller's dictionary is copied, so the keys added below never change it. They do
            // overwrite same-named keys the caller passed.
            var appEvent = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
            appEvent["_eventName"] = logEvent;
            if (valueToSum.HasValue)
                appEvent["_valueToSum"] = valueToSum.Value;
            // No callback is passed, so the Graph answer is dropped by respond.
            postActivity(appId, "CUSTOM_APP_EVENTS", appEvent, null);
        }

        public void AppEventsLogPurchase(float logPurchase, string currency, Dictionary<string, object> parameters)
        {
            // The dictionary is copied for the same reason. Any fb_currency the caller gave is
            // replaced by currency.
            var parametersWithCurrency = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
            parametersWithCurrency[FBAppEventParameterName.Currency] = currency;
            // The purchase amount becomes the _valueToSum of the purchase event.
            AppEventsLogEvent(FBAppEventName.Purchased, logPurchase, parametersWithCurrency);
        }

        public void PublishInstall(string appId, FacebookDelegate callback)
        {
            // Uses the app id given here, not the one stored by Init.
            postActivity(appId, "MOBILE_APP_INSTALL", null, callback);
        }


        // every activity carries whether the app may use the events for tracking
        void postActivity(string app, string activity, Dictionary<string, object> appEvent, FacebookDelegate callback)
        {
            var parameters = new Dictionary<string, object>
            {
                { "event", activity },
                { "application_tracking_enabled", LimitEventUsage ? "0" : "1" }
            };
            if (appEvent != null)
                parameters["custom_events"] = SimpleJson.SerializeObject(new List<object> { appEvent });
            FacebookAccess.graphRequestPost(app + "/activities", parameters, result => respond(callback, graphResult(result)));
        }

        // the arguments come in name, value pairs; the ones left null are not sent
        void dialog(string type, FacebookDelegate callback, params object[] namesAndValues)
        {
            var parameters = new Dictionary<string, object>();
            // Expects an even count, with names at even positions and values after them. Every
            // caller here passes pairs.
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                // Values stay objects, so an int? that is set arrives boxed as its int.
                if (namesAndValues[i + 1] != null)
                    parameters[(string)namesAndValues[i]] = namesAndValues[i + 1];
            }
            FacebookAccess.showDialog(type, parameters, result =>
            {
                // a cancelled or refused dialog answers with error fields in its query
                if (result == null || result.Contains("error"))
                    respond(callback, new FBResult("", result ?? "dialog failed"));
                else
                    respond(callback, new FBResult(result));
            });
        }

        string authResponse()
        {
            // SpecifyKind marks the stored UTC time as Utc, so the DateTimeOffset gets a zero
            // offset instead of the local one.
            return SimpleJson.SerializeObject(new Dictionary<string, object>
            {
                { "is_logged_in", IsLoggedIn },
                { "user_id", UserId },
                { "access_token", AccessToken },
                { "access_token_expires_at", new DateTimeOffset(DateTime.SpecifyKind(accessTokenExpiresAt, DateTimeKind.Utc)).ToUnixTimeSeconds() }
            });
        }

        // FacebookAccess hands on a failed Graph call as its error message
        static FBResult graphResult(object result)
        {
            var error = result as string;
            // Any other non-null result is sent as its ToString text. Null becomes an empty
            // success.
            return error != null ? new FBResult("", error) : new FBResult(result == null ? "" : result.ToString());
        }

        static object field(object graphResult, string name)
        {
            // String results are errors, as graphResult treats them, so they carry no fields.
            if (graphResult == null || graphResult is string)
                return null;
            // The result is read again from its text. A top-level array or plain value is not a
            // dictionary, so it yields null.
            var parsed = SimpleJson.DeserializeObject(graphResult.ToString()) as Dictionary<string, object>;
            return parsed != null && parsed.ContainsKey(name) ? parsed[name] : null;
        }

        static void respond(FacebookDelegate callback, FBResult result)
        {
            // With no callback the result is dropped, as for app events.
            if (callback != null)
                UIHelper.runOnUnityThread(() => callback(result));
        }
    }
}
