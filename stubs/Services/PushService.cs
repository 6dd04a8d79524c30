// Stand-in for the phone's push notification service, on the loopback internet. A channel that
// opens gets a URI here; a POST to that URI with X-WindowsPhone-Target: toast and toast XML
// (wp:Text1, wp:Text2, wp:Param) raises the channel's toast event, any other POST body its raw
// notification event. A closed channel's URI answers 404.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Phone.Notification;
using Stubs.Internet;

namespace Stubs.Services
{
    public static class PushService
    {
        public const string Host = "notify.push.example";
        public const string OpenUrl = "http://" + Host + "/open";

        private static readonly Dictionary<string, HttpNotificationChannel> channels = new Dictionary<string, HttpNotificationChannel>();

        public static void Register(LoopbackInternet internet)
        {
            internet.Register(Host, Handle);
        }

        /// <summary>Tells the device that its connection to the service went down or came back.</summary>
        public static void SetConnection(ChannelConnectionStatus status)
        {
            lock (channels)
            {
                foreach (HttpNotificationChannel channel in channels.Values)
                {
                    channel.ChangeConnection(status);
                }
            }
        }

        internal static void Attach(HttpNotificationChannel channel)
        {
            lock (channels)
            {
                channels[channel.ChannelUri.AbsolutePath] = channel;
            }
        }

        internal static void Detach(HttpNotificationChannel channel)
        {
            lock (channels)
            {
                foreach (string path in channels.Where(p => p.Value == channel).Select(p => p.Key).ToList())
                {
                    channels.Remove(path);
                }
            }
        }

        private static LoopbackResponse Handle(LoopbackRequest request)
        {
            if (request.Path == "/open")
            {
                return LoopbackResponse.Text("http://" + Host + "/channel/" + Guid.NewGuid().ToString("N"));
            }
            HttpNotificationChannel channel;
            lock (channels)
            {
                channels.TryGetValue(request.Path, out channel);
            }
            if (channel == null || request.Method != "POST")
            {
                var expired = LoopbackResponse.Text("", "text/plain", 404);
                expired.Headers["X-SubscriptionStatus"] = "Expired";
                return expired;
            }
            string target;
            if (request.Headers.TryGetValue("X-WindowsPhone-Target", out target) && target == "toast")
            {
                XNamespace wp = "WPNotification";
                XElement toastXml = XDocument.Parse(request.BodyText).Root.Element(wp + "Toast");
                var toast = new Dictionary<string, string>();
                foreach (XElement field in toastXml.Elements())
                {
                    toast["wp:" + field.Name.LocalName] = field.Value;
                }
                channel.Deliver(toast, null);
            }
            else
            {
                channel.Deliver(null, request.Body);
            }
            var received = LoopbackResponse.Text("");
            received.Headers["X-NotificationStatus"] = "Received";
            received.Headers["X-SubscriptionStatus"] = "Active";
            received.Headers["X-DeviceConnectionStatus"] = "Connected";
            return received;
        }
    }
}
