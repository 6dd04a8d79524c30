/*
 * Holds one named event with up to ten parameters and a start and end time, and stores it in a
 * binary session stream with times kept relative to a session start. WriteTo writes the name, the
 * tag list, the start's millisecond offset from SessionStartTime and then the duration. LoadFrom
 * reads these back in that order and rebuilds both times from SessionStartTime, so that property
 * must already hold the same session start before loading. The static methods at the end reach an
 * instance through an object handle and read their arguments through a pointer.
 */
using System;
using System.Collections.Generic;

namespace Analytics
{
    internal class ITimedRecord : ISessionListener
    {
        private const int MaxNameLength = 255;
        private const int MaxTagCount = 10;
        private string name;
        private List<EventParameter> tags;
        private DateTime sessionStartTime;
        private DateTime startTime;
        private DateTime endTime;
        private bool timed;

        public ITimedRecord()
            : this(string.Empty, false, new List<EventParameter>())
        {
        }

        /// <summary>
        /// A record that is not timed gets EndTime equal to StartTime, so its duration is 0 at
        /// once. A timed record gets EndTime = MinValue, which is never after StartTime, so its
        /// duration also reads 0 until EndTime is set.
        /// </summary>
        public ITimedRecord(string name, bool timed, List<EventParameter> tags)
        {
            SessionStartTime = DateTime.MinValue;
            StartTime = DateTime.Now;
            EndTime = !timed ? StartTime : DateTime.MinValue;
            Name = name;
            Timed = timed;

            // The Tags setter turns a null list into an empty one.
            Tags = tags;
        }

        public DateTime SessionStartTime
        {
            get { return this.sessionStartTime; }
            set { this.sessionStartTime = value; }
        }

        public DateTime StartTime
        {
            get { return this.startTime; }
            set { this.startTime = value; }
        }

        public DateTime EndTime
        {
            get { return this.endTime; }
            set { this.endTime = value; }
        }

        public string Name
        {
            get { return this.name; }
            // Over-long names are cut to their first 255 characters; a null name is stored as
            // null.
            set { this.name = (((value != null) && (value.Length > MaxNameLength)) ? value.Substring(0, MaxNameLength) : value); }
        }

        public bool Timed
        {
            get { return this.timed; }
            set { this.timed = value; }
        }

        public long DurationMilliseconds
        {
            // The duration is clamped to 0 when EndTime is not after StartTime. The cast truncates
            // the fractional part, so 1.9 ms gives 1.
            get { return ((this.EndTime > this.StartTime) ? ((long)this.EndTime.Subtract(this.StartTime).TotalMilliseconds) : 0); }
        }

        public List<EventParameter> Tags
        {
            get { return this.tags; }
            set
            {
                // The given list is stored as is, not copied, so the trimming below also shortens
                // the caller's list.
                this.tags = (value ?? new List<EventParameter>());

                // Only the first 10 parameters are kept; for example, a list of 13 has its last 3
                // removed.
                if (this.tags.Count > MaxTagCount)
                {
                    this.tags.RemoveRange(MaxTagCount, (this.tags.Count - MaxTagCount));
                }
            }
        }

        public void LoadFrom(BinarySessionReader reader)
        {
            // The read order must match WriteTo exactly: name, tags, start offset, then
            // duration.
            Name = reader.ReadString();
            Tags = reader.ReadRecordList<EventParameter>();

            // Session start 10:00:00 plus a stored offset of 1500 gives a start of 10:00:01.5. The
            // sum is done in UTC and then turned back into local time.
            this.StartTime = this.SessionStartTime.ToUniversalTime()
                .Add(TimeSpan.FromMilliseconds(reader.ReadInt64()))
                .ToLocalTime();

            // The second value is the duration, so the end is rebuilt from the start: a 10:00:01.5
            // start and 2250 ms give 10:00:03.75.
            this.EndTime = this.StartTime.ToUniversalTime().Add(TimeSpan.FromMilliseconds(reader.ReadInt64())).ToLocalTime();
        }

        public void WriteTo(IDataWriter writer)
        {
            writer.Write(Name);
            writer.WriteList<EventParameter>(Tags);

            // Both times are put into UTC before subtracting so the offset is measured on one
            // clock; for example, a session start of 10:00:00 and a start of 10:00:01 give 1000.
            TimeSpan offset = this.StartTime.ToUniversalTime().Subtract(this.SessionStartTime.ToUniversalTime());
            writer.Write((long)offset.TotalMilliseconds);

            // Example: a start of 10:00:01 and an end of 10:00:03.25 write 2250; an unfinished timed
            // event writes 0.
            writer.Write(DurationMilliseconds);
        }

