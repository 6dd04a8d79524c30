/*
 * Declares the calls that FacebookCallBridge forwards into. It covers read-only session state, two
 * writable settings, and request methods, most of which report their outcome through a
 * FacebookDelegate rather than a return value. It also declares the IfNotExist choice and the
 * InitDelegate type that Init takes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook
{
    /// <summary>
    /// AddNew and ReturnNull are pinned to 0 and 1, so stored numeric values keep their meaning if
    /// the members are reordered.
    /// </summary>
    public enum IfNotExist
    {
        AddNew = 0,
        ReturnNull = 1
    }
    
    public delegate void InitDelegate();

    /// <summary>
    /// What the engine's Facebook calls reach, through FacebookCallBridge.
    /// </summary>
    public interface IFacebook
    {
        string AccessToken { get; }
        DateTime AccessTokenExpiresAt { get; }
        /// <summary>
        /// DialogMode and LimitEventUsage are the only writable members; the bridge sets them from
        /// a raw int and a single byte.
        /// </summary>
        int DialogMode { get; set; }
        bool IsLoggedIn { get; }
        bool LimitEventUsage { get; set; }
        string UserId { get; }

        /// <summary>
        /// Across the bridge, each bool flag of Init travels as one byte and each string as a
        /// pointer to UTF-16 text.
        /// </summary>
        void Init(InitDelegate onInitComplete, string appId, bool cookie, bool logging, bool status, bool xfbml, string channelUrl, string authResponse, bool frictionlessRequests, HideUnityDelegate hideUnityDelegate);
        void Login(string scope, FacebookDelegate callback);
        void Logout();
        void GetAuthResponse(FacebookDelegate callback);
        void GetDeepLink(FacebookDelegate callback);
        /// <summary>
        /// The two API overloads differ only in how form data is given, as a string dictionary or a
        /// WWWForm. The bridge has a separate entry for each.
        /// </summary>
        void API(string query, HttpMethod method, Dictionary<string, string> formData, FacebookDelegate callback);
        void API(string query, HttpMethod method, WWWForm formData, FacebookDelegate callback);
        /// <summary>
        /// The second AppRequest overload adds an OGActionType and objectId in front of the same
        /// trailing parameters. maxRecipients is nullable, so it can be left unset.
        /// </summary>
        void AppRequest(string message, string[] to, string filters, string[] excludeIds, int? maxRecipients, string data, string title, FacebookDelegate callback);
        void AppRequest(string message, OGActionType actionType, string objectId, string[] to, string filters, string[] excludeIds, int? maxRecipients, string data, string title, FacebookDelegate callback);
        void FeedRequest(string toId, string link, string linkName, string linkCaption, string linkDescription, string picture, string mediaSource, string actionName, string actionLink, string reference, Dictionary<string, string[]> properties, FacebookDelegate callback);
        /// <summary>
        /// quantityMin and quantityMax are nullable, so either bound can be left unset; quantity
        /// itself is always given.
        /// </summary>
        void Pay(string product, string action, int quantity, int? quantityMin, int? quantityMax, string requestId, string pricepointId, string testCurrency, FacebookDelegate callback);
        void AppEventsLogEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters);
        void AppEventsLogPurchase(float logPurchase, string currency, Dictionary<string, object> parameters);
        void PublishInstall(string appId, FacebookDelegate callback);
    }
}
