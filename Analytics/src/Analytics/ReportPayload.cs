/*
 * Holds one analytics report: a fixed header of constant codes, then a capture time, key, app
 * version, a device-derived id, two reference times, a property list and a session list. The data
 * constructor builds a report from live state. The parameterless constructor followed by LoadFrom
 * rebuilds a report from a binary stream written by WriteTo, so those two methods must agree field
 * for field. The Export methods give outside callers access through GC handles. Each one resolves
 * the instance handle, then reads or writes one member or runs one method, and returns either a
 * new handle or -1 when there is no value.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;

namespace Analytics
{
	class ReportPayload : ISessionListener
	{
		/// <summary>
		/// These header constants are emitted by WriteTo through the properties below, and LoadFrom
		/// only reads past them, so changing a value changes every newly written report but not how
		/// stored reports are read.
		/// </summary>
		private const int PlatformIdValue = 15;

		private const int ReportTypeValue = 0;

		private const long ReservedValue = 0L;

		private const ushort ErrorCodeValue = 0;

		private const ushort PlatformCodeValue = 15;

		private const int ResultCodeValue = 0;

		private const int MessageKindValue = 9;

		/// <summary>
		/// The int constants 15, 0 and 9 fit in a ushort, so these getters convert them without
		/// loss, and WriteTo's overload choice follows the ushort property type rather than the
		/// constant's type.
		/// </summary>
		public ushort PlatformId
		{
			get
			{
				return PlatformIdValue;
			}
		}

		public ushort ReportType
		{
			get
			{
				return ReportTypeValue;
			}
		}

		public long Reserved
		{
			get
			{
				return ReservedValue;
			}
		}

		public ushort ErrorCode
		{
			get
			{
				return ErrorCodeValue;
			}
		}

		public ushort MessageKind
		{
			get
			{
				return MessageKindValue;
			}
		}

		public ushort PlatformCode
		{
			get
			{
				return PlatformCodeValue;
			}
		}

		private DateTime timeStamp;

		public DateTime TimeStamp
		{
			get
			{
				return this.timeStamp;
			}
			private set
			{
				this.timeStamp = value;
			}
		}

		private string apiKey;

		public string APIKey
		{
			get
			{
				return this.apiKey;
			}
			private set
			{
				this.apiKey = value;
			}
		}

		private string appVersion;

		public string AppVersion
		{
			get
			{
				return this.appVersion;
			}
			private set
			{
				this.appVersion = value;
			}
		}

		public ushort ResultCode
		{
			get
			{
				return ResultCodeValue;
			}
		}

		private string flurryId;

		public string FlurryID
		{
			get
			{
				return this.flurryId;
			}
			private set
			{
				this.flurryId = value;
			}
		}

		private DateTime initialTimeStamp;

		public DateTime InitialTimeStamp
		{
			get
			{
				return this.initialTimeStamp;
			}
			private set
			{
				this.initialTimeStamp = value;
			}
		}

		private DateTime sessionTimeStamp;

		public DateTime SessionTimeStamp
		{
			get
			{
				return this.sessionTimeStamp;
			}
			private set
			{
				this.sessionTimeStamp = value;
			}
		}

		/// <summary>
		/// This is null only after the handle-based constructor or when the data constructor is
		/// given null; the parameterless constructor starts it empty.
		/// </summary>
		private List<NameValuePair> properties;

		public List<NameValuePair> Properties
		{
			get
			{
				return this.properties;
			}
			private set
			{
				this.properties = value;
			}
		}

		private List<Session> sessions;

		public List<Session> Sessions
		{
			get
			{
				return this.sessions;
			}
			private set
			{
				this.sessions = value;
			}
		}

		/// <summary>
		/// Starts with empty lists rather than null so the instance can be used before LoadFrom
		/// replaces them.
		/// </summary>
		public ReportPayload()
		{
			Logger.Log(StringTable.Get(1243));
			this.Properties = new List<NameValuePair>();
			this.Sessions = new List<Session>();
		}

		public ReportPayload(string apiKey, string appVersion, DateTime timeStamp, List<NameValuePair> properties, List<Session> sessions)
		{
			Logger.Log(StringTable.Get(1304));
			// TimeStamp comes from the clock at construction, not from the timeStamp argument,
			// which serves only as the fallback for SessionTimeStamp.
			this.TimeStamp = DateTime.Now;
			this.APIKey = apiKey;
			this.AppVersion = appVersion;
			this.FlurryID = CreateFlurryId();
			this.InitialTimeStamp = SessionSettings.InitialTimeStamp;
			DateTime sessionStart;
			// The last session's start is used: with three sessions, sessions[2].StartTime becomes
			// SessionTimeStamp, while null or empty sessions fall back to the timeStamp argument.
			if (sessions != null && sessions.Count > 0)
			{
				sessionStart = sessions[sessions.Count - 1].StartTime;
			}
			else
			{
				sessionStart = timeStamp;
			}
			this.SessionTimeStamp = sessionStart;
			// Both lists are kept by reference, so later changes by the caller show up in what
			// WriteTo writes.
			this.Properties = properties;
			this.Sessions = sessions;
			// MinValue means SessionSettings holds no initial time, so the report uses its own
			// session time instead; this check must come after SessionTimeStamp is set.
			if (this.InitialTimeStamp == DateTime.MinValue)
			{
				this.InitialTimeStamp = this.SessionTimeStamp;
			}
		}

		/// <summary>
		/// Reads fields in exactly the order WriteTo writes them. The constant header
		/// fields are consumed only to keep the stream aligned, and their values are not kept.
		/// </summary>
		public void LoadFrom(BinarySessionReader reader)
		{
			Logger.Log(StringTable.Get(974));
			// These locals only advance the reader past the header; the second ushort, the report
			// type, is discarded without being stored.
			ushort platformId = reader.ReadUInt16();
			reader.ReadUInt16();
			long reserved = reader.ReadInt64();
			ushort errorCode = reader.ReadUInt16();
			ushort messageKind = reader.ReadUInt16();
			ushort platformCode = reader.ReadUInt16();
			this.TimeStamp = reader.ReadTimestamp();
			this.APIKey = reader.ReadString();
			this.AppVersion = reader.ReadString();
			ushort resultCode = reader.ReadUInt16();
			this.FlurryID = reader.ReadString();
			this.InitialTimeStamp = reader.ReadTimestamp();
			this.SessionTimeStamp = reader.ReadTimestamp();
			// Both lists are replaced outright, so anything added after the parameterless
			// constructor is lost.
			this.Properties = reader.ReadRecordList<NameValuePair>();
			this.Sessions = reader.ReadRecordList<Session>();
			Logger.Log(StringTable.Get(1025));
		}

		/// <summary>
		/// Field order and widths must stay in step with LoadFrom: four ushorts and a long in
		/// the header, then time, key, version, result code, id, two times and two lists.
		/// </summary>
		public void WriteTo(IDataWriter writer)
		{
			Logger.Log(StringTable.Get(1072));
			writer.Write(this.PlatformId);
			writer.Write(this.ReportType);
			writer.Write(this.Reserved);
			writer.Write(this.ErrorCode);
			writer.Write(this.MessageKind);
			writer.Write(this.PlatformCode);
			writer.WriteDateTime(this.TimeStamp);
			writer.Write(this.APIKey);
			writer.Write(this.AppVersion);
			writer.Write(this.ResultCode);
			writer.Write(this.FlurryID);
			writer.WriteDateTime(this.InitialTimeStamp);
			writer.WriteDateTime(this.SessionTimeStamp);
			writer.WriteList<NameValuePair>(this.Properties);
			writer.WriteList<Session>(this.Sessions);
			Logger.Log(StringTable.Get(1125));
		}

		/// <summary>
		/// Appends the device property's value to a fixed prefix; if the lookup fails, yields null,
		/// or has an empty value, the bare prefix is logged and returned instead.
		/// </summary>
		private static string CreateFlurryId()
		{
			string prefix = StringTable.Get(1174);
			NameValuePair deviceId;
			if (!ExtendedPropertyAccess.TryGetDeviceProperty(StringTable.Get(1181), out deviceId) || deviceId == null || string.IsNullOrEmpty(deviceId.Value))
			{
				Logger.Log(StringTable.Get(1210) + prefix);
				return prefix;
			}
			return prefix + deviceId.Value;
		}
		/// <summary>
		/// Used by the handle bridge; unlike the parameterless constructor, it logs nothing and
		/// leaves both lists null.
		/// </summary>
		protected internal ReportPayload(nuint dummy)
		{
		}
		
		/// <summary>
		/// args[0] is resolved as a handle to the writer; -1 is the result every Export call
		/// returns when it yields no value.
		/// </summary>
		public static unsafe long ExportWriteTo(long instance, long* args)
		{
			((ReportPayload)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).WriteTo((IDataWriter)WinRTBridge.GCHandledObjects.GCHandleToObject((*args)));
			return -1L;
		}
		/// <summary>
		/// Ignores the instance and builds a fresh id on each call, so the result can differ from
		/// the stored id if the device property has changed since construction or loading.
		/// </summary>
		public static unsafe long ExportGetFlurryIdHandle(long instance, long* args)
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle(ReportPayload.CreateFlurryId());
		}
		public static unsafe long ExportReadFrom(long instance, long* args)
		{
			((ReportPayload)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).LoadFrom((BinarySessionReader)WinRTBridge.GCHandledObjects.GCHandleToObject((*args)));
			return -1L;
		}
		public static unsafe long ExportGetApiKey(long instance, long* args)
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle(((ReportPayload)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).APIKey);
		}
		public static unsafe long ExportGetAppVersion(long instance, long* args)
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle(((ReportPayload)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).AppVersion);
		}
		public static unsafe long ExportGetFlurryId(long instance, long* args)
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle(((ReportPayload)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).FlurryID);
		}
		/// <summary>
		/// DateTime getters box the value, so the returned handle refers to a copy and not to the
		/// field.
		/// </summary>
		public static unsafe long ExportGetInitialTimeStamp(long instance, long* args)
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle(((ReportPayload)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).InitialTimeStamp);
		}
		public static unsafe long ExportGetProperties(long instance, long* args)
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle(((ReportPayload)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).Properties);
		}
		public static unsafe long ExportGetSessions(long instance, long* args)
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle(((ReportPayload)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).Sessions);
		}
		public static unsafe long ExportGetSessionTimeStamp(long instance, long* args)
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle(((ReportPayload)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).SessionTimeStamp);
		}
		public static unsafe long ExportGetTimeStamp(long instance, long* args)
		{
			return WinRTBridge.GCHandledObjects.ObjectToGCHandle(((ReportPayload)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).TimeStamp);
		}
		/// <summary>
		/// args[0] is read as a pointer to a null-terminated UTF-16 string and copied into a new
		/// managed string; a zero pointer yields null.
		/// </summary>
		public static unsafe long ExportSetApiKey(long instance, long* args)
		{
			((ReportPayload)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).APIKey = System.Runtime.InteropServices.Marshal.PtrToStringUni(*(System.IntPtr*)(args));
			return -1L;
		}
		public static unsafe long ExportSetAppVersion(long instance, long* args)
		{
			((ReportPayload)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).AppVersion = System.Runtime.InteropServices.Marshal.PtrToStringUni(*(System.IntPtr*)(args));
			return -1L;
		}
		public static unsafe long ExportSetFlurryId(long instance, long* args)
		{
			((ReportPayload)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).FlurryID = System.Runtime.InteropServices.Marshal.PtrToStringUni(*(System.IntPtr*)(args));
			return -1L;
		}
		/// <summary>
		/// args[0] holds a pointer to a DateTime that is copied into the field; unlike the data
		/// constructor, this setter does not replace MinValue.
		/// </summary>
		public static unsafe long ExportSetInitialTimeStamp(long instance, long* args)
		{
			((ReportPayload)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).InitialTimeStamp = *(System.DateTime*)(*(System.IntPtr*)(args));
			return -1L;
		}
		/// <summary>
		/// The list is taken by reference from the handle, and a handle to any other type fails at
		/// the cast.
		/// </summary>
		public static unsafe long ExportSetProperties(long instance, long* args)
		{
			((ReportPayload)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).Properties = (System.Collections.Generic.List<NameValuePair>)WinRTBridge.GCHandledObjects.GCHandleToObject((*args));
			return -1L;
		}
		public static unsafe long ExportSetSessions(long instance, long* args)
		{
			((ReportPayload)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).Sessions = (System.Collections.Generic.List<Session>)WinRTBridge.GCHandledObjects.GCHandleToObject((*args));
			return -1L;
		}
		public static unsafe long ExportSetSessionTimeStamp(long instance, long* args)
		{
			((ReportPayload)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).SessionTimeStamp = *(System.DateTime*)(*(System.IntPtr*)(args));
			return -1L;
		}
		public static unsafe long ExportSetTimeStamp(long instance, long* args)
		{
			((ReportPayload)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).TimeStamp = *(System.DateTime*)(*(System.IntPtr*)(args));
			return -1L;
		}
	}
}
