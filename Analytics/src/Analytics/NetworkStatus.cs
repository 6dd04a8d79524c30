/*
 * Maps the phone's current network interface type to a ResponseCode. Mobile broadband gives
 * Retrying, no interface gives Pending and an unknown one gives Unknown. Any unlisted type gives
 * Succeeded or Pending, depending on whether a network is available.
 */
using Microsoft.Phone.Net.NetworkInformation;

namespace Analytics
{
    internal class NetworkStatus
    {
        protected internal NetworkStatus(System.UIntPtr dummy)
        {
        }

        public static ResponseCode GetConnectionType()
        {
            Logger.Log("Get Network Status");

            switch (NetworkInterface.NetworkInterfaceType)
            {
                // Wi-Fi leaves the switch and returns Failed from the end of the method.
                case NetworkInterfaceType.Wireless80211:
                    break;

                case NetworkInterfaceType.MobileBroadbandGsm:
                    return ResponseCode.Retrying;

                case NetworkInterfaceType.MobileBroadbandCdma:
                    return ResponseCode.Retrying;

                case NetworkInterfaceType.None:
                    return ResponseCode.Pending;

                case NetworkInterfaceType.Unknown:
                    return ResponseCode.Unknown;

                default:
                    if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                    {
                        return ResponseCode.Succeeded;
                    }
                    return ResponseCode.Pending;
            }

            return ResponseCode.Failed;
        }
    }
}
