using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZalsaNo.Models;


namespace Analytics
{
    /// <summary>
    /// Implements the session listener interface for a Session 
    /// </summary>
    internal class Session: ISessionListener
    {
        public const string		SessionPrefix			= "Session_";
        private const int MaxEventLogEntries				= 1000;
        private const int MaxUniqueEventsPerSession			= 100;
        private const int MaxErrorLogEntries				= 10;
        private const int ErrorLogVersion					= 1;

        private string appVersion;
        private DateTime startTime;
        private DateTime endTime;
        private long pauseTime;
        private string locale;
        private string timeZone;
        private ResponseCode networkStatus;
        private string userId;
        private GeoPosition location = null;
        private int pageViewCount;
        /// <summary>
        /// -1 marks the value as not yet known.
        /// </summary>
        private sbyte jailbroken = -1;
        private sbyte cracked = -1;
        private Gender userGender;
        private DateTime userBirthdate;
        
        private List<ITimedRecord> eventLogs;
        private bool eventLogComplete;
        private int numErrors;
        private List<ErrorRecord> errorLogs;


        public Session()
        {
            Logger.Log("Session constructor");
           
            this.AppVersion = AppInfo.GetVersion();
            this.StartTime = DateTime.Now;
            // Starting with EndTime equal to StartTime gives a zero duration until the end time is
            // updated.
            this.EndTime = StartTime;
            this.PauseTime = 0;

            // Turns culture names such as "en-US" into "en_US".
            this.Locale = System.Globalization.CultureInfo.CurrentCulture.Name.Replace("-", "_");
            this.TimeZone = GetTimeZoneOffset();
            this.NetworkStatus = ResponseCode.Unknown;
            this.Location = null;
            
            this.UserId = "";
            this.PageViewCount = 0;
            this.Jailbroken = -1;
            this.Cracked = -1;
            this.UserGender = Gender.Unknown;

            this.eventLogs = new List<ITimedRecord>();
            this.EventLogComplete = true;

            this.numErrors = 0;
            this.errorLogs = new List<ErrorRecord>();
        }

        protected internal Session(UIntPtr dummy)
        {
        }

        public string SessionId
        {
            get
            {
                // Ticks / 10000 gives milliseconds since year 1, so a start of 635000000000000000
                // ticks yields "Session_63500000000000". The start time is local, so the id
                // depends on the phone's clock and zone.
                return SessionPrefix + (this.StartTime.Ticks / 10000);
            }
        }


        public ushort FormatVersion
        {
            get { return 1; }
        }

        /// <summary>
        /// Application Version
        /// </summary>
        public string AppVersion
        {
            get { return appVersion; }
            set { appVersion = value; }
        }

        /// <summary>
        /// StartTime of the session
        /// </summary>
        public DateTime StartTime
        {
            get { return startTime; }
            private set { startTime = value; }
        }

        /// <summary>
        /// EndTime of the session
        /// </summary>
        public DateTime EndTime
        {
            get { return endTime; }
            set { endTime = value; }
        }

        /// <summary>
        /// PauseTime
        /// </summary>
        public long PauseTime
        {
            get { return pauseTime; }
            set { pauseTime = value; }
        }

        /// <summary>
        /// Locale of the session
        /// </summary>
        public string Locale
        {
            get { return locale; }
            set { this.locale = value; }
        }

        /// <summary>
        /// TimeZone of the session
        /// </summary>
        public string TimeZone
        {
            get { return timeZone; }
            set { timeZone = value; }
        }

        /// <summary>
        /// NetworkStatus of the session
        /// </summary>
        public ResponseCode NetworkStatus
        {
            get { return networkStatus; }
            set { this.networkStatus = value;  }
        }

        /// <summary>
        /// Id of the user
        /// </summary>
        public string UserId
        {
            get { return userId; }
            set { this.userId = value; }
        }

        /// <summary>
        /// GPS location of the user
        /// </summary>
        public GeoPosition Location
        {
            get { return location; }
            set { this.location = value; }
        }

