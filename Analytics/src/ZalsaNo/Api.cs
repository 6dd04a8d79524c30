using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Analytics;
using ZalsaNo.Models;

namespace ZalsaNo
{
    /// <summary>
    /// What the game's scripts call: each member hands on to the session manager, the current
    /// session or the report uploader.
    /// </summary>
    public class Api
    {
        protected internal Api(UIntPtr dummy)
        {
        }

        /// <summary>
        /// Starts (or resumes) a session for the app's key, then sends the stored sessions on
        /// another thread.
        /// </summary>
        public static void StartSession(string apiKey)
        {
            SessionSettings.ApiKey = apiKey;
            SessionManager.Instance.StartSession();
            new Thread(ReportUploader.Instance.Upload).Start();
        }

        /// <summary>
        /// Ends and stores the session; with end-of-session reporting on, the sessions stored before
        /// it are sent on another thread after the report delay (the ended one waits for the next).
        /// </summary>
        public static void EndSession()
        {
            SessionManager.Instance.EndSession();
            if (SessionSettings.EndOfSessionReporting)
            {
                new Thread(ReportUploader.Instance.WaitAndUpload).Start();
            }
        }

        public static void LogEvent(string eventName)
        {
            LogEvent(eventName, null, false);
        }

        public static void LogEvent(string eventName, bool timed)
        {
            LogEvent(eventName, null, timed);
        }

        public static void LogEvent(string eventName, List<Parameter> parameters)
        {
            LogEvent(eventName, parameters, false);
        }

        public static void LogEvent(string eventName, List<Parameter> parameters, bool timed)
        {
            SessionManager.Instance.CurrentSession.AddEventLog(new ITimedRecord(eventName, timed, ToTags(parameters)));
        }

        public static void EndTimedEvent(string eventName)
        {
            EndTimedEvent(eventName, null);
        }

        public static void EndTimedEvent(string eventName, List<Parameter> parameters)
        {
            SessionManager.Instance.CurrentSession.EndEvent(eventName, ToTags(parameters));
        }

        public static void LogError(string message, Exception exception)
        {
            SessionManager.Instance.CurrentSession.LogError(new ErrorRecord(message, exception));
        }

        public static void SetUserId(string userId)
        {
            SessionManager.Instance.CurrentSession.UserId = userId;
        }

        public static void SetAge(int age)
        {
            SessionManager.Instance.CurrentSession.SetUserAge(age);
        }

        public static void SetGender(Gender gender)
        {
            SessionManager.Instance.CurrentSession.UserGender = gender;
        }

        public static void SetLocation(double latitude, double longitude, float accuracy)
        {
            SessionManager.Instance.CurrentSession.Location = new GeoPosition(latitude, longitude, accuracy);
        }

        private static List<EventParameter> ToTags(List<Parameter> parameters)
        {
            return parameters == null
                ? new List<EventParameter>()
                : parameters.Select(p => new EventParameter(p.Name, p.Value)).ToList();
        }
    }
}
