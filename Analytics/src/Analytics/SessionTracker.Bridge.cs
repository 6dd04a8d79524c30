/*
 * Exposes SessionTracker's static and instance members to native callers as entry points that take
 * an instance handle and a pointer to argument slots and return a long. Objects cross the boundary
 * as GC handles: results are wrapped with ObjectToGCHandle, and handle arguments are turned back
 * into objects with GCHandleToObject.
 */
namespace Analytics
{
    internal partial class SessionTracker
    {
        protected internal SessionTracker(nuint dummy) { }
        /// <summary>
        /// Ignores both parameters and trims the stored sessions through PruneSessions, which runs
        /// under a lock on the type.
        /// </summary>
        public static unsafe long NativeReload(long instance, long* args)
        {
            PruneSessions();
            return -1; // void
        }

        public static unsafe long NativeGetSessions(long instance, long* args)
        {
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(GetSessions());
        }

        public static unsafe long NativeLoadSessions(long instance, long* args)
        {
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(LoadSessions());
        }

        public static unsafe long NativeAddName(long instance, long* args)
        {
            // The first argument slot holds a pointer to a UTF-16 string, which becomes the file
            // name passed to RemoveSession.
            RemoveSession(System.Runtime.InteropServices.Marshal.PtrToStringUni(*(global::System.IntPtr*)args));
            return -1; // void
        }

        /// <summary>
        /// Only this entry point uses the instance handle, resolving it to the tracker whose Trace
        /// method it calls.
        /// </summary>
        public static unsafe long NativeTrace(long instance, long* args)
        {
            ((SessionTracker)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).Trace();
            return -1; // void
        }

        public static unsafe long NativeEndSession(long instance, long* args)
        {
            // The first argument slot holds a GC handle that must resolve to a Session.
            EndSession((Session)WinRTBridge.GCHandledObjects.GCHandleToObject(args[0]));
            return -1; // void
        }

        public static unsafe long NativeGetLatestSession(long instance, long* args)
        {
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(GetLatestSession());
        }

        public static unsafe long NativeGetInstance(long instance, long* args)
        {
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(Instance);
        }
    }
}