        /// <summary>
        /// the number of pages viewed in the session
        /// </summary>
        public int PageViewCount
        {
            get { return pageViewCount;}
            set { this.pageViewCount = value; }
        }

        /// <summary>
        /// whether the user's phone is jailbroken
        /// </summary>
        public sbyte Jailbroken
        {
            get { return jailbroken; }
            set { this.jailbroken = value; }
        }

        /// <summary>
        /// whether the user's phone is cracked
        /// </summary>
        public sbyte Cracked
        {
            get { return cracked; }
            set { this.cracked = value; }
        }

        /// <summary>
        /// The gender of the user
        /// </summary>
        public Gender UserGender
        {
            get { return userGender; }
            set { this.userGender = value; }
        }

        /// <summary>
        /// The birthdate of the user
        /// </summary>
        public DateTime UserBirthdate
        {
            get { return userBirthdate; }
            private set { this.userBirthdate = value; }
        }

        /// <summary>
        /// Event log of the session
        /// </summary>
        private List<ITimedRecord> EventLogs
        {
            get { return eventLogs; }
            set { this.eventLogs = value; }
        }

        /// <summary>
        /// Whether the Event log is complete
        /// </summary>
        public bool EventLogComplete
        {
            get { return eventLogComplete; }
            set { this.eventLogComplete = value; }
        }

        /// <summary>
        /// The number of errors logged
        /// </summary>
        public int NumErrors
        {
            get { return numErrors; }
            set { this.numErrors = value; }
        }

        /// <summary>
        /// Error log of the session
        /// </summary>
        private List<ErrorRecord> ErrorLogs
        {
            get { return errorLogs; }
            set { this.errorLogs = value; }
        }

        /// <summary>
        /// Duration of the session
        /// </summary>
        public long SessionDuration
        {
            get
            {
                // Uses local times directly, while saving converts both to UTC first.
                TimeSpan duration = this.EndTime.Subtract(this.StartTime);
                return ((long) duration.TotalMilliseconds); // return duration in milliseconds
            }
        }
      
        /// <summary>
        /// Whether there is location data available
        /// </summary>
        public bool HasLocation
        {
            get { return (this.Location != null); }
        }

        public ushort Reserved
        {
            get { return 0; }
        }


        public int ErrorLogCount
        {
            get { return ErrorLogs.Count; }
        }

        public int EventLogCount
        {
            get { return EventLogs.Count; }
        }

        /// <summary>
        /// create the session from a reader ... used after reading from storage
        /// </summary>
        /// <param name="reader">the reader to load from</param>
        public void LoadFrom(BinarySessionReader reader)
        {
            Logger.Log("LoadFromSession");

            // Consumes the format version written first by WriteTo so that every later
            // read stays aligned; the value itself is discarded.
            reader.ReadUInt16();

            this.AppVersion = reader.ReadString();
            this.StartTime = reader.ReadTimestamp();
            // The stored value is a millisecond offset from the start rather than an absolute end
            // time. For example, 90000 gives an EndTime 90 seconds after StartTime.
            this.EndTime = this.StartTime.Add(TimeSpan.FromMilliseconds(reader.ReadInt64()));
            this.PauseTime = reader.ReadInt64();
            this.Locale = reader.ReadString();
            this.TimeZone = reader.ReadString();
            // Network status is stored as a single signed byte, so its values must fit in the
            // sbyte range.
            this.NetworkStatus = (ResponseCode)reader.ReadSignedByte();
            this.UserId = reader.ReadString();
            this.Location = reader.ReadRecord<GeoPosition>();
            this.PageViewCount = reader.ReadInt32();
            this.Jailbroken = reader.ReadSignedByte();
            this.Cracked = reader.ReadSignedByte();
            // Gender is stored as a single signed byte, matching the write in WriteTo.
            this.UserGender = (Gender)reader.ReadSignedByte();
            if (reader.ReadBool())
            {
                this.UserBirthdate = reader.ReadTimestamp();
            } 

            // The summaries are read only to advance past the block written at the matching step
            // on save; they are rebuilt from EventLogs whenever the session is saved again.
            reader.ReadRecordList<EventCount>();
            this.EventLogs = reader.ReadRecordListSince<ITimedRecord>(this.StartTime);
            this.EventLogComplete = reader.ReadBool();

            this.NumErrors = reader.ReadInt32();

            this.ErrorLogs = reader.ReadRecordList<ErrorRecord>();

            // Consumes the Reserved field written last by WriteTo, so a session that
            // follows in the same stream starts at the right offset.
            reader.ReadUInt16();

            Logger.Log("Session loaded");
        }
        
