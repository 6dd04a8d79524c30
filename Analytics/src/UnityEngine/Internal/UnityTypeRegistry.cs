/*
 * Maps integer ids to GC handles for the factory classes in UnityEngine.Internal.Types, returned
 * as IntPtr values. Each id from 1093 through 1123 names exactly one class, and each class in that
 * namespace has exactly one id. Every known id allocates a new factory object and a new handle on
 * each call, so repeated lookups of the same id give distinct objects. Any other id allocates
 * nothing and returns IntPtr.Zero, which a caller can test to tell unknown ids from known ones.
 */
namespace UnityEngine.Internal
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Returns the correct type instance for the proxy.
    /// </summary>
    public static class UnityTypeRegistry
    {
        /// <summary>
        /// The result is either IntPtr.Zero or a pointer from GCHandle.ToIntPtr; a caller turns it
        /// back into the factory object with GCHandle.FromIntPtr and its Target.
        /// </summary>
        public static IntPtr GetUnityType(int id)
        {
            switch (id)
            {
                // Any id outside 1093 through 1123, for example 1092 or 1124, lands here and
                // yields IntPtr.Zero without creating any object.
                default:
                    return System.IntPtr.Zero;
                case 1093:
                    {
                        // Example: GetUnityType(1093) creates an ObjectType, a class with no
                        // members of its own, and returns a handle to it.
                        var obj = new UnityEngine.Internal.Types.ObjectType();
					    // GCHandle.Alloc with no type argument makes a normal handle, which keeps
					    // the object reachable for the garbage collector until the handle is
					    // freed; the returned IntPtr is that handle, not the object's address, so
					    // the holder of the pointer owns the handle and is the one who has to free
					    // it.
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1094:
                    {
                        var obj = new UnityEngine.Internal.Types.BooleanType();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1095:
                    {
                        var obj = new UnityEngine.Internal.Types.NetworkStatusFactory();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1096:
                    {
                        var obj = new UnityEngine.Internal.Types.SessionManagerFactory();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1097:
                    {
                        var obj = new UnityEngine.Internal.Types.SessionTrackerFactory();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1098:
                    {
                        var obj = new UnityEngine.Internal.Types.LoggerFactory();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1099:
                    {
                        var obj = new UnityEngine.Internal.Types.EventCountFactory();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1100:
                    {
                        var obj = new UnityEngine.Internal.Types.ReportPayloadFactory();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1101:
                    {
                        var obj = new UnityEngine.Internal.Types.ErrorRecordFactory();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1102:
                    {
                        var obj = new UnityEngine.Internal.Types.SessionFactory();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1103:
                    {
                        var obj = new UnityEngine.Internal.Types.StringTableFactory();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1104:
                    {
                        var obj = new UnityEngine.Internal.Types.ITimedRecordFactory();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1105:
                    {
                        var obj = new UnityEngine.Internal.Types.AppInfoFactory();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1106:
                    {
                        var obj = new UnityEngine.Internal.Types.GeoPositionFactory();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1107:
                    {
                        // The handle here is non-zero, but the ProxyFactory13 it refers to returns
                        // null from CreateInstance, so a non-zero result does not mean
                        // CreateInstance will yield an object.
                        var obj = new UnityEngine.Internal.Types.ProxyFactory13();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1108:
                    {
                        var obj = new UnityEngine.Internal.Types.SettingsStoreFactory();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1109:
                    {
                        var obj = new UnityEngine.Internal.Types.QuaternionType();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1110:
                    {
                        var obj = new UnityEngine.Internal.Types.EventParameterFactory();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1111:
                    {
                        // ProxyFactory16 does its work through static methods that take GC
                        // handles, so the instance behind this handle mainly identifies the class.
                        var obj = new UnityEngine.Internal.Types.ProxyFactory16();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1112:
                    {
                        var obj = new UnityEngine.Internal.Types.BinarySessionReaderFactory();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1113:
                    {
                        var obj = new UnityEngine.Internal.Types.ExtendedPropertyAccessFactory();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1114:
                    {
                        var obj = new UnityEngine.Internal.Types.NameValuePairFactory();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1115:
                    {
                        var obj = new UnityEngine.Internal.Types.IDataWriterFactory();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1116:
                    {
                        var obj = new UnityEngine.Internal.Types.ReportUploaderFactory();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1117:
                    {
                        var obj = new UnityEngine.Internal.Types.HttpUploaderFactory();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1118:
                    {
                        var obj = new UnityEngine.Internal.Types.IsolatedStorageHelperFactory();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1119:
                    {
                        // Like 1107, this id yields a live handle to a factory whose
                        // CreateInstance returns null.
                        var obj = new UnityEngine.Internal.Types.ProxyFactory24();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1120:
                    {
                        var obj = new UnityEngine.Internal.Types.SessionSettingsFactory();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1121:
                    {
                        // The factory behind this id builds ZalsaNo.Api, the only type outside the
                        // Analytics set besides ZalsaNo.Models.Parameter at id 1123.
                        var obj = new UnityEngine.Internal.Types.ApiInstanceFactory();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1122:
                    {
                        var obj = new UnityEngine.Internal.Types.AdType();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
                case 1123:
                    {
                        // 1123 is the highest id handled; the ids run without gaps from 1093, so
                        // adding a factory at 1124 also needs a new case here, or the default
                        // branch returns IntPtr.Zero for it.
                        var obj = new UnityEngine.Internal.Types.ParameterInstanceFactory();
					    return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
                    }
            }
        }
    }
}
