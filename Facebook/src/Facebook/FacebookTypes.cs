using System;

namespace Facebook
{
    public delegate void FacebookDelegate(FBResult result);

    public delegate void HideUnityDelegate(bool isUnityShown);

    /// <summary>
    /// The HTTP method of a Graph API call.
    /// </summary>
    public class HttpMethod
    {
        public static readonly HttpMethod GET = new HttpMethod("GET");
        public static readonly HttpMethod POST = new HttpMethod("POST");
        public static readonly HttpMethod DELETE = new HttpMethod("DELETE");

        private HttpMethod(string name)
        {
            this.Name = name;
        }

        protected internal HttpMethod(UIntPtr dummy)
        {
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// The Open Graph action an app request asks for or sends.
    /// </summary>
    public class OGActionType
    {
        public static readonly OGActionType SEND = new OGActionType("send");
        public static readonly OGActionType ASKFOR = new OGActionType("askfor");
        public static readonly OGActionType TURN = new OGActionType("turn");

        private OGActionType(string name)
        {
            this.Name = name;
        }

        protected internal OGActionType(UIntPtr dummy)
        {
        }

        public string Name { get; private set; }
    }

    public class IntegratedPluginCanvasLocation
    {
        protected internal IntegratedPluginCanvasLocation(UIntPtr dummy)
        {
        }
    }

    /// <summary>
    /// Names of the app events that the SDK logs itself.
    /// </summary>
    public class FBAppEventName
    {
        public const string Purchased = "fb_mobile_purchase";

        protected internal FBAppEventName(UIntPtr dummy)
        {
        }
    }

    /// <summary>
    /// Names of the parameters that the SDK adds to the app events it logs itself.
    /// </summary>
    public class FBAppEventParameterName
    {
        public const string Currency = "fb_currency";

        protected internal FBAppEventParameterName(UIntPtr dummy)
        {
        }
    }

    public class AsyncRequestString
    {
        protected internal AsyncRequestString(UIntPtr dummy)
        {
        }
    }

    public class FBComponentFactory
    {
        protected internal FBComponentFactory(UIntPtr dummy)
        {
        }
    }
}