        /// <summary>
        /// Writes the session to the provided writer
        /// </summary>
        /// <param name="writer"> Writer to which we write our values </param>
        public void WriteTo(IDataWriter writer)
        {
            Logger.Log("SaveToSettings");

            writer.Write(FormatVersion);
            writer.Write(AppVersion);
            writer.WriteDateTime(StartTime);
            // The end time is saved as elapsed milliseconds taken between UTC conversions, so the
            // field order here must match the reads in LoadFrom one for one.
            writer.Write((long)EndTime.ToUniversalTime().Subtract(StartTime.ToUniversalTime()).TotalMilliseconds);
            writer.Write(PauseTime);
            writer.Write(Locale);
            writer.Write(TimeZone);
            writer.Write((sbyte)NetworkStatus);
            writer.Write(UserId);
            writer.WriteRecord<GeoPosition>(Location);
            writer.Write(PageViewCount);
            writer.Write(Jailbroken);
            writer.Write(Cracked);

            writer.Write((sbyte)UserGender);
            // A flag precedes the birthdate so the reader knows whether a timestamp follows;
            // DateTime.MinValue, the default when SetUserAge was never called, means no birthdate.
            writer.Write(UserBirthdate != DateTime.MinValue);
            if (UserBirthdate != DateTime.MinValue)
            {
                writer.WriteDateTime(UserBirthdate);
            }

            writer.WriteList<EventCount>(GetEventSummaries());
            writer.WriteList<ITimedRecord>(EventLogs);
            writer.Write(EventLogComplete);
            writer.Write(NumErrors);
            writer.WriteList<ErrorRecord>(ErrorLogs);

            writer.Write(Reserved);
            
            Logger.Log("Session Saved to writer.");
        }
 
        /// <summary>
        /// Returns the local timezone of the phone based on GMT
        /// </summary>
        /// <returns>string value of the GMT time zone</returns>
        private string GetTimeZoneOffset()
        {
            // Stays empty when no local time zone is available.
            string localTimeZoneString = "";
            if (TimeZoneInfo.Local != null)
            {
                // Truncation drops fractional hours, so +5:30 becomes "GMT+5" and -3:30 becomes
                // "GMT-3". BaseUtcOffset excludes daylight saving, so one hour is added when it is
                // in effect now.
                int hours = (int)decimal.Truncate(Convert.ToDecimal(TimeZoneInfo.Local.BaseUtcOffset.TotalHours));
                if (TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now))
                    hours++;

                // A zero offset is written as "GMT+0".
                localTimeZoneString = "GMT" + (hours < 0 ? "-" : "+") + Math.Abs(hours);
            }

            return localTimeZoneString;
        }

