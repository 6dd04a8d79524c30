/*
 * Reads a big-endian binary stream one value at a time. Multi-byte numbers have their bytes
 * reversed on little-endian hosts before BitConverter decodes them. Strings and timestamps are
 * built on these primitive reads. The record methods create objects and pass this same reader to
 * their LoadFrom, so each object reads the bytes that follow. Every read advances one shared
 * BinaryReader cursor, so calls must follow the exact order in which the data was written. The
 * static Native methods get a reader from a GC handle, do one read and return the result as a new
 * handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Analytics
{
    internal class BinarySessionReader
    {
        /// <summary>
        /// The single cursor shared by every Read method; each call moves it forward by the bytes
        /// it consumes.
        /// </summary>
        private BinaryReader _reader;

        public BinarySessionReader(Stream ms)
        {
            _reader = new BinaryReader(ms);
        }

        public sbyte ReadSignedByte()
        {
            // A single byte needs no byte-order handling; like the other primitive reads, the
            // value and its type are logged at Verbose level.
            var val = _reader.ReadSByte();
            Logger.Log(Logger.LogLevel.Verbose, (int)val + StringTable.Get(2480) + val.GetType() + StringTable.Get(2483));
            return val;
        }

        public bool ReadBool()
        {
            // Any nonzero byte decodes as true and only zero as false.
            var val = BitConverter.ToBoolean(_reader.ReadBytes(1), 0);
            Logger.Log(Logger.LogLevel.Verbose, val + StringTable.Get(2480) + val.GetType() + StringTable.Get(2483));
            return val;
        }

        public ushort ReadUInt16()
        {
            // Reversing on little-endian hosts reads the stream as big-endian: bytes 01 02 give
            // 258. If the stream runs out, ReadBytes returns fewer bytes and BitConverter throws
            // ArgumentException instead of EndOfStreamException.
            var val = BitConverter.ToUInt16(EndianSwap(_reader.ReadBytes(2), BitConverter.IsLittleEndian), 0);
            Logger.Log(Logger.LogLevel.Verbose, val + StringTable.Get(2480) + val.GetType() + StringTable.Get(2483));
            return val;
        }

        public int ReadInt32()
        {
            var val = BitConverter.ToInt32(EndianSwap(_reader.ReadBytes(4), BitConverter.IsLittleEndian), 0);
            Logger.Log(Logger.LogLevel.Verbose, val + StringTable.Get(2480) + val.GetType() + StringTable.Get(2483));
            return val;
        }

        public float ReadFloat()
        {
            var val = BitConverter.ToSingle(EndianSwap(_reader.ReadBytes(4), BitConverter.IsLittleEndian), 0);
            Logger.Log(Logger.LogLevel.Verbose, val + StringTable.Get(2480) + val.GetType() + StringTable.Get(2483));
            return val;
        }

        public long ReadInt64()
        {
            var val = BitConverter.ToInt64(EndianSwap(_reader.ReadBytes(8), BitConverter.IsLittleEndian), 0);
            Logger.Log(Logger.LogLevel.Verbose, val + StringTable.Get(2480) + val.GetType() + StringTable.Get(2483));
            return val;
        }

        public double ReadDouble()
        {
            var val = BitConverter.ToDouble(EndianSwap(_reader.ReadBytes(8), BitConverter.IsLittleEndian), 0);
            Logger.Log(Logger.LogLevel.Verbose, val + StringTable.Get(2480) + val.GetType() + StringTable.Get(2483));
            return val;
        }

        public string ReadString()
        {
            string val = null;

            var encoding = new UTF8Encoding();
            // The byte count comes first as a big-endian UInt16, so a string holds at most 65535
            // UTF-8 bytes.
            var length = ReadUInt16();
            // A zero length returns null, not an empty string, and reads no further bytes.
            if (length > 0)
            {
                val = new string(encoding.GetChars(_reader.ReadBytes(length)));
            }
            Logger.Log(Logger.LogLevel.Verbose, val + StringTable.Get(2486));

            return val;
        }

        public DateTime ReadTimestamp()
        {
            // The value is a count of milliseconds since 1970-01-01; for example, 86400000 gives
            // 1970-01-02 00:00.
            var msec = ReadInt64();

            var origin = new DateTime(1970, 1, 1);
            var utcTime = origin.Add(TimeSpan.FromMilliseconds(msec));
            // The origin has Unspecified kind, which ToLocalTime treats as UTC, so the result is
            // that UTC instant shifted to the host's time zone.
            var localTime = utcTime.ToLocalTime();
            return localTime;
        }

        public T ReadRecord<T>() where T : ISessionListener
        {
            // A presence flag comes first; false returns default(T), which is null for reference
            // types, and reads nothing more.
            var val = ReadBool();
            if (val)
            {
                // T needs a public parameterless constructor; LoadFrom then continues from the
                // current stream position.
                T obj = Activator.CreateInstance<T>();
                obj.LoadFrom(this);
                return obj;
            }
            return default(T);
        }

        public List<T> ReadRecordList<T>() where T : ISessionListener
        {
            var list = new List<T>();

            // There is no presence flag here; a zero count gives an empty list, never null.
            var count = ReadUInt16();

            for (var i = 0; i < count; i++)
            {
                T obj = Activator.CreateInstance<T>();
                obj.LoadFrom(this);
                list.Add(obj);
            }

            return list;
        }

        public List<T> ReadRecordListSince<T>(DateTime sessionStartTime) where T : ITimedRecord
        {
            var list = new List<T>();
            var count = ReadUInt16();

            for (var i = 0; i < count; i++)
            {
                T obj = Activator.CreateInstance<T>();
                // This is set before LoadFrom so the loading code can already use the session
                // start.
                obj.SessionStartTime = sessionStartTime;
                obj.LoadFrom(this);
                list.Add(obj);
            }
            return list;
        }

        private byte[] EndianSwap(byte[] src, bool swapEndian)
        {
            // The array is reversed in place and the same array is returned.
            if (swapEndian)
            {
                Array.Reverse(src);
            }

            return src;
        }

        protected internal BinarySessionReader(nuint dummy) { }

        public static unsafe long ReadBoolNative(long instance, long* args)
        {
            // The handle must resolve to a BinarySessionReader, or the cast throws
            // InvalidCastException; the other Native readers follow the same pattern.
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(((BinarySessionReader)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).ReadBool());
        }

        public static unsafe long ReadTimestampNative(long instance, long* args)
        {
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(((BinarySessionReader)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).ReadTimestamp());
        }

        public static unsafe long ReadInt32Native(long instance, long* args)
        {
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(((BinarySessionReader)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).ReadInt32());
        }

        public static unsafe long ReadStringNative(long instance, long* args)
        {
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(((BinarySessionReader)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).ReadString());
        }

        public static unsafe long ReadFloatNative(long instance, long* args)
        {
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(((BinarySessionReader)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).ReadFloat());
        }
    }

}
