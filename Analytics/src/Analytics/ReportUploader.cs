/*
 * Builds and posts analytics reports. Upload gathers the stored sessions other than the one being
 * recorded and wraps them in a ReportPayload with the API key, app version, start time and the OS
 * and locale entries. It serializes the payload into memory and hands the bytes to HttpUploader,
 * with HandleResponse as the callback. One shared instance holds the endpoint, the names of the
 * sessions last sent and the time of the last post, and Upload and HandleResponse both lock on it
 * to read and change them. Sent sessions are deleted only after a successful response. The static
 * Invoke methods expose the members to native callers through GC handles.
 */
namespace Analytics {
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using WinRTBridge;


    internal class ReportUploader
    {
        private const string DefaultEndpoint = "https://data.collector.example/aar.do";

        /// <summary>
        /// Session ids of the last report, set by Upload and read by HandleResponse to delete them.
        /// It is a LINQ projection over that report's list, so it is evaluated again on each
        /// enumeration, and it stays null until a report with sessions is built.
        /// </summary>
        private System.Collections.Generic.IEnumerable<string> reportedSessionNames;

        private string endpointUrl = DefaultEndpoint;
        /// <summary>
        /// Three minutes. Upload posts only when more than this has passed since lastPostTime:
        /// after a post at 10:00, a call at 10:02 is skipped and a call at 10:04 proceeds.
        /// </summary>
        private readonly System.TimeSpan minimumPostInterval = new System.TimeSpan(0, 3, 0);
        /// <summary>
        /// MinValue means no post is awaiting its response, so the first Upload, and any Upload
        /// after HandleResponse, is never throttled.
        /// </summary>
        private System.DateTime lastPostTime = System.DateTime.MinValue;

        private ReportUploader()
        {
            Logger.Log($"Posting to {this.endpointUrl}");
        }

        /// <summary>
        /// Leaves the endpoint and throttle fields at their initializers without logging, unlike
        /// the private constructor that builds the shared instance.
        /// </summary>
        protected internal ReportUploader(UIntPtr dummy)
        {
        }

        /// <summary>
        /// Created when the type is initialized, so the default endpoint is logged once at that
        /// point.
        /// </summary>
        private static readonly ReportUploader sharedInstance = new ReportUploader();

        public static ReportUploader Instance { get { return sharedInstance; } }
        
        /// <summary>
        /// Takes effect on the next Upload. The URL is not checked here; an invalid one fails when
        /// Upload builds the Uri, and that failure is caught and logged there.
        /// </summary>
        public void SetEndpoint(string url)
        {
            this.endpointUrl = url;
            Logger.Log("Set URL to " + this.endpointUrl);
        }

        public void ResetEndpoint()
        {
            this.endpointUrl = DefaultEndpoint;
            Logger.Log("Set URL to " + this.endpointUrl);
        }
        
        /// <summary>
        /// Blocks the calling thread for ReportDelay seconds, so a delay of 5 sleeps 5000 ms. A
        /// zero or negative delay uploads at once.
        /// </summary>
        public void WaitAndUpload()
        {
            if (SessionSettings.ReportDelay > 0)
            {
                Logger.Log("Sleeping for " + SessionSettings.ReportDelay);
                Thread.Sleep(SessionSettings.ReportDelay * 1000);
            }

            this.Upload();
        }

