/*
 * Exposes session configuration as static properties stored through SettingsStore. Each getter
 * looks up a key from StringTable and falls back to a built-in default when nothing is stored.
 * Each setter saves its value under that same key. No values are kept in the object itself, so
 * every instance and the static Native entry points work on the same stored settings. The Native
 * getters wrap the current value in a GC handle, and the Native setters read one argument from the
 * args block, convert it and assign it through the matching property.
 */
using System;
using System.Runtime.InteropServices;

namespace Analytics
{
    /// <summary>
    /// Instances hold no state; apart from the constructors, every member is static or constant.
    /// </summary>
    internal class SessionSettings
    {
        private const string InitialTimeStampKey = "Flurry_InitialTimeStamp";
        private const string MaxSessionsStoredKey = "Flurry_MaxSessionsStored";
        private const string CurrentSessionStoreNameKey = "Flurry_CurrentSessionStoreName";
        private const string SessionContinueSecondsKey = "Flurry_SessionContinueSeconds";
        private const string EndOfSessionReportingKey = "Flurry_EndOfSessionReporting";
        private const string ReportDelayKey = "Flurry_ReportDelay";
        private const string ApiKeyKey = "Flurry_APIKey";

        /// <summary>
        /// Getter defaults used when nothing is stored: 10 stored sessions, 10 continue seconds,
        /// reporting turned on and a report delay of 0.
        /// </summary>
        private const int DefaultMaxSessionsStored = 10;
        public const int DefaultSessionContinueSeconds = 10;
        public const bool DefaultEndOfSessionReporting = true;
        public const int DefaultReportDelay = 0;

        public SessionSettings() { }

        public static int MaxSessionsStored
        {
            get { return SettingsStore.GetSetting(StringTable.Get(2143), DefaultMaxSessionsStored); }
            set { SettingsStore.SaveSetting(StringTable.Get(2143), value); }
        }

        public static DateTime InitialTimeStamp
        {
            // When nothing has been saved, the getter returns DateTime.MinValue, and callers can
            // compare against it to find an unset timestamp.
            get { return SettingsStore.GetSetting(StringTable.Get(2192), default(DateTime)); }
            set { SettingsStore.SaveSetting(StringTable.Get(2192), value); }
        }

        public static string CurrentSessionStoreName
        {
            get { return SettingsStore.GetSetting(StringTable.Get(2239), string.Empty); }
            set { SettingsStore.SaveSetting(StringTable.Get(2239), value); }
        }

        public static int SessionContinueSeconds
        {
            get { return SettingsStore.GetSetting(StringTable.Get(2300), DefaultSessionContinueSeconds); }
            set { SettingsStore.SaveSetting(StringTable.Get(2300), value); }
        }

        public static bool EndOfSessionReporting
        {
            get { return SettingsStore.GetSetting(StringTable.Get(2359), DefaultEndOfSessionReporting); }
            set { SettingsStore.SaveSetting(StringTable.Get(2359), value); }
        }

        public static int ReportDelay
        {
            get { return SettingsStore.GetSetting(StringTable.Get(2416), DefaultReportDelay); }
            set { SettingsStore.SaveSetting(StringTable.Get(2416), value); }
        }

        public static string ApiKey
        {
            get { return SettingsStore.GetSetting(StringTable.Get(2453), ""); }
            set { SettingsStore.SaveSetting(StringTable.Get(2453), value); }
        }

        protected internal SessionSettings(nuint dummy) { }
        public static unsafe long GetInitialTimeStampNative(long instance, long* args)
        {
            // The property value is boxed and returned as a GC handle, and the native caller
            // receives it as a long.
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(InitialTimeStamp);
        }

        public static unsafe long GetReportDelayNative(long instance, long* args)
        {
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(ReportDelay);
        }

        public static unsafe long GetMaxSessionsStoredNative(long instance, long* args)
        {
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(MaxSessionsStored);
        }

        public static unsafe long GetEndOfSessionReportingNative(long instance, long* args)
        {
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(EndOfSessionReporting);
        }

        public static unsafe long GetCurrentSessionStoreNameNative(long instance, long* args)
        {
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(CurrentSessionStoreName);
        }

        public static unsafe long GetSessionContinueSecondsNative(long instance, long* args)
        {
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(SessionContinueSeconds);
        }

        public static unsafe long GetApiKeyNative(long instance, long* args)
        {
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(ApiKey);
        }

        public static unsafe long SetInitialTimeStampNative(long instance, long* args)
        {
            // The first slot holds a pointer to a DateTime, which is dereferenced and copied. The
            // int and bool setters instead read their value directly from the first slot.
            InitialTimeStamp = *(DateTime*)(*(IntPtr*)args);
            return -1;
        }

        public static unsafe long SetReportDelayNative(long instance, long* args)
        {
            // Only the first four bytes of the first 8-byte slot are read as the int.
            ReportDelay = *(int*)args;
            return -1;
        }

        public static unsafe long SetMaxSessionsStoredNative(long instance, long* args)
        {
            MaxSessionsStored = *(int*)args;
            return -1;
        }

        public static unsafe long SetEndOfSessionReportingNative(long instance, long* args)
        {
            // Only the first byte of the slot is checked; any nonzero value sets the flag to true.
            EndOfSessionReporting = *(sbyte*)args != 0;
            return -1;
        }

        public static unsafe long SetCurrentSessionStoreNameNative(long instance, long* args)
        {
            // The first slot holds a pointer to a null-terminated UTF-16 string; a zero pointer
            // gives null.
            CurrentSessionStoreName = Marshal.PtrToStringUni(*(IntPtr*)args);
            return -1;
        }

        public static unsafe long SetSessionContinueSecondsNative(long instance, long* args)
        {
            SessionContinueSeconds = *(int*)args;
            return -1;
        }

        public static unsafe long SetApiKeyNative(long instance, long* args)
        {
            // Converts the argument the same way as the store-name setter, so a zero pointer
            // likewise gives null.
            ApiKey = Marshal.PtrToStringUni(*(IntPtr*)args);
            return -1;
        }
    }
}
