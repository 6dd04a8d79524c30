/*
 * Writes values to a stream in big-endian byte order. Each numeric overload takes the platform
 * bytes from BitConverter and reverses them on little-endian machines. Strings go out as a 16-bit
 * length prefix followed by their UTF-8 bytes, and times go out as milliseconds since the Unix
 * epoch. Records and lists of ISessionListener pass this writer back to each element's WriteTo, so
 * nested objects are written to the same stream in call order. The static FromAbi methods get the
 * instance from a handle, read one argument through the args pointer and forward it to the
 * matching method.
 */
namespace Analytics {
    using System;
    using System.IO;
    using System.Text;
    using System.Collections.Generic;
    
    
    internal class IDataWriter {
        
        /// <summary>
        /// Created by the Stream constructor; Close closes the stream through it.
        /// </summary>
        private BinaryWriter writer;

        public IDataWriter(Stream stream) {
            this.writer = new BinaryWriter(stream);
        }

        /// <summary>
        /// Leaves writer unset, so only the Stream constructor gives an instance that can write.
        /// </summary>
        protected internal IDataWriter(nuint dummy) {
        }

        public void Close() {
            writer.Close();
        }

        /// <summary>
        /// A single byte has no order to fix, so it is written unchanged.
        /// </summary>
        public void Write(sbyte value) {
            writer.Write(value);
        }

        public void Write(bool value) {
            // BitConverter gives one byte for a bool, so the reversal changes nothing and true is
            // written as 1.
            writer.Write(ReverseIfLittleEndian(BitConverter.GetBytes(value), BitConverter.IsLittleEndian));
        }

        public void Write(ushort value) {
            writer.Write(ReverseIfLittleEndian(BitConverter.GetBytes(value), BitConverter.IsLittleEndian));
        }

        public void Write(int value) {
            writer.Write(ReverseIfLittleEndian(BitConverter.GetBytes(value), BitConverter.IsLittleEndian));
        }

        public void Write(float value) {
            writer.Write(ReverseIfLittleEndian(BitConverter.GetBytes(value), BitConverter.IsLittleEndian));
        }

        public void Write(long value) {
            writer.Write(ReverseIfLittleEndian(BitConverter.GetBytes(value), BitConverter.IsLittleEndian));
        }

        public void Write(double value) {
            writer.Write(ReverseIfLittleEndian(BitConverter.GetBytes(value), BitConverter.IsLittleEndian));
        }

        public void Write(string value) {
            UTF8Encoding encoding = new UTF8Encoding();
            // Null is written as length 0, the same as an empty string, so a reader sees both as
            // empty.
            if (value == null) {
                Write((ushort)0);
                return;
            }
            byte[] bytes = encoding.GetBytes(value);
            // The prefix counts encoded bytes, not characters; "é" encodes to two bytes, so the
            // prefix is 2.
            Write((ushort)bytes.Length);
            writer.Write(bytes);
        }

        public void WriteDateTime(DateTime value) {
            // For example, 1970-01-01 00:00:01 UTC minus the epoch gives 1000 milliseconds.
            DateTime utcTime = value.ToUniversalTime();
            DateTime epoch = new DateTime(1970, 1, 1);
            TimeSpan epochTime = utcTime.Subtract(epoch);
            long javaTimeStamp = (long)epochTime.TotalMilliseconds;
            Write(javaTimeStamp);
        }

        public void WriteRecord<TListener>(TListener value) where TListener : ISessionListener {
            // A presence flag comes before the record; for null, only a false byte is written.
            Write(value != null);
            if (value != null) {
                value.WriteTo(this);
            }
        }

        public void WriteList<TListener>(List<TListener> value) where TListener : ISessionListener {
            // The count is written before the elements and no per-element flag follows, so every
            // element must be non-null.
            Write((ushort)value.Count);
            foreach (TListener el in value) {
                el.WriteTo(this);
            }
        }

        private byte[] ReverseIfLittleEndian(byte[] data, bool isLittleEndian) {
            if (isLittleEndian) {
                // Array.Reverse works in place, which is fine here because the array is freshly
                // made by BitConverter.
                Array.Reverse(data);
            }
            return data;
        }

        public static unsafe long WriteBoolFromAbi(long instance, long* args) {
            ((global::Analytics.IDataWriter)(WinRTBridge.GCHandledObjects.GCHandleToObject(instance))).Write(*(sbyte*)args != 0);
            return -1;
        }
      
        public static unsafe long WriteDoubleFromAbi(long instance, long* args) {
            ((global::Analytics.IDataWriter)(WinRTBridge.GCHandledObjects.GCHandleToObject(instance))).Write(*(double*)args);
            return -1;
        }
      
        public static unsafe long WriteIntFromAbi(long instance, long* args) {
            ((global::Analytics.IDataWriter)(WinRTBridge.GCHandledObjects.GCHandleToObject(instance))).Write(*(int*)args);
            return -1;
        }
      
        public static unsafe long WriteFloatFromAbi(long instance, long* args) {
            ((global::Analytics.IDataWriter)(WinRTBridge.GCHandledObjects.GCHandleToObject(instance))).Write(*(float*)args);
            return -1;
        }
      
        public static unsafe long WriteStringFromAbi(long instance, long* args) {
            ((global::Analytics.IDataWriter)(WinRTBridge.GCHandledObjects.GCHandleToObject(instance))).Write(global::System.Runtime.InteropServices.Marshal.PtrToStringUni((global::System.IntPtr)(*args)));
            return -1;
        }
      
        public static unsafe long CloseFromAbi(long instance, long* args) {
            ((global::Analytics.IDataWriter)(WinRTBridge.GCHandledObjects.GCHandleToObject(instance))).Close();
            return -1;
        }
      
        public static unsafe long WriteDateTimeFromAbi(long instance, long* args) {
            ((global::Analytics.IDataWriter)(WinRTBridge.GCHandledObjects.GCHandleToObject(instance))).WriteDateTime(*(global::System.DateTime*)(*args));
            return -1;
        }
    }
}