        public void Upload()
        {
            Logger.Log("Wake up for report");
            lock (this)
            {
                // Posts when nothing is pending or when the last post is older than
                // minimumPostInterval; otherwise the whole report is skipped.
                if (this.lastPostTime == System.DateTime.MinValue ||
                    System.DateTime.Now.Subtract(this.lastPostTime) > this.minimumPostInterval)
                {

                    try
                    {
                        var list = GetPendingSessions();
                        Session lastSession = null;
                        System.DateTime startTime;
                        string sessionAppVersion = null;
                        if (list != null && list.Count > 0)
                        {
                            Logger.Log($"Found {list.Count} files to handle");

                            this.reportedSessionNames = list.Select(session => session.SessionId);

                            // The last stored session supplies the report's start time and app
                            // version below.
                            lastSession = list[list.Count - 1];
                            Logger.Log("At index " + lastSession.SessionId);
                        }
                        else
                        {
                            if (SessionManager.Instance == null ||
                               SessionManager.Instance.CurrentSession == null)
                            {
                                Logger.Log("No agent instance or no session");
                            }
                            else
                            {
                                Logger.Log("No files to handle");
                            }
                        }

                        // Uses the current session's start time when nothing is pending or when
                        // the current session is the one stored under CurrentSessionStoreName;
                        // otherwise it uses the last pending session's start time.
                        startTime = (lastSession == null ||
                                     SessionManager.Instance.CurrentSession.SessionId.Equals(SessionSettings.CurrentSessionStoreName))
                                        ? SessionManager.Instance.CurrentSession.StartTime : lastSession.StartTime;
                        sessionAppVersion = (lastSession == null)
                                                ? SessionManager.Instance.CurrentSession.AppVersion : lastSession.AppVersion;

                        var systemInfo = GetSystemInfo();

                        // The session list is passed as returned, so it may be null or empty; in
                        // that case the report carries only the current session's version and
                        // start time.
                        var payload = new ReportPayload(SessionSettings.ApiKey, sessionAppVersion, startTime, systemInfo, list);

                        var client = new HttpUploader();

                        var ms = new MemoryStream();
                        // The payload is serialized fully into memory first, so its size can be
                        // logged and the bytes sent in one call.
                        payload.WriteTo(new IDataWriter(ms));

                        Logger.Log("Posting to " + this.endpointUrl + " with " + ms.Length + " data. Files: " + (this.reportedSessionNames == null ? "" : string.Join(",", this.reportedSessionNames.ToArray())));
                        // Set before the request, so further Upload calls are skipped until
                        // HandleResponse clears the time or three minutes pass. If an exception
                        // occurs before this line, the previous value stays.
                        this.lastPostTime = System.DateTime.Now;

                        // HandleResponse is passed as the callback that receives the response and
                        // completes the report.
                        client.Upload(new Uri(this.endpointUrl), ms.ToArray(), HandleResponse);



                        Logger.Log("Threaded to handle the response");

                    }
                    catch (Exception ex)
                    {
                        // Only the stack trace is logged. The lock is released and lastPostTime
                        // keeps whatever value it had at the point of failure.
                        Logger.Log(Logger.LogLevel.Error, "Error in TryReport: " + ex.StackTrace);
                    }
                }
                else
                {
                    Logger.Log("The will not be posting as the last one was just recently... (Less than 2min ago)");
                }
            }
        }
        
        /// <summary>
        /// Returns the tracker's sessions without the one whose id equals CurrentSessionStoreName,
        /// so the session still being recorded is not reported. When the list is null or empty, or
        /// the store name is empty, the tracker's result is returned unchanged.
        /// </summary>
        private System.Collections.Generic.List<Session> GetPendingSessions()
        {
            var list = SessionTracker.GetSessions();

            if (list != null && list.Count > 0 &&
                !string.IsNullOrEmpty(SessionSettings.CurrentSessionStoreName))
            {
                list = list.Where(session => !session.SessionId.Equals(SessionSettings.CurrentSessionStoreName)).ToList();
            }

            return list;
        }

        public void HandleResponse(System.Net.HttpWebResponse response)
        {
            lock (this)
            {
                // Clearing the post time on any response, a null one included, lets the next
                // Upload post at once instead of waiting out the three minutes.
                this.lastPostTime = System.DateTime.MinValue;
                Logger.Log(response == null ? "Response is null" : "Response is " + response.StatusCode);

                // Sessions are removed via SessionTracker.RemoveSession only on HTTP 200. Any other
                // outcome leaves them pending, so they are sent again in a later report.
                if (response != null &&
                    response.StatusCode == HttpStatusCode.OK &&
                    this.reportedSessionNames != null)
                {
                    Logger.Log("Deleting..");

                    foreach (var name in this.reportedSessionNames)
                    {
                        SessionTracker.RemoveSession(name);
                    }
                }
            }
        }

        /// <summary>
        /// Always returns two entries: os.name with Environment.OSVersion.Version, and the locale.
        /// </summary>
        private static System.Collections.Generic.List<NameValuePair> GetSystemInfo()
        {
            var list = new System.Collections.Generic.List<NameValuePair>();

            var operatingSystem = System.Environment.OSVersion;
            var osEntry = ExtendedPropertyAccess.CreatePropertyEntry("os.name", operatingSystem.Version);
            ExtendedPropertyAccess.TryGetDeviceProperty("DeviceTargetingNameValue", out var languageEntry);
            ExtendedPropertyAccess.TryGetDeviceProperty("LocaleCountry", out var countryEntry);
            // The locale is built as language and country joined by an underscore, for example
            // "en" and "US" giving "en_US"; a property the device lacks is left empty, as in "en_".
            var localeEntry = ExtendedPropertyAccess.CreatePropertyEntry("locale", languageEntry?.Value + "_" + countryEntry?.Value);
            list.Add(osEntry);
            list.Add(localeEntry);
            return list;
        }

