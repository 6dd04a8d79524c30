using System;
using System.Runtime.InteropServices;
using WinRTBridge;

namespace Tests
{
    /// <summary>Calls entry points as the engine does: instance and arguments as GC handles in 8-byte slots.</summary>
    public static unsafe class Bridge
    {
        public delegate long Entry(long instance, long* args);

        public static object Call(Entry entry, object instance, params long[] slots)
        {
            fixed (long* args = slots.Length == 0 ? new long[1] : slots)
            {
                long result = entry(GCHandledObjects.ObjectToGCHandle(instance), args);
                return result == -1 ? null : GCHandledObjects.GCHandleToObject(result);
            }
        }

        public static long H(object value)
        {
            return GCHandledObjects.ObjectToGCHandle(value);
        }

        /// <summary>A UTF-16 string in native memory, as the engine passes strings.</summary>
        public static long Str(string value)
        {
            return Marshal.StringToHGlobalUni(value).ToInt64();
        }
    }
}
