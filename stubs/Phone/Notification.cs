// Stand-in for the phone's push notification channel (Microsoft.Phone.Notification). Open asks
// the push service (Services/PushService.cs, on the loopback internet) for a channel URI; a POST
// to that URI reaches the channel as a toast or a raw notification. Events are raised on a
// background thread, as the phone raises them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Stubs.Services;

namespace Microsoft.Phone.Notification
{
    public enum ChannelConnectionStatus
    {
        Connected = 0,
        Disconnected = 1
    }

    public enum ChannelErrorType
    {
        ChannelOpenFailed = 0,
        PayloadFormatError = 1,
        MessageBadgeNotificationsSuppressed = 2,
        PowerLevelChanged = 3,
        NotificationRateTooHigh = 4,
        Unknown = 5
    }

    public class NotificationChannelUriEventArgs : EventArgs
    {
        public Uri ChannelUri { get; internal set; }
    }

    public class NotificationChannelConnectionEventArgs : EventArgs
    {
        public ChannelConnectionStatus ConnectionStatus { get; internal set; }
    }

    public class NotificationChannelErrorEventArgs : EventArgs
    {
        public int ErrorAdditionalData { get; internal set; }
        public int ErrorCode { get; internal set; }
        public ChannelErrorType ErrorType { get; internal set; }
        public string Message { get; internal set; }
    }

    public class NotificationEventArgs : EventArgs
    {
        public IDictionary<string, string> Collection { get; internal set; }
    }

    public class HttpNotification
    {
        public Stream Body { get; internal set; }
    }

    public class HttpNotificationEventArgs : EventArgs
    {
        public HttpNotification Notification { get; internal set; }
    }

    public class HttpNotificationChannel
    {
        /// <summary>
        /// Channels live only in this process's memory, so Find sees none after a restart; the
        /// phone keeps open channels across app launches.
        /// </summary>
        private static readonly List<HttpNotificationChannel> channels = new List<HttpNotificationChannel>();

        public HttpNotificationChannel(string channelName)
        {
            ChannelName = channelName;
        }

        public string ChannelName { get; private set; }
        public Uri ChannelUri { get; private set; }
        public bool IsShellToastBound { get; private set; }
        public bool IsShellTileBound { get; private set; }

        public event EventHandler<NotificationChannelUriEventArgs> ChannelUriUpdated;
        public event EventHandler<NotificationChannelConnectionEventArgs> ConnectionStatusChanged;
        public event EventHandler<NotificationChannelErrorEventArgs> ErrorOccurred;
        public event EventHandler<NotificationEventArgs> ShellToastNotificationReceived;
        public event EventHandler<HttpNotificationEventArgs> HttpNotificationReceived;

        public static HttpNotificationChannel Find(string channelName)
        {
            lock (channels)
            {
                return channels.Find(c => c.ChannelName == channelName);
            }
        }

        public void Open()
        {
            lock (channels)
            {
                if (channels.Exists(c => c.ChannelName == ChannelName))
                {
                    throw new InvalidOperationException("A channel named " + ChannelName + " is already open");
                }
                channels.Add(this);
            }
            Task.Run(async () =>
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                        string uri = await client.GetStringAsync(PushService.OpenUrl + "?name=" + Uri.EscapeDataString(ChannelName));
                        ChannelUri = new Uri(uri);
                    }
                    PushService.Attach(this);
                    Raise(ChannelUriUpdated, new NotificationChannelUriEventArgs { ChannelUri = ChannelUri });
                    Raise(ConnectionStatusChanged, new NotificationChannelConnectionEventArgs { ConnectionStatus = ChannelConnectionStatus.Connected });
                }
                catch (Exception e)
                {
                    Raise(ErrorOccurred, new NotificationChannelErrorEventArgs { ErrorType = ChannelErrorType.ChannelOpenFailed, ErrorCode = unchecked((int)0x80072EE7), Message = e.Message });
                }
            });
        }

        /// <summary>
        /// Only sets the flag in this stub, open channel or not; on the phone binding registers the
        /// channel with the shell so that toasts are shown.
        /// </summary>
        public void BindToShellToast()
        {
            IsShellToastBound = true;
        }

        public void BindToShellTile()
        {
            IsShellTileBound = true;
        }

        public void Close()
        {
            lock (channels)
            {
                channels.Remove(this);
            }
            PushService.Detach(this);
            ChannelUri = null;
        }

        /// <summary>A notification the push service delivers to this channel.</summary>
        internal void Deliver(IDictionary<string, string> toast, byte[] raw)
        {
            if (toast != null)
            {
                Raise(ShellToastNotificationReceived, new NotificationEventArgs { Collection = toast });
            }
            else
            {
                Raise(HttpNotificationReceived, new HttpNotificationEventArgs { Notification = new HttpNotification { Body = new MemoryStream(raw, false) } });
            }
        }

        /// <summary>The push service lost or regained the device (stand-in's own).</summary>
        internal void ChangeConnection(ChannelConnectionStatus status)
        {
            Raise(ConnectionStatusChanged, new NotificationChannelConnectionEventArgs { ConnectionStatus = status });
        }

        private void Raise<T>(EventHandler<T> handler, T args)
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
