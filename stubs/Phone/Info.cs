// Stand-in for the phone's device and user properties (Microsoft.Phone.Info): one plain device.
// Its unique id is made once and kept in a file beside the isolated stores.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        /// <summary>
        /// These are fixed values, unlike the phone, which reports its own make, firmware and
        /// memory.
        /// </summary>
        private static readonly Dictionary<string, object> properties = new Dictionary<string, object>
        {
            { "DeviceManufacturer", "StandInPhones" },
            { "DeviceName", "StandIn 8" },
            { "DeviceFirmwareVersion", "8.0.10521.155" },
            { "DeviceHardwareVersion", "1.0.0.0" },
            { "DeviceTotalMemory", 1024L * 1024 * 1024 },
            { "DeviceTargetingNameValue", "en" },
            { "LocaleCountry", "US" },
        };

        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            if (propertyName == "DeviceUniqueId")
            {
                propertyValue = UniqueId();
                return true;
            }
            return properties.TryGetValue(propertyName, out propertyValue);
        }

        public static object GetValue(string propertyName)
        {
            object value;
            if (!TryGetValue(propertyName, out value))
            {
                throw new ArgumentOutOfRangeException("propertyName");
            }
            return value;
        }

        private static byte[] UniqueId()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "PhoneStandIn");
            string file = Path.Combine(folder, "DeviceUniqueId");
            lock (properties)
            {
                if (!File.Exists(file))
                {
                    Directory.CreateDirectory(folder);
                    File.WriteAllBytes(file, RandomNumberGenerator.GetBytes(20));
                }
                return File.ReadAllBytes(file);
            }
        }
    }

    public static class UserExtendedProperties
    {
        /// <summary>No Microsoft account is signed in on the stand-in device, so no user property is there.</summary>
        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            propertyValue = null;
            return false;
        }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        None = 0,
        Unknown = 1,
        Ethernet = 6,
        Wireless80211 = 71,
        MobileBroadbandGsm = 145,
        MobileBroadbandCdma = 146
    }

    /// <summary>The type of the machine's first working interface other than loopback.</summary>
    public static class NetworkInterface
    {
        public static NetworkInterfaceType NetworkInterfaceType
        {
            get
            {
                foreach (System.Net.NetworkInformation.NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up
                        || nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                    {
                        continue;
                    }
                    // Only Wi-Fi and Ethernet are told apart here, and a mobile broadband link
                    // gives Unknown, unlike the phone, which reports MobileBroadbandGsm or
                    // MobileBroadbandCdma for a cellular connection.
                    switch (nic.NetworkInterfaceType)
                    {
                        case System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211:
                            return NetworkInterfaceType.Wireless80211;
                        case System.Net.NetworkInformation.NetworkInterfaceType.Ethernet:
                            return NetworkInterfaceType.Ethernet;
                        default:
                            return NetworkInterfaceType.Unknown;
                    }
                }
                return NetworkInterfaceType.None;
            }
        }
    }
}
