/*
 * Exposes managed Facebook types to the engine's native side in two ways. Factory classes build a
 * Facebook type from UIntPtr.Zero, and FacebookCallBridge has static entry points that forward
 * calls to an IFacebook implementation. Each bridge method receives its target as a handle in
 * instance and its arguments as a block of 64-bit slots in args. It resolves the instance handle
 * back to an object through WinRTBridge.GCHandledObjects, unpacks each slot by the parameter's
 * type, and makes one interface call. The handle table in GCHandledObjects is the state every
 * entry point shares.
 */
namespace UnityEngine.Internal.Types
{
    /// <summary>
    /// Every factory in this namespace that overrides CreateInstance returns a new instance built
    /// from UIntPtr.Zero rather than from a pointer supplied by the caller.
    /// </summary>
    public sealed class FBResultBinding : UnityEngine.Internal.UnityTypeFactoryBase { public override object CreateInstance () { return new global::FBResult(global::System.UIntPtr.Zero); } }
    public sealed class AbstractFacebookBinding : UnityEngine.Internal.UnityTypeFactoryBase { public override object CreateInstance () { return new global::Facebook.AbstractFacebook(global::System.UIntPtr.Zero); } }
    public sealed class AsyncRequestStringBinding : UnityEngine.Internal.UnityTypeFactoryBase { public override object CreateInstance() { return new global::Facebook.AsyncRequestString(global::System.UIntPtr.Zero); } }
    public sealed class FBAppEventNameBinding : UnityEngine.Internal.UnityTypeFactoryBase { public FBAppEventNameBinding() {} public override object CreateInstance() { return new global::Facebook.FBAppEventName(global::System.UIntPtr.Zero); } }
    public sealed class FBAppEventParameterNameBinding : UnityEngine.Internal.UnityTypeFactoryBase { public FBAppEventParameterNameBinding() {} public override object CreateInstance() { return new global::Facebook.FBAppEventParameterName(global::System.UIntPtr.Zero); } }
    /// <summary>
    /// A class with only an empty public constructor adds no override, so CreateInstance keeps
    /// whatever UnityTypeFactoryBase provides.
    /// </summary>
    public sealed class ReservedTypeBinder1 : UnityEngine.Internal.UnityTypeFactoryBase { public ReservedTypeBinder1() {} }
    public sealed class FBComponentFactoryBinding : UnityEngine.Internal.UnityTypeFactoryBase { public override object CreateInstance () { return new global::Facebook.FBComponentFactory(global::System.UIntPtr.Zero); } }
    public sealed class ReservedTypeBinder2 : UnityEngine.Internal.UnityTypeFactoryBase { public ReservedTypeBinder2() {} }
    public sealed class ReservedTypeBinder3 : UnityEngine.Internal.UnityTypeFactoryBase { public ReservedTypeBinder3() {} }
    public sealed class HttpMethodBinding : UnityEngine.Internal.UnityTypeFactoryBase { public override object CreateInstance () { return new global::Facebook.HttpMethod(global::System.UIntPtr.Zero); } }
    /// <summary>
    /// Argument slots follow the interface method's parameter order, one slot per parameter. A
    /// string arrives as a pointer to null-terminated UTF-16 text, read with
    /// Marshal.PtrToStringUni. Reference objects, delegates and nullable values arrive as GC
    /// handles, while plain int, float and bool values are read straight from the slot's bytes.
    /// Methods with no result return -1, and property getters return a new handle to the value.
    /// </summary>
    public sealed class FacebookCallBridge : UnityEngine.Internal.UnityTypeFactoryBase
    {
        /// <summary>
        /// Slot 0 holds the query text, slot 1 an HttpMethod handle, slot 2 a Dictionary&lt;string,
        /// string&gt; handle and slot 3 the callback handle. If a handle resolves to an object of
        /// another type, the cast throws InvalidCastException before API runs.
        /// </summary>
        public unsafe static long InvokeApi( long instance, long* args )
        {
            ((global::Facebook.IFacebook)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).API( global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[0] ), (global::Facebook.HttpMethod)WinRTBridge.GCHandledObjects.GCHandleToObject( args[1] ), (global::System.Collections.Generic.Dictionary<string, string>)WinRTBridge.GCHandledObjects.GCHandleToObject( args[2] ), (global::Facebook.FacebookDelegate)WinRTBridge.GCHandledObjects.GCHandleToObject( args[3] ) );
            // -1 carries no value; every entry point here that calls a void member returns it.
            return -1;
        }
        /// <summary>
        /// The slot layout matches InvokeApi, except that slot 2 must resolve to a WWWForm, which
        /// selects the other API overload.
        /// </summary>
        public unsafe static long InvokeApiWithForm( long instance, long* args )
        {
            ((global::Facebook.IFacebook)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).API( global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[0] ), (global::Facebook.HttpMethod)WinRTBridge.GCHandledObjects.GCHandleToObject( args[1] ), (global::UnityEngine.WWWForm)WinRTBridge.GCHandledObjects.GCHandleToObject( args[2] ), (global::Facebook.FacebookDelegate)WinRTBridge.GCHandledObjects.GCHandleToObject( args[3] ) );
            return -1;
        }
        /// <summary>
        /// Slot 1 is unboxed to float?. A handle that resolves to null gives a valueToSum with no
        /// value, while a boxed 2.5f gives 2.5. Slot 2 holds the parameters dictionary.
        /// </summary>
        public unsafe static long InvokeAppEventsLogEvent( long instance, long* args )
        {
            ((global::Facebook.IFacebook)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).AppEventsLogEvent( global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[0] ), (global::System.Nullable<float>)WinRTBridge.GCHandledObjects.GCHandleToObject( args[1] ), (global::System.Collections.Generic.Dictionary<string, object>)WinRTBridge.GCHandledObjects.GCHandleToObject( args[2] ) );
            return -1;
        }
        /// <summary>
        /// Unlike in InvokeAppEventsLogEvent, the amount is not a handle: ((float*)args)[0] reads
        /// the first four bytes of slot 0 as a float. The currency string comes from the pointer in
        /// slot 1.
        /// </summary>
        public unsafe static long InvokeAppEventsLogPurchase( long instance, long* args )
        {
            ((global::Facebook.IFacebook)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).AppEventsLogPurchase( ((float*)args)[0], global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[1] ), (global::System.Collections.Generic.Dictionary<string, object>)WinRTBridge.GCHandledObjects.GCHandleToObject( args[2] ) );
            return -1;
        }
        /// <summary>
        /// The recipient and exclusion lists in slots 1 and 3 are resolved through
        /// GCHandleToPinnedArrayObject rather than GCHandleToObject. Slot 4 is a nullable int
        /// handle, slots 5 and 6 hold the data and title text, and slot 7 is the callback.
        /// </summary>
        public unsafe static long InvokeAppRequestWithRecipients( long instance, long* args )
        {
            ((global::Facebook.IFacebook)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).AppRequest( global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[0] ), (global::System.String[])WinRTBridge.GCHandledObjects.GCHandleToPinnedArrayObject( args[1] ), global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[2] ), (global::System.String[])WinRTBridge.GCHandledObjects.GCHandleToPinnedArrayObject( args[3] ), (global::System.Nullable<int>)WinRTBridge.GCHandledObjects.GCHandleToObject( args[4] ), global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[5] ), global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[6] ), (global::Facebook.FacebookDelegate)WinRTBridge.GCHandledObjects.GCHandleToObject( args[7] ) );
            return -1;
        }
        /// <summary>
        /// The action type handle sits in slot 1 and the object id text in slot 2. This shifts
        /// every later argument by two compared with InvokeAppRequestWithRecipients, so the
        /// callback is in slot 9.
        /// </summary>
        public unsafe static long InvokeAppRequestWithAction( long instance, long* args )
        {
            ((global::Facebook.IFacebook)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).AppRequest( global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[0] ), (global::Facebook.OGActionType)WinRTBridge.GCHandledObjects.GCHandleToObject( args[1] ), global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[2] ), (global::System.String[])WinRTBridge.GCHandledObjects.GCHandleToPinnedArrayObject( args[3] ), global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[4] ), (global::System.String[])WinRTBridge.GCHandledObjects.GCHandleToPinnedArrayObject( args[5] ), (global::System.Nullable<int>)WinRTBridge.GCHandledObjects.GCHandleToObject( args[6] ), global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[7] ), global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[8] ), (global::Facebook.FacebookDelegate)WinRTBridge.GCHandledObjects.GCHandleToObject( args[9] ) );
            return -1;
        }
        /// <summary>
        /// Slots 0 through 9 are ten text pointers in FeedRequest's parameter order, from toId to
        /// reference. Slot 10 is the properties dictionary and slot 11 the callback.
        /// </summary>
        public unsafe static long InvokeFeedRequest( long instance, long* args )
        {
            ((global::Facebook.IFacebook)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).FeedRequest( global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[0] ), global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[1] ), global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[2] ), global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[3] ), global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[4] ), global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[5] ), global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[6] ), global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[7] ), global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[8] ), global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[9] ), (global::System.Collections.Generic.Dictionary<string, global::System.String[]>)WinRTBridge.GCHandledObjects.GCHandleToObject( args[10] ), (global::Facebook.FacebookDelegate)WinRTBridge.GCHandledObjects.GCHandleToObject( args[11] ) );
            return -1;
        }
        /// <summary>
        /// Getters ignore args and return a new handle from ObjectToGCHandle to the current value,
        /// not the value itself, so the caller has to resolve that handle.
        /// </summary>
        public unsafe static long GetAccessToken( long instance, long* args )
        {
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(((global::Facebook.IFacebook)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).AccessToken);
        }
        /// <summary>
        /// The expiry DateTime is returned by handle, like the reference-typed results, rather than
        /// packed into the return value.
        /// </summary>
        public unsafe static long GetAccessTokenExpiresAt( long instance, long* args )
        {
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(((global::Facebook.IFacebook)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).AccessTokenExpiresAt);
        }
        /// <summary>
        /// Reading and writing DialogMode are not symmetric: this getter returns a handle, while
        /// SetDialogMode takes the raw int from the slot.
        /// </summary>
        public unsafe static long GetDialogMode( long instance, long* args )
        {
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(((global::Facebook.IFacebook)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).DialogMode);
        }
        /// <summary>
        /// IsLoggedIn also comes back as a handle, not as a plain 0 or 1.
        /// </summary>
        public unsafe static long GetIsLoggedIn( long instance, long* args )
        {
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(((global::Facebook.IFacebook)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).IsLoggedIn);
        }
        public unsafe static long GetLimitEventUsage( long instance, long* args )
        {
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(((global::Facebook.IFacebook)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).LimitEventUsage);
        }
        public unsafe static long GetUserId( long instance, long* args )
        {
            return WinRTBridge.GCHandledObjects.ObjectToGCHandle(((global::Facebook.IFacebook)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).UserId);
        }
        /// <summary>
        /// Only slot 0 is read, and it holds the callback handle.
        /// </summary>
        public unsafe static long InvokeGetAuthResponse( long instance, long* args )
        {
            ((global::Facebook.IFacebook)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).GetAuthResponse( (global::Facebook.FacebookDelegate)WinRTBridge.GCHandledObjects.GCHandleToObject( args[0] ) );
            return -1;
        }
        public unsafe static long InvokeGetDeepLink( long instance, long* args )
        {
            ((global::Facebook.IFacebook)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).GetDeepLink( (global::Facebook.FacebookDelegate)WinRTBridge.GCHandledObjects.GCHandleToObject( args[0] ) );
            return -1;
        }
        /// <summary>
        /// The bools cookie, logging, status and xfbml sit in slots 2 to 5, and
        /// frictionlessRequests sits in slot 8. Each is read from only the first byte of its slot:
        /// a first byte of 1 gives true and 0 gives false, whatever the other bytes hold. Slot 0 is
        /// the completion delegate, slot 1 the app id, slots 6 and 7 the channelUrl and
        /// authResponse text, and slot 9 the HideUnityDelegate.
        /// </summary>
        public unsafe static long InvokeInit( long instance, long* args )
        {
            ((global::Facebook.IFacebook)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).Init( (global::Facebook.InitDelegate)WinRTBridge.GCHandledObjects.GCHandleToObject( args[0] ), global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[1] ), *(System.Byte*)&args[2] != 0, *(System.Byte*)&args[3] != 0, *(System.Byte*)&args[4] != 0, *(System.Byte*)&args[5] != 0, global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[6] ), global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[7] ), *(System.Byte*)&args[8] != 0, (global::Facebook.HideUnityDelegate)WinRTBridge.GCHandledObjects.GCHandleToObject( args[9] ) );
            return -1;
        }
        /// <summary>
        /// Slot 0 is the scope text and slot 1 the callback handle.
        /// </summary>
        public unsafe static long InvokeLogin( long instance, long* args )
        {
            ((global::Facebook.IFacebook)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).Login( global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[0] ), (global::Facebook.FacebookDelegate)WinRTBridge.GCHandledObjects.GCHandleToObject( args[1] ) );
            return -1;
        }
        /// <summary>
        /// args is never read here, so any value, including a null pointer, is accepted.
        /// </summary>
        public unsafe static long InvokeLogout( long instance, long* args )
        {
            ((global::Facebook.IFacebook)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).Logout();
            return -1;
        }
        /// <summary>
        /// quantity is read as ((int*)args)[4], which is byte offset 16, the first four bytes of
        /// slot 2. quantityMin and quantityMax come from nullable handles in slots 3 and 4, so a
        /// null handle leaves that bound unset. Slots 5 to 7 hold the requestId, pricepointId and
        /// testCurrency text, and slot 8 holds the callback.
        /// </summary>
        public unsafe static long InvokePay( long instance, long* args )
        {
            ((global::Facebook.IFacebook)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).Pay( global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[0] ), global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[1] ), ((int*)args)[4], (global::System.Nullable<int>)WinRTBridge.GCHandledObjects.GCHandleToObject( args[3] ), (global::System.Nullable<int>)WinRTBridge.GCHandledObjects.GCHandleToObject( args[4] ), global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[5] ), global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[6] ), global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[7] ), (global::Facebook.FacebookDelegate)WinRTBridge.GCHandledObjects.GCHandleToObject( args[8] ) );
            return -1;
        }
        /// <summary>
        /// Slot 0 is the app id text and slot 1 the callback.
        /// </summary>
        public unsafe static long InvokePublishInstall( long instance, long* args )
        {
            ((global::Facebook.IFacebook)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).PublishInstall( global::System.Runtime.InteropServices.Marshal.PtrToStringUni( ((System.IntPtr*)args)[0] ), (global::Facebook.FacebookDelegate)WinRTBridge.GCHandledObjects.GCHandleToObject( args[1] ) );
            return -1;
        }
        /// <summary>
        /// The new mode is the first four bytes of slot 0 read as an int, not a handle.
        /// </summary>
        public unsafe static long SetDialogMode( long instance, long* args )
        {
            ((global::Facebook.IFacebook)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).DialogMode = ((int*)args)[0];
            return -1;
        }
        /// <summary>
        /// Only the first byte of slot 0 is tested, and any nonzero byte sets LimitEventUsage to
        /// true.
        /// </summary>
        public unsafe static long SetLimitEventUsage( long instance, long* args )
        {
            ((global::Facebook.IFacebook)WinRTBridge.GCHandledObjects.GCHandleToObject(instance)).LimitEventUsage = *(byte*)args != 0;
            return -1;
        }
    }
    public sealed class ReservedTypeBinder4 : UnityEngine.Internal.UnityTypeFactoryBase { public ReservedTypeBinder4() {} }
    public sealed class ReservedTypeBinder5 : UnityEngine.Internal.UnityTypeFactoryBase { public ReservedTypeBinder5() {} }
    public sealed class IntegratedPluginCanvasLocationBinding : UnityEngine.Internal.UnityTypeFactoryBase { public override object CreateInstance () { return new global::Facebook.IntegratedPluginCanvasLocation(global::System.UIntPtr.Zero); } }
    /// <summary>
    /// The OGActionType built here is the type that InvokeAppRequestWithAction resolves from slot
    /// 1.
    /// </summary>
    public sealed class OGActionTypeBinding : UnityEngine.Internal.UnityTypeFactoryBase { public override object CreateInstance () { return new global::Facebook.OGActionType(global::System.UIntPtr.Zero); } }
}
