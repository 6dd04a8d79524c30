/*
 * Defines the factory objects that UnityTypeRegistry hands out by numeric id, with one class for
 * each id. Most classes override CreateInstance to build a single object of one named type,
 * passing UIntPtr.Zero to its constructor, so each call yields a fresh object and no native
 * address is supplied. Two factories override CreateInstance to return null. Four classes declare
 * no members and rely wholly on UnityTypeFactoryBase. ProxyFactory16 has no CreateInstance
 * override and instead offers static methods that turn GC handles back into objects and forward a
 * write or load call to a session listener.
 */
namespace UnityEngine.Internal.Types
{
    using System;
    using System.Runtime.CompilerServices;
    using WinRTBridge;
    using Analytics;
    using UnityEngine.Internal;
    /// <summary>
    /// The pattern every constructing factory follows: CreateInstance has no parameters and returns
    /// object, so a caller has to cast the result to NetworkStatus itself.
    /// </summary>
    public sealed class NetworkStatusFactory : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            // UIntPtr.Zero is the only constructor argument, so how a zero pointer is handled is
            // decided entirely by the constructor of the built type.
            return new NetworkStatus(UIntPtr.Zero);
        }
    }
    public sealed class SessionManagerFactory : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            return new SessionManager(UIntPtr.Zero);
        }
    }
    public sealed class SessionTrackerFactory : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            return new SessionTracker(UIntPtr.Zero);
        }
    }
    public sealed class LoggerFactory : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            return new Logger(UIntPtr.Zero);
        }
    }
    public sealed class EventCountFactory : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            return new EventCount(UIntPtr.Zero);
        }
    }
    public sealed class ReportPayloadFactory : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            return new ReportPayload(UIntPtr.Zero);
        }
    }
    public sealed class ErrorRecordFactory : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            return new ErrorRecord(UIntPtr.Zero);
        }
    }
    public sealed class SessionFactory : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            return new Session(UIntPtr.Zero);
        }
    }
    public sealed class StringTableFactory : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            return new StringTable(UIntPtr.Zero);
        }
    }
    /// <summary>
    /// The type is built with new like every other constructing factory here, so whatever its name
    /// suggests, it is a constructible class at this point.
    /// </summary>
    public sealed class ITimedRecordFactory : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            return new ITimedRecord(UIntPtr.Zero);
        }
    }
    public sealed class AppInfoFactory : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            return new AppInfo(UIntPtr.Zero);
        }
    }
    public sealed class GeoPositionFactory : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            return new GeoPosition(UIntPtr.Zero);
        }
    }
    /// <summary>
    /// CreateInstance returns null, so a caller that casts or dereferences the result without a
    /// null check fails here, unlike with the constructing factories.
    /// </summary>
    public sealed class ProxyFactory13 : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            return null;
        }
    }
    public sealed class SettingsStoreFactory : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            return new SettingsStore(UIntPtr.Zero);
        }
    }
    public sealed class EventParameterFactory : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            return new EventParameter(UIntPtr.Zero);
        }
    }
    /// <summary>
    /// Carries no CreateInstance override, so CreateInstance on this factory uses whatever
    /// UnityTypeFactoryBase provides, and its useful work is in the two static methods, which need
    /// no instance of this class.
    /// </summary>
    public sealed class ProxyFactory16 : UnityTypeFactoryBase
    {
        /// <summary>
        /// Passes the writer to the listener's WriteTo. Both parameters carry handles, not
        /// objects. instance refers to the listener, and args must point to at least one long, of
        /// which only the first is read, as the writer's handle. The memory behind args has to stay
        /// valid for the whole call.
        /// </summary>
        public static unsafe long InvokeFirst(long instance, long* args)
        {
            // A direct cast, so a handle that refers to an object not implementing
            // ISessionListener throws InvalidCastException before args is ever read.
            var listener = (ISessionListener)GCHandledObjects.GCHandleToObject(instance);
            // args is dereferenced once, reading only element zero; any later elements are
            // ignored.
            var writer = (IDataWriter)GCHandledObjects.GCHandleToObject(*args);
            listener.WriteTo(writer);
            // The return value is a constant -1, whatever the listener does; an exception thrown
            // by WriteTo propagates to the caller instead.
            return -1;
        }
        /// <summary>
        /// Same layout as InvokeFirst. instance is the listener's handle, and the first element of
        /// args is the handle of the session reader passed to LoadFrom.
        /// </summary>
        public static unsafe long InvokeSecond(long instance, long* args)
        {
            var listener = (ISessionListener)GCHandledObjects.GCHandleToObject(instance);
            // Unlike InvokeFirst, which casts to IDataWriter, this cast targets the class
            // BinarySessionReader, so an object of any other type fails with InvalidCastException.
            var reader = (BinarySessionReader)GCHandledObjects.GCHandleToObject(*args);
            listener.LoadFrom(reader);
            return -1;
        }
    }
    public sealed class BinarySessionReaderFactory : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            return new BinarySessionReader(UIntPtr.Zero);
        }
    }
    public sealed class ExtendedPropertyAccessFactory : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            return new ExtendedPropertyAccess(UIntPtr.Zero);
        }
    }
    public sealed class NameValuePairFactory : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            return new NameValuePair(UIntPtr.Zero);
        }
    }
    public sealed class IDataWriterFactory : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            return new IDataWriter(UIntPtr.Zero);
        }
    }
    public sealed class ReportUploaderFactory : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            return new ReportUploader(UIntPtr.Zero);
        }
    }
    public sealed class HttpUploaderFactory : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            return new HttpUploader(UIntPtr.Zero);
        }
    }
    public sealed class IsolatedStorageHelperFactory : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            return new IsolatedStorageHelper(UIntPtr.Zero);
        }
    }
    /// <summary>
    /// The explicit constructor is empty and adds nothing beyond the default one; as with
    /// ProxyFactory13, CreateInstance yields null.
    /// </summary>
    public sealed class ProxyFactory24 : UnityTypeFactoryBase
    {
        public ProxyFactory24()
        {
        }
        public override object CreateInstance()
        {
            return null;
        }
    }
    public sealed class SessionSettingsFactory : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            return new SessionSettings(UIntPtr.Zero);
        }
    }
    public sealed class ApiInstanceFactory : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            // The type comes from the ZalsaNo namespace, which has no using directive here, so it
            // is written fully qualified.
            return new ZalsaNo.Api(UIntPtr.Zero);
        }
    }
    public sealed class ParameterInstanceFactory : UnityTypeFactoryBase
    {
        public override object CreateInstance()
        {
            return new ZalsaNo.Models.Parameter(UIntPtr.Zero);
        }
    }
    /// <summary>
    /// This class and the three after it declare no members, so any call on them resolves to
    /// UnityTypeFactoryBase.
    /// </summary>
    public sealed class ObjectType : UnityTypeFactoryBase
    {
    }
    public sealed class BooleanType : UnityTypeFactoryBase
    {
    }
    public sealed class QuaternionType : UnityTypeFactoryBase
    {
    }
    public sealed class AdType : UnityTypeFactoryBase
    {
    }
}