        /// <summary>
        /// This will go over all the events in the logs and summarize them for transport.
        /// </summary>
        /// <returns>List of summarized events</returns>
        private List<EventCount> GetEventSummaries()
        {
            Logger.Log("GetEventSummaries");
            Dictionary<string, int> summariesDictionary = new Dictionary<string, int>();

            foreach (ITimedRecord eventLog in EventLogs)
            {
                if (eventLog.Name != null)
                {
                    if (summariesDictionary.ContainsKey(eventLog.Name))
                        summariesDictionary[eventLog.Name]++;
                    else
                        summariesDictionary.Add(eventLog.Name, 1);
                }
            }

            List<EventCount> summaries = new List<EventCount>();

            foreach (string id in summariesDictionary.Keys)
            {
                summaries.Add(new EventCount() {Name = id, Count = summariesDictionary[id]});
                // At most 100 distinct names are reported, taken in dictionary enumeration order;
                // events without a name are never counted.
                if (summaries.Count >= MaxUniqueEventsPerSession)
                {
                    Logger.Log("I retained only the first " + MaxUniqueEventsPerSession +" events due to memory constraints. Even if the session log was uploaded, the number of events would still exceed our per session maximum. Total number of events is " + summariesDictionary.Keys.Count);
                    break;
                }
            }

            return summaries;
        }
        
        /// <summary>
        /// Adds an entry to the event log. If there are too many entries, the oldest one is dropped.
        /// </summary>
        /// <param name="eventToAdd"></param>
        public void AddEventLog(ITimedRecord eventToAdd)
        {
            Logger.Log("AddToEventLog " + eventToAdd.Name + " #" + (EventLogs.Count + 1));

            // Stamps each event with this session's start so it can be tied back to the session.
            eventToAdd.SessionStartTime = this.StartTime;
            EventLogs.Add(eventToAdd);

            // Keeps only the newest 1000 entries, oldest first. Once an entry is dropped the log
            // is flagged incomplete, and nothing in this class sets the flag back to true.
            if (this.EventLogs.Count > MaxEventLogEntries)
            {
                Logger.Log("Removing event since we have too many: " + EventLogs[0].Name);
                EventLogs.RemoveAt(0);
                EventLogComplete = false;
            }
        }

        /// <summary>
        /// Given a timed event, this will end it's timer.
        /// </summary>
        /// <param name="eventName">The name of the event to loop back through and end</param>
        /// <param name="parameters">The parameters that may need to by inserted as part of ending this event</param>
        public void EndEvent(string eventName, List<EventParameter> parameters)
        {
            Logger.Log("MarkEventTimedEnded: "+ eventName );
            //Search backwards since it is most likely at the end of the event log
            for (int i = EventLogs.Count - 1; i >= 0; i--)
            {
                //We only care if it is a timed event
                if (EventLogs[i].Timed)
                {
                    // Only the most recent timed event with this name is ended; if none matches,
                    // nothing changes. eventName must not be null.
                    if (eventName.Equals(EventLogs[i].Name))
                    {
                        Logger.Log("I ended an event timer.");
                        EventLogs[i].EndTime = DateTime.Now;
                        // Union keeps the existing tags first and drops duplicate parameters;
                        // neither the existing Tags nor parameters may be null.
                        EventLogs[i].Tags = new List<EventParameter>(EventLogs[i].Tags.Union(parameters));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Increments the error count and adds the new error to our error logs
        /// </summary>
        /// <param name="newError">Error to add to our errors</param>
        public void LogError(ErrorRecord newError)
        {
            NumErrors++;
            Logger.Log("AddError "+newError.Message+ " #"+NumErrors);

            ErrorLogs.Add(newError);

            // Only the latest 10 error records are kept while NumErrors counts every error, so
            // after 12 errors NumErrors is 12 and the log holds 10.
            if (ErrorLogs.Count > MaxErrorLogEntries)
            {
                Logger.Log("Removing error due to too many accumulated: " + ErrorLogs[0].Message);
                ErrorLogs.RemoveAt(0);
            }
        }

        /// <summary>
        /// Sets our Birthdate based on the age
        /// </summary>
        /// <param name="age">age to put in the server call</param>
        public void SetUserAge( int age)
        {
            DateTime presentTime = DateTime.Now;
            DateTime birthdate = presentTime.AddYears(age * -1);
            // The day is forced to 1 and the time to midnight, so the birthdate is only precise to
            // the month and year of now minus the age.
            UserBirthdate = new DateTime(birthdate.Year, birthdate.Month, 1);
            Logger.Log("Age Year: " + UserBirthdate.ToString());
        }

    }
}
