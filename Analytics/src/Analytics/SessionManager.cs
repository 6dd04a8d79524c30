/*
 * Keeps one process-wide session and moves it through start, end and reset, sharing state with
 * SessionSettings and SessionTracker. A session counts as live only while
 * SessionSettings.CurrentSessionStoreName equals its id. StartSession first tries to resume the
 * latest tracked session. If that fails, it opens a new one through UpdateSessionState, which
 * first closes any live session and hands it to SessionTracker. The static Invoke methods run each
 * member for callers holding a GC handle.
 */
namespace Analytics
{
    using ZalsaNo.Models;
    using System;
    using System.Threading;
    using System.Windows;

    internal class SessionManager
    {
        /// <summary>
        /// Swapped for a new Session by each UpdateSessionState call, or for a resumed one by
        /// TryContinueSession.
        /// </summary>
        private Session currentSession;
        private static readonly SessionManager defaultInstance = new SessionManager();

        private SessionManager()
        {
            this.currentSession = new Session();
        }

        /// <summary>
        /// Assigns nothing, so currentSession stays null until UpdateSessionState or
        /// TryContinueSession sets it.
        /// </summary>
        protected internal SessionManager(UIntPtr dummy)
        {
        }

        /// <summary>
        /// Resumes only when a stored name exists, the latest tracked session has that id,
        /// SessionContinueSeconds is positive and the gap since its EndTime is shorter than that.
        /// Example: with 10 seconds, EndTime 12:00:00 and now 12:00:07, the 7-second gap passes and
        /// PauseTime grows by about 7000 ms.
        /// </summary>
        private bool TryContinueSession()
        {
            lock (this)
            {
                if (!string.IsNullOrEmpty(SessionSettings.CurrentSessionStoreName))
                {
                    Session lastSession = SessionTracker.GetLatestSession();
                    Logger.Log("Talvivik SessionLogHelper.IsResumingSession");
                    if (lastSession != null)
                    {
                        Logger.Log(" sessionContinueSeconds:" + SessionSettings.SessionContinueSeconds + " lastSession.EndTime:" + lastSession.EndTime + " now:" + DateTime.Now);
                    }
                    if (lastSession != null && SessionSettings.CurrentSessionStoreName.Equals(lastSession.SessionId) && SessionSettings.SessionContinueSeconds > 0)
                    {
                        DateTime now = DateTime.Now;
                        if (now.Subtract(lastSession.EndTime) < new TimeSpan(0, 0, SessionSettings.SessionContinueSeconds))
                        {
                            Logger.Log("Talvivik resume session");
                            this.currentSession = lastSession;
                            // A fresh DateTime.Now is read here, so the added pause can slightly
                            // exceed the gap checked above.
                            this.currentSession.PauseTime += (long)DateTime.Now.Subtract(this.currentSession.EndTime).TotalMilliseconds;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public void EndSession()
        {
            // Keeps CurrentSessionStoreName, so a StartSession within SessionContinueSeconds can
            // resume the ended session.
            this.UpdateSessionState(SessionAction.End);
        }

        public void ClearSession()
        {
            // Clears CurrentSessionStoreName, so the next StartSession cannot resume and opens a
            // new session.
            this.UpdateSessionState(SessionAction.Reset);
        }

        public void StartSession()
        {
            lock (this)
            {
                // A stored name equal to the current id means a session is already live, so
                // nothing changes. The lock is reentrant, so the nested locks below do not block.
                if (string.IsNullOrEmpty(SessionSettings.CurrentSessionStoreName) || !SessionSettings.CurrentSessionStoreName.Equals(this.currentSession.SessionId))
                {
                    if (this.TryContinueSession())
                    {
                        return;
                    }
                    this.UpdateSessionState(SessionAction.Start);
                }
                else
                {
                    return;
                }
            }
            // Reached only after a new start, not a resume; InitialTimeStamp is set once, from the
            // first started session.
            if (SessionSettings.InitialTimeStamp == DateTime.MinValue)
            {
                SessionSettings.InitialTimeStamp = this.currentSession.StartTime;
                Logger.Log("Talvivik Active" + SessionSettings.InitialTimeStamp);
            }
        }

        /// <summary>
        /// Every action installs a new Session, so even End leaves a fresh, not-yet-live session in
        /// place.
        /// </summary>
        private void UpdateSessionState(SessionAction action)
        {
            lock (this)
            {
                if (!string.IsNullOrEmpty(SessionSettings.CurrentSessionStoreName) && SessionSettings.CurrentSessionStoreName.Equals(this.currentSession.SessionId))
                {
                    Logger.Log("SessionManager.TalvivikSessionChanges_end" + this.currentSession.SessionId);
                    // The live session is stamped and handed over before being replaced on the
                    // next line.
                    this.currentSession.EndTime = DateTime.Now;
                    SessionTracker.EndSession(this.currentSession);
                }
                this.currentSession = new Session();
                if (action == SessionAction.Start)
                {
                    // The thread sets NetworkStatus on the singleton's current session whenever it
                    // runs, outside the lock.
                    new Thread(new ThreadStart(defaultInstance.UpdateNetworkStatus)).Start();
                    // Recording the new id makes it live; SessionContinueSeconds is reset to 10 on
                    // every start.
                    SessionSettings.CurrentSessionStoreName = this.currentSession.SessionId;
                    SessionSettings.SessionContinueSeconds = 10;
                    Logger.Log("SessionManager.TalvivikSessionChanges_start" + this.currentSession.SessionId);
                }
                else if (action == SessionAction.Reset)
                {
                    SessionSettings.CurrentSessionStoreName = "";
                    Logger.Log("SessionManager.TalvivikSessionChanges_stop");
                }
                else
                {
                    Logger.Log("SessionManager.TalvivikSessionChanges nothing happened");
                }
            }
        }

        private void UpdateNetworkStatus()
        {
            defaultInstance.CurrentSession.NetworkStatus = NetworkStatus.GetConnectionType();
        }

        public Session CurrentSession
        {
            get
            {
                return this.currentSession;
            }
        }

        public static SessionManager Instance
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Each Invoke method turns the handle back into its SessionManager and runs one member;
        /// void members return -1.
        /// </summary>
        public static unsafe long InvokeEndSession(long instance, long* args)
        {
            ((SessionManager)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).EndSession();
            return -1L;
        }

        public static unsafe long InvokeClearSession(long instance, long* args)
        {
            ((SessionManager)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).ClearSession();
            return -1L;
        }

        public static unsafe long InvokeStartSession(long instance, long* args)
        {
            ((SessionManager)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).StartSession();
            return -1L;
        }

        public static unsafe long InvokeUpdateSessionState(long instance, long* args)
        {
            ((SessionManager)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).UpdateSessionState((SessionAction)(*(int*)args));
            return -1L;
        }

        public static unsafe long InvokeUpdateNetworkStatus(long instance, long* args)
        {
            ((SessionManager)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).UpdateNetworkStatus();
            return -1L;
        }

        public static unsafe long InvokeTryContinueSession(long instance, long* args)
        {
            // The bool result comes back as a handle to the boxed value.
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(((SessionManager)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).TryContinueSession());
        }

        public static unsafe long InvokeGetCurrentSession(long instance, long* args)
        {
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(((SessionManager)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).CurrentSession);
        }

        public static unsafe long InvokeGetInstance(long instance, long* args)
        {
            // Ignores instance and returns a handle to the singleton.
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(Instance);
        }

        private enum SessionAction
        {
            Start,
            End,
            Reset
        }
    }
}
