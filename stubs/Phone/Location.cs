// Stand-in for the phone's location service (System.Device.Location): the watcher reports the
// position the host supplies (PhoneHost.Position) as Ready, else NoData, on a background thread.
using System;
using System.Threading.Tasks;
using Stubs.Phone;

namespace System.Device.Location
{
    public enum GeoPositionAccuracy
    {
        Default = 0,
        High = 1
    }

    public enum GeoPositionStatus
    {
        Ready = 0,
        Initializing = 1,
        NoData = 2,
        Disabled = 3
    }

    public enum GeoPositionPermission
    {
        Unknown = 0,
        Granted = 1,
        Denied = 2
    }

    public class GeoCoordinate
    {
        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
    }

    public class GeoPosition<T>
    {
        public T Location { get; internal set; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status)
        {
            Status = status;
        }

        public GeoPositionStatus Status { get; private set; }
    }

    public class GeoCoordinateWatcher
    {
        private bool started;

        /// <summary>
        /// The desired accuracy is ignored in this stub.
        /// </summary>
        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy)
        {
        }

        public double MovementThreshold { get; set; }
        /// <summary>
        /// Fixed at Granted here; the phone reports whether the user allowed location access.
        /// </summary>
        public GeoPositionPermission Permission { get { return GeoPositionPermission.Granted; } }
        public GeoPosition<GeoCoordinate> Position { get; private set; } = new GeoPosition<GeoCoordinate>();

        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;

        public void Start()
        {
            started = true;
            Task.Run(() =>
            {
                GeoCoordinate position = PhoneHost.Position;
                Position = new GeoPosition<GeoCoordinate> { Location = position };
                EventHandler<GeoPositionStatusChangedEventArgs> changed = StatusChanged;
                if (started && changed != null)
                {
                    // Only Ready or NoData is raised, once per Start; the phone passes through
                    // Initializing first.
                    changed(this, new GeoPositionStatusChangedEventArgs(position == null ? GeoPositionStatus.NoData : GeoPositionStatus.Ready));
                }
            });
        }

        public void Stop()
        {
            started = false;
        }
    }
}