        /// <summary>
        /// Adds the device property only when TryGetDeviceProperty finds it.
        /// </summary>
        private static void AddIfPresent(System.Collections.Generic.List<NameValuePair> entries, string propertyName)
        {

            if (ExtendedPropertyAccess.TryGetDeviceProperty(propertyName, out var entry))
            {
                entries.Add(entry);
            }
        }

        /// <summary>
        /// Same pattern as AddIfPresent, but reads a user property through TryGetUserProperty.
        /// </summary>
        private static void AddIfAvailable(System.Collections.Generic.List<NameValuePair> entries, string propertyName)
        {
            if (ExtendedPropertyAccess.TryGetUserProperty(propertyName, out var entry))
            {
                entries.Add(entry);
            }
        }

        private static string GetSessionKey(Session session)
        {
            return session.SessionId;
        }

        /// <summary>
        /// The same test GetPendingSessions applies to filter out the session being recorded.
        /// </summary>
        private static bool IsNotCurrentSession(Session session)
        {
            return !session.SessionId.Equals(SessionSettings.CurrentSessionStoreName);
        }

        /// <summary>
        /// The native entry points share one convention. instance is a GC handle to the uploader,
        /// args points to 64-bit argument slots, and the return value is -1 for void methods or a
        /// new GC handle to the result.
        /// </summary>
        public static unsafe long InvokeResetEndpoint(long instance, long* args)
        {
            ((ReportUploader)GCHandledObjects.GCHandleToObject(instance)).ResetEndpoint();
            return -1;
        }

        /// <summary>
        /// The first argument slot holds a pointer to a UTF-16 string, which PtrToStringUni reads.
        /// </summary>
        public static unsafe long InvokeSetEndpoint(long instance, long* args)
        {
            ((ReportUploader)GCHandledObjects.GCHandleToObject(instance)).SetEndpoint(Marshal.PtrToStringUni(*(IntPtr*)args));
            return -1;
        }

        public static unsafe long InvokeIsNotCurrentSession(long instance, long* args)
        {
            // The first slot is a GC handle to the Session, and the bool result is returned as a
            // GC handle to the boxed value.
            return GCHandledObjects.ObjectToGCHandle(IsNotCurrentSession((Session)GCHandledObjects.GCHandleToObject(*args)));
        }

        public static unsafe long InvokeWaitAndUpload(long instance, long* args)
        {
            ((ReportUploader)GCHandledObjects.GCHandleToObject(instance)).WaitAndUpload();
            return -1;
        }

        public static unsafe long InvokeGetSystemInfo(long instance, long* args)
        {
            return GCHandledObjects.ObjectToGCHandle(GetSystemInfo());
        }

        public static unsafe long InvokeGetSessionKey(long instance, long* args)
        {
            return GCHandledObjects.ObjectToGCHandle(GetSessionKey((Session)GCHandledObjects.GCHandleToObject(*args)));
        }

        public static unsafe long InvokeGetPendingSessions(long instance, long* args)
        {
            return GCHandledObjects.ObjectToGCHandle(((ReportUploader)GCHandledObjects.GCHandleToObject(instance)).GetPendingSessions());
        }

        public static unsafe long InvokeAddIfPresent(long instance, long* args)
        {
            // Slot 0 holds a GC handle to the list and slot 1 a pointer to the UTF-16 property
            // name.
            AddIfPresent((System.Collections.Generic.List<NameValuePair>)GCHandledObjects.GCHandleToObject(*args), Marshal.PtrToStringUni(*(IntPtr*)(args + 1)));
            return -1;
        }

        public static unsafe long InvokeAddIfAvailable(long instance, long* args)
        {
            AddIfAvailable((System.Collections.Generic.List<NameValuePair>)GCHandledObjects.GCHandleToObject(*args), Marshal.PtrToStringUni(*(IntPtr*)(args + 1)));
            return -1;
        }

        public static unsafe long InvokeUpload(long instance, long* args)
        {
            ((ReportUploader)GCHandledObjects.GCHandleToObject(instance)).Upload();
            return -1;
        }

        public static unsafe long InvokeHandleResponse(long instance, long* args)
        {
            ((ReportUploader)GCHandledObjects.GCHandleToObject(instance)).HandleResponse((System.Net.HttpWebResponse)GCHandledObjects.GCHandleToObject(*args));
            return -1;
        }

        public static unsafe long InvokeGetInstance(long instance, long* args)
        {
            // The instance argument is ignored, and a handle to the shared uploader is returned.
            return GCHandledObjects.ObjectToGCHandle(Instance);
        }
    }
}