        /// <summary>
        /// Builds an instance without running the other constructors, so all fields keep their
        /// default values.
        /// </summary>
        protected internal ITimedRecord (nuint dummy) {}
        /// <summary>
        /// Each proxy turns the instance handle back into the object through GCHandledObjects,
        /// reads its argument from args, and returns -1 when it has no value to give back.
        /// </summary>
        public unsafe static long ProxyWriteTo (long instance, long* args) { ((global::Analytics.ITimedRecord)global::WinRTBridge.GCHandledObjects.GCHandleToObject (instance)).WriteTo ((global::Analytics.IDataWriter)global::WinRTBridge.GCHandledObjects.GCHandleToObject (*args)); return -1; }
        public unsafe static long ProxyLoadFrom (long instance, long* args) { ((global::Analytics.ITimedRecord)global::WinRTBridge.GCHandledObjects.GCHandleToObject (instance)).LoadFrom ((global::Analytics.BinarySessionReader)global::WinRTBridge.GCHandledObjects.GCHandleToObject (*args)); return -1; }
        /// <summary>
        /// Each getter returns the property value wrapped in a new object handle rather than the
        /// value itself.
        /// </summary>
        public unsafe static long GetName (long instance, long* args) { return global::WinRTBridge.GCHandledObjects.ObjectToGCHandle (((global::Analytics.ITimedRecord)global::WinRTBridge.GCHandledObjects.GCHandleToObject (instance)).Name); }
        public unsafe static long GetTags (long instance, long* args) { return global::WinRTBridge.GCHandledObjects.ObjectToGCHandle (((global::Analytics.ITimedRecord)global::WinRTBridge.GCHandledObjects.GCHandleToObject (instance)).Tags); }
        public unsafe static long GetEndTime (long instance, long* args) { return global::WinRTBridge.GCHandledObjects.ObjectToGCHandle (((global::Analytics.ITimedRecord)global::WinRTBridge.GCHandledObjects.GCHandleToObject (instance)).EndTime); }
        public unsafe static long GetSessionStartTime (long instance, long* args) { return global::WinRTBridge.GCHandledObjects.ObjectToGCHandle (((global::Analytics.ITimedRecord)global::WinRTBridge.GCHandledObjects.GCHandleToObject (instance)).SessionStartTime); }
        public unsafe static long GetStartTime (long instance, long* args) { return global::WinRTBridge.GCHandledObjects.ObjectToGCHandle (((global::Analytics.ITimedRecord)global::WinRTBridge.GCHandledObjects.GCHandleToObject (instance)).StartTime); }
        public unsafe static long GetTimed (long instance, long* args) { return global::WinRTBridge.GCHandledObjects.ObjectToGCHandle (((global::Analytics.ITimedRecord)global::WinRTBridge.GCHandledObjects.GCHandleToObject (instance)).Timed); }
        /// <summary>
        /// The name arrives as a pointer to a UTF-16 string and still passes through the Name
        /// setter, so the 255-character cap applies.
        /// </summary>
        public unsafe static long SetName (long instance, long* args) { ((global::Analytics.ITimedRecord)global::WinRTBridge.GCHandledObjects.GCHandleToObject (instance)).Name = global::System.Runtime.InteropServices.Marshal.PtrToStringUni (*((System.IntPtr*)args)); return -1; }
        public unsafe static long SetTags (long instance, long* args) { ((global::Analytics.ITimedRecord)global::WinRTBridge.GCHandledObjects.GCHandleToObject (instance)).Tags = (global::System.Collections.Generic.List<global::Analytics.EventParameter>)global::WinRTBridge.GCHandledObjects.GCHandleToObject (*args); return -1; }
        /// <summary>
        /// For DateTime setters, args holds a pointer to the DateTime, which is dereferenced and
        /// copied in.
        /// </summary>
        public unsafe static long SetEndTime (long instance, long* args) { ((global::Analytics.ITimedRecord)global::WinRTBridge.GCHandledObjects.GCHandleToObject (instance)).EndTime = *(global::System.DateTime*)(*((System.IntPtr*)args)); return -1; }
        public unsafe static long SetSessionStartTime (long instance, long* args) { ((global::Analytics.ITimedRecord)global::WinRTBridge.GCHandledObjects.GCHandleToObject (instance)).SessionStartTime = *(global::System.DateTime*)(*((System.IntPtr*)args)); return -1; }
        public unsafe static long SetStartTime (long instance, long* args) { ((global::Analytics.ITimedRecord)global::WinRTBridge.GCHandledObjects.GCHandleToObject (instance)).StartTime = *(global::System.DateTime*)(*((System.IntPtr*)args)); return -1; }
        /// <summary>
        /// Here the bool is read directly from the args slot, not through a further pointer.
        /// </summary>
        public unsafe static long SetTimed (long instance, long* args) { ((global::Analytics.ITimedRecord)global::WinRTBridge.GCHandledObjects.GCHandleToObject (instance)).Timed = *((bool*)args); return -1; }
    }
}
