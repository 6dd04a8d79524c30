/*
 * Runs the analytics flow end to end. It records one session with events and an error, ends it,
 * then restarts with the resume window at zero so that a new session begins. It then polls the
 * collector's received bodies until one decodes to a report holding the ended session, prints that
 * report, and finally shows the type created by a registered Unity factory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Analytics;
using Stubs.Services;
using UnityEngine.Internal;
using WinRTBridge;
using ZalsaNo;
using ZalsaNo.Models;

namespace Example
{
    internal static partial class Program
    {
        /// <summary>
        /// The game's scripts record a session; the next launch (after the resume window) sends it
        /// to the collector, whose report is decoded and printed.
        /// </summary>
        private static unsafe void Analytics()
        {
            Api.StartSession("example-api-key");
            Api.SetUserId("player-1");
            Api.LogEvent("level_start", new List<Parameter> { new Parameter("level", "5") }, true);
            Api.LogEvent("coin_collected");
            Thread.Sleep(20);
            Api.EndTimedEvent("level_start", new List<Parameter> { new Parameter("result", "won") });
            Api.LogError("example error", new InvalidOperationException("boom"));
            // The id is read before EndSession, while the session is still current, so it can be
            // matched in the collector's reports.
            string ended = SessionManager.Instance.CurrentSession.SessionId;
            Api.EndSession();
            Console.WriteLine("ended and stored " + ended);

            // The engine turns the resume window off, as if the next launch came much later.
            long* seconds = stackalloc long[1];
            seconds[0] = 0;
            // Uses the bridge's native calling form: instance 0 and a one-slot argument array
            // holding 0 seconds.
            SessionSettings.SetSessionContinueSecondsNative(0, seconds);
            Api.StartSession("example-api-key");

            ReportPayload report = null;
            // Polls up to 40 times at 250 ms intervals, about 10 seconds in all.
            for (int i = 0; i < 40 && report == null; i++)
            {
                Thread.Sleep(250);
                // Each pass decodes every received body, and LastOrDefault keeps the newest report
                // that contains the ended session.
                report = CollectorService.Reports.Select(body =>
                {
                    var payload = new ReportPayload();
                    payload.LoadFrom(new BinarySessionReader(new MemoryStream(body)));
                    return payload;
                }).LastOrDefault(p => p.Sessions.Any(s => s.SessionId == ended));
                // Forces an upload on passes 3, 7, 11 and so on. Upload itself skips it while an
                // earlier post is still awaiting its response.
                if (i % 4 == 3)
                {
                    ReportUploader.Instance.Upload();
                }
            }
            Console.WriteLine("collector decoded: api key " + report.APIKey + ", " + report.Sessions.Count + " session(s)");
            foreach (Session session in report.Sessions)
            {
                Console.WriteLine("  " + session.SessionId + ": user " + session.UserId + ", " + session.EventLogCount + " events, " + session.NumErrors + " error(s), " + session.SessionDuration + " ms");
            }
            Api.EndSession();

            // Resolves the factory's GC handle and creates an instance, printing the runtime type
            // registered under that id.
            IntPtr factory = UnityTypeRegistry.GetUnityType(1121);
            object api = ((UnityTypeFactoryBase)GCHandle.FromIntPtr(factory).Target).CreateInstance();
            Console.WriteLine("GetUnityType(1121) -> " + api.GetType().FullName);
        }
    }
}
