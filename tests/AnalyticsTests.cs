using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Analytics;
using Microsoft.Phone.Info;
using Stubs.Internet;
using Stubs.Services;
using UnityEngine.Internal;
using UnityEngine.Internal.Types;
using Xunit;
using ZalsaNo;
using ZalsaNo.Models;
using static Tests.Bridge;

namespace Tests
{
    /// <summary>
    /// xUnit runs test classes of the same collection one after another and hands them the shared
    /// Hosts fixture, which keeps these tests from racing on the static singletons.
    /// </summary>
    [Collection("hosts")]
    public unsafe class AnalyticsTests
    {
        /// <summary>
        /// Session files live in this isolated-storage folder under names that begin with
        /// Session.SessionPrefix.
        /// </summary>
        private static readonly string Folder = StringTable.Get(3680);
        private readonly Hosts hosts;

        public AnalyticsTests(Hosts hosts)
        {
            this.hosts = hosts;
            // A post started by an earlier test could still read or delete session files, so the
            // reset waits for it to finish before clearing the folder.
            WaitUntil(() => LastPostTime() == DateTime.MinValue);
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.DirectoryExists(Folder))
                {
                    foreach (string file in store.GetFileNames(Folder + "/*"))
                    {
                        store.DeleteFile(Folder + "/" + file);
                    }
                }
            }
            // The constructor does not touch SessionContinueSeconds or EndOfSessionReporting, so
            // tests that change those values set them again or restore them.
            SessionSettings.CurrentSessionStoreName = "";
            SessionSettings.MaxSessionsStored = 10;
            SessionSettings.ReportDelay = 0;
            CollectorService.Status = 200;
        }

        private static DateTime LastPostTime()
        {
            // GetField returns null if the private field does not exist, and the call then throws
            // NullReferenceException. MinValue is treated here as "no post waiting", the value the
            // throttling test backdates.
            return (DateTime)typeof(ReportUploader).GetField("lastPostTime", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ReportUploader.Instance);
        }

        private static void WaitUntil(Func<bool> condition)
        {
            // SpinUntil gives false when the 10 seconds run out, so a condition that never holds
            // fails the test with "timed out" instead of hanging it.
            Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10)), "timed out");
        }

        private static List<ITimedRecord> Events(Session session)
        {
            // This returns the session's own list, not a copy, so its order is the order in which
            // records were added.
            return (List<ITimedRecord>)typeof(Session).GetProperty("EventLogs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(session);
        }

        private static string[] StoredFiles()
        {
            // Callers compare this array with session ids in order, for example second then third,
            // so they rely on the oldest stored file coming first.
            return IsolatedStorageHelper.ListFiles(Folder, Session.SessionPrefix);
        }

        private static ReportPayload Decode(byte[] body)
        {
            var payload = new ReportPayload();
            payload.LoadFrom(new BinarySessionReader(new MemoryStream(body)));
            return payload;
        }

        private static Session EndAndStartAnother()
        {
            Session ended = SessionManager.Instance.CurrentSession;
            // Ending first and then setting the window to 0 seconds makes the next StartSession
            // begin a new session instead of resuming the one just ended. The 2 ms sleep makes the
            // pause longer than zero, and the window stays at 0 afterwards.
            SessionManager.Instance.EndSession();
            SessionSettings.SessionContinueSeconds = 0;
            Thread.Sleep(2);
            SessionManager.Instance.StartSession();
            return ended;
        }

        [Fact]
        public void StartingASessionResumesTheLastOneOnlyWithinTheWindow()
        {
            // Clearing the initial timestamp lets this test's first start set it; later starts
            // must leave it unchanged.
            SessionSettings.InitialTimeStamp = DateTime.MinValue;
            int reports = CollectorService.Reports.Count;
            Api.StartSession("key-1");
            Session first = SessionManager.Instance.CurrentSession;
            Assert.Equal(first.SessionId, SessionSettings.CurrentSessionStoreName);
            Assert.Equal(first.StartTime, SessionSettings.InitialTimeStamp);
            Assert.Equal("key-1", SessionSettings.ApiKey);
            // Starting a session here leads to a report post. Waiting for both the new report and
            // the cleared post time keeps the next EndSession from overlapping that upload.
            WaitUntil(() => CollectorService.Reports.Count > reports && LastPostTime() == DateTime.MinValue);

            SessionManager.Instance.EndSession();
            // A 50 ms pause falls within the default continue window, so StartSession resumes the
            // same id, and PauseTime records at least those 50 ms.
            Thread.Sleep(50);
            SessionManager.Instance.StartSession();
            Session resumed = SessionManager.Instance.CurrentSession;
            Assert.Equal(first.SessionId, resumed.SessionId);
            Assert.True(resumed.PauseTime >= 50);

            SessionManager.Instance.EndSession();
            SessionSettings.SessionContinueSeconds = 1;
            // A window of 1 second and a sleep of 1.1 s put the pause past the window, so a new
            // session id is started.
            Thread.Sleep(1100);
            SessionManager.Instance.StartSession();
            Assert.NotEqual(first.SessionId, SessionManager.Instance.CurrentSession.SessionId);

            Session second = EndAndStartAnother();
            Assert.NotEqual(second.SessionId, SessionManager.Instance.CurrentSession.SessionId);
            // The initial timestamp stays at the first session's start even after several new
            // sessions.
            Assert.Equal(first.StartTime, SessionSettings.InitialTimeStamp);

            string last = SessionManager.Instance.CurrentSession.SessionId;
            reports = CollectorService.Reports.Count;
            // Api.EndSession writes the current session to storage, so it is the newest stored
            // file, and then posts a report.
            Api.EndSession();
            Assert.Equal(last, StoredFiles().Last());
            WaitUntil(() => CollectorService.Reports.Count > reports && LastPostTime() == DateTime.MinValue);
        }

        [Fact]
        public void EventsAreLoggedAndTimedEventsEnded()
        {
            SessionManager.Instance.StartSession();
            Api.LogEvent("plain");
            Api.LogEvent("level", new List<Parameter> { new Parameter("number", "3") }, true);
            Api.LogEvent("level", true);
            Api.EndTimedEvent("level", new List<Parameter> { new Parameter("result", "won") });
            Api.EndTimedEvent("level", new List<Parameter> { new Parameter("result", "won"), new Parameter("stars", "2") });

            // StartSession may resume a session that holds earlier tests' records, so only the
            // last three records are examined.
            List<ITimedRecord> events = Events(SessionManager.Instance.CurrentSession).Skip(Events(SessionManager.Instance.CurrentSession).Count - 3).ToList();
            Assert.False(events[0].Timed);
            Assert.Equal(events[0].StartTime, events[0].EndTime);
            // Both EndTimedEvent calls land on the newest "level" record. The older one stays open
            // with only its number tag, while the newest ends with result=won and stars=2, without
            // a duplicate result tag.
            Assert.Equal(DateTime.MinValue, events[1].EndTime);
            Assert.Equal("number", events[1].Tags.Single().Name);
            Assert.NotEqual(DateTime.MinValue, events[2].EndTime);
            Assert.Equal(new[] { "result=won", "stars=2" }, events[2].Tags.Select(t => t.Name + "=" + t.Value));
        }

        [Fact]
        public void ErrorsAreCountedAndOnlyTheLastTenKept()
        {
            var session = new Session();
            for (int i = 0; i < 12; i++)
            {
                session.LogError(new ErrorRecord("error " + i, new InvalidOperationException()));
            }
            // NumErrors counts all 12 errors, while the stored error log stops at 10.
            Assert.Equal(12, session.NumErrors);
            Assert.Equal(10, session.ErrorLogCount);

            SessionManager.Instance.StartSession();
            int before = SessionManager.Instance.CurrentSession.NumErrors;
            Api.LogError("crash", new ArgumentException());
            Assert.Equal(before + 1, SessionManager.Instance.CurrentSession.NumErrors);
        }

        [Fact]
        public void UserDataIsSetOnTheCurrentSession()
        {
            SessionManager.Instance.StartSession();
            Api.SetUserId("player-7");
            Api.SetAge(30);
            Api.SetGender(Gender.Male);
            Api.SetLocation(60.17, 24.94, 12.5f);

            Session session = SessionManager.Instance.CurrentSession;
            Assert.Equal("player-7", session.UserId);
            // An age is stored as a birthdate on the first day of the current month. For example,
            // age 30 in May of year Y gives 1 May of Y-30.
            Assert.Equal(new DateTime(DateTime.Now.Year - 30, DateTime.Now.Month, 1), session.UserBirthdate);
            Assert.Equal(Gender.Male, session.UserGender);
            // The second argument of SetLocation becomes the longitude.
            Assert.Equal(24.94, session.Location.Longitude);
        }

        [Fact]
        public void EndedSessionsAreStoredAndTheOldestPruned()
        {
            SessionSettings.MaxSessionsStored = 2;
            SessionManager.Instance.StartSession();
            Api.SetUserId("first");
            Api.LogEvent("unfinished", true);
            // With at most 2 stored sessions, storing the third ended session prunes the first,
            // which held the user id and an unfinished timed event.
            Session first = EndAndStartAnother();
            Session second = EndAndStartAnother();
            Session third = EndAndStartAnother();

            Assert.Equal(new[] { second.SessionId, third.SessionId }, StoredFiles());
            Session stored = SessionTracker.GetLatestSession();
            Assert.Equal(third.SessionId, stored.SessionId);
            Assert.Equal(2, SessionTracker.GetSessions().Count);
        }

        [Fact]
        public void ReportsCarryEveryStoredSessionButTheCurrentAndAreDeletedOnlyOn200()
        {
            SessionSettings.ApiKey = "report-key";
            SessionManager.Instance.StartSession();
            Api.SetUserId("reported");
            Api.LogEvent("level", new List<Parameter> { new Parameter("number", "1") }, true);
            Api.EndTimedEvent("level", new List<Parameter> { new Parameter("result", "lost") });
            Api.LogEvent("pending", true);
            Api.LogError("oops", null);
            Session first = EndAndStartAnother();
            Session second = EndAndStartAnother();
            // Two ended sessions are stored; the session still running is not.
            Assert.Equal(2, StoredFiles().Length);

            // With the collector answering 500, the upload must send the report but keep both
            // files.
            CollectorService.Status = 500;
            int before = CollectorService.Reports.Count;
            ReportUploader.Instance.Upload();
            WaitUntil(() => LastPostTime() == DateTime.MinValue);
            ReportPayload report = Decode(CollectorService.Reports[before]);
            // One report carries both stored sessions, oldest first, and leaves out the current
            // one.
            Assert.Equal(new[] { first.SessionId, second.SessionId }, report.Sessions.Select(s => s.SessionId));
            Session sent = report.Sessions[0];
            Assert.Equal("reported", sent.UserId);
            // The event count includes the still-open "pending" record, and the null exception
            // still counts as one error.
            Assert.Equal(2, sent.EventLogCount);
            Assert.Equal(1, sent.ErrorLogCount);
            // The end parameters are appended after the start parameters of the same record:
            // number=1, then result=lost.
            Assert.Equal(new[] { "number=1", "result=lost" }, Events(sent)[0].Tags.Select(t => t.Name + "=" + t.Value));
            Assert.Equal("report-key", report.APIKey);
            Assert.Contains(report.Properties, p => p.Name == "locale" && p.Value == "en_US");
            Assert.Equal(2, StoredFiles().Length);

            CollectorService.Status = 200;
            ReportUploader.Instance.Upload();
            // Only a 200 answer deletes the files. The count of before + 2 shows that each upload
            // sent a single report for both sessions.
            WaitUntil(() => StoredFiles().Length == 0);
            Assert.Equal(before + 2, CollectorService.Reports.Count);

            var properties = (Dictionary<string, object>)typeof(DeviceExtendedProperties).GetField("properties", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            properties.Remove("LocaleCountry");
            try
            {
                // The throttle would otherwise skip this upload while the previous post is still
                // marked as waiting.
                WaitUntil(() => LastPostTime() == DateTime.MinValue);
                ReportUploader.Instance.Upload();
                WaitUntil(() => CollectorService.Reports.Count == before + 3);
                // Without a country the locale keeps its separator: "en" + "_" + "" gives "en_".
                Assert.Contains(Decode(CollectorService.Reports[before + 2]).Properties, p => p.Name == "locale" && p.Value == "en_");
            }
            finally
            {
                properties["LocaleCountry"] = "US";
            }
        }

        [Fact]
        public void NoSecondPostWhileOneWaitsUnlessItHasWaitedOverThreeMinutes()
        {
            var held = new ManualResetEventSlim();
            int posts = 0;
            // The handler blocks on the event until the finally block sets it, so the first post
            // stays in flight. The counter is incremented with Interlocked because the handler
            // runs on another thread.
            hosts.Internet.Register("held.collector.example", r => { Interlocked.Increment(ref posts); held.Wait(); return LoopbackResponse.Text(""); });
            ReportUploader.Instance.SetEndpoint("https://held.collector.example/aar.do");
            try
            {
                ReportUploader.Instance.Upload();
                WaitUntil(() => posts == 1);
                ReportUploader.Instance.Upload();
                Thread.Sleep(200);
                // A second Upload while the first post waits sends nothing; 200 ms gives a post
                // that was wrongly sent time to arrive.
                Assert.Equal(1, posts);

                // Backdating the post time by 4 minutes makes the waiting post older than three
                // minutes, so the next Upload posts again even though the first has not returned.
                typeof(ReportUploader).GetField("lastPostTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ReportUploader.Instance, DateTime.Now.AddMinutes(-4));
                ReportUploader.Instance.Upload();
                WaitUntil(() => posts == 2);
            }
            finally
            {
                held.Set();
                ReportUploader.Instance.ResetEndpoint();
            }
        }

        [Fact]
        public void SettingsKeepTheirValuesAndTypesAcrossRuns()
        {
            DateTime now = DateTime.Now;
            SessionSettings.MaxSessionsStored = 7;
            SessionSettings.EndOfSessionReporting = false;
            SessionSettings.ApiKey = "persisted";
            SessionSettings.InitialTimeStamp = now;

            // Load reads the settings afresh, as the next run would, so each value must already
            // have been saved with its own type: an int, a bool, a string and a DateTime.
            IsolatedStorageSettings nextRun = IsolatedStorageSettings.Load();
            Assert.Equal(7, nextRun[StringTable.Get(2143)]);
            Assert.Equal(false, nextRun[StringTable.Get(2359)]);
            Assert.Equal("persisted", nextRun[StringTable.Get(2453)]);
            Assert.Equal(now, nextRun[StringTable.Get(2192)]);
            // The constructor does not reset this setting, so it is put back to true for the other
            // tests.
            SessionSettings.EndOfSessionReporting = true;
        }

        [Fact]
        public void RecordCapsAndRoundTripsFollowTheFormat()
        {
            var session = new Session();
            for (int i = 0; i < 1001; i++)
            {
                session.AddEventLog(new ITimedRecord("e" + i, false, null));
            }
            // Adding 1001 records keeps 1000 and marks the log as incomplete. The first kept name
            // is e1, so the oldest record, e0, is the one dropped.
            Assert.Equal(1000, session.EventLogCount);
            Assert.False(session.EventLogComplete);
            Assert.Equal("e1", Events(session)[0].Name);

            var tags = Enumerable.Range(0, 12).Select(i => new EventParameter("t" + i, "v")).ToList();
            // Of 12 tags, 10 are kept; the 300-character name is accepted.
            Assert.Equal(10, new ITimedRecord(new string('n', 300), true, tags).Tags.Count);

            var stream = new MemoryStream();
            var writer = new IDataWriter(stream);
            DateTime stamp = new DateTime(2020, 5, 6, 7, 8, 9, 123, DateTimeKind.Utc).AddTicks(5000);
            // A non-ASCII string and a null string must both read back unchanged, and null must
            // stay distinct from an empty string.
            writer.Write("é");
            writer.Write((string)null);
            writer.WriteDateTime(stamp);
            stream.Position = 0;
            var reader = new BinarySessionReader(stream);
            Assert.Equal("é", reader.ReadString());
            Assert.Null(reader.ReadString());
            // The extra 5000 ticks (0.5 ms) are lost, so 07:08:09.1235 reads back as 07:08:09.123.
            // ToUniversalTime makes the read value comparable with the UTC stamp.
            Assert.Equal(stamp.AddTicks(-5000), reader.ReadTimestamp().ToUniversalTime());
        }

        [Fact]
        public void MissingAndCorruptFilesAreSkipped()
        {
            SessionManager.Instance.StartSession();
            EndAndStartAnother();
            IsolatedStorageHelper.EnsureDirectory(Folder);
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream corrupt = store.CreateFile(Folder + "/" + Session.SessionPrefix + "0"))
            {
                // Three bytes under the session prefix make a file that cannot be read as a
                // session.
                corrupt.Write(new byte[] { 0, 1, 2 }, 0, 3);
            }

            // Only the real session is returned; the corrupt file is skipped without an exception.
            Assert.Single(SessionTracker.GetSessions());
            // Loading a name that has no file gives null instead of throwing.
            Assert.Null(IsolatedStorageHelper.LoadObject<Session>(Folder, "missing"));
        }

        [Fact]
        public void EngineReachesFactoriesAndEntryPointsThroughHandles()
        {
            // Each id resolves to an IntPtr of a GCHandle whose target is a factory; the test
            // creates an instance through that factory.
            Func<int, object> create = id => ((UnityTypeFactoryBase)GCHandle.FromIntPtr(UnityTypeRegistry.GetUnityType(id)).Target).CreateInstance();
            var expected = new Dictionary<int, Type>
            {
                { 1095, typeof(NetworkStatus) }, { 1099, typeof(EventCount) }, { 1101, typeof(ErrorRecord) }, { 1102, typeof(Session) },
                { 1105, typeof(AppInfo) }, { 1110, typeof(EventParameter) }, { 1121, typeof(Api) }, { 1123, typeof(Parameter) },
            };
            // Range(1093, 31) covers ids 1093 to 1123. Listed ids must create their type, the
            // seven ids in the list below must create null, and every other id must create some
            // object.
            foreach (int id in Enumerable.Range(1093, 31))
            {
                object instance = create(id);
                if (expected.ContainsKey(id))
                {
                    Assert.IsType(expected[id], instance);
                }
                else if (new[] { 1093, 1094, 1107, 1109, 1111, 1119, 1122 }.Contains(id))
                {
                    Assert.Null(instance);
                }
                else
                {
                    Assert.NotNull(instance);
                }
            }
            // The id one past that range resolves to IntPtr.Zero.
            Assert.Equal(IntPtr.Zero, UnityTypeRegistry.GetUnityType(1124));

            // The manager returned by InvokeGetInstance is passed back as the target of the next
            // entry points. The native getter of the store name must equal the started session's
            // id, as the first test checks through SessionSettings.
            var manager = (SessionManager)Call(SessionManager.InvokeGetInstance, null);
            Call(SessionManager.InvokeStartSession, manager);
            var current = (Session)Call(SessionManager.InvokeGetCurrentSession, manager);
            Assert.Equal(current.SessionId, Call(SessionSettings.GetCurrentSessionStoreNameNative, null));

            var record = new ITimedRecord("bridged", false, null);
            var stream = new MemoryStream();
            Call(ProxyFactory16.InvokeFirst, record, H(new IDataWriter(stream)));
            stream.Position = 0;
            var copy = new ITimedRecord();
            // A record written through InvokeFirst into a stream and read back through
            // InvokeSecond into an empty record must recover its name.
            Call(ProxyFactory16.InvokeSecond, copy, H(new BinarySessionReader(stream)));
            Assert.Equal("bridged", copy.Name);

            var payload = new ReportPayload("k", "1.0", DateTime.Now, new List<NameValuePair>(), new List<Session> { current });
            Assert.Equal("k", Call(ReportPayload.ExportGetApiKey, payload));
        }
    }
}
