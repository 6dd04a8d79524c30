// Stand-in for the Unity engine's WinRTBridge: the engine hands objects to plug-in entry points as
// GC handles packed into a long. Handles made here are real GCHandles; handle 0 is null.
using System;
using System.Runtime.InteropServices;

namespace WinRTBridge
{
    public static class GCHandledObjects
    {
        public static long ObjectToGCHandle(object value)
        {
            if (value == null)
            {
                return 0;
            }
            return GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToInt64();
        }

        public static object GCHandleToObject(long handle)
        {
            if (handle == 0)
            {
                return null;
            }
            return GCHandle.FromIntPtr(new IntPtr(handle)).Target;
        }

        public static object GCHandleToPinnedArrayObject(long handle)
        {
            return GCHandleToObject(handle);
        }
    }
}
