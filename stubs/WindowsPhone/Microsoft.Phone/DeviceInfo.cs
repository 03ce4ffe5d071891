/*
 * Stand-in for the phone's device and network information (Microsoft.Phone.Info,
 * Microsoft.Phone.Net.NetworkInformation): answered from this machine's name and interfaces.
 * There is no cellular operator here, so it is empty.
 */
using System.Linq;

namespace Microsoft.Phone.Info
{
    public static class DeviceStatus
    {
        public static string DeviceName
        {
            get { return System.Environment.MachineName; }
        }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        None,
        Wireless80211,
        MobileBroadbandGsm,
        MobileBroadbandCdma
    }

    public static class DeviceNetworkInformation
    {
        public static string CellularMobileOperator
        {
            get { return string.Empty; }
        }
    }

    public static class NetworkInterface
    {
        public static NetworkInterfaceType NetworkInterfaceType
        {
            get
            {
                var up = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                    .Where(i => i.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                    .Select(i => i.NetworkInterfaceType).ToList();
                if (up.Contains(System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211))
                {
                    return NetworkInterfaceType.Wireless80211;
                }
                // Wired and cellular connections also give None here, while the phone reports
                // Ethernet or a mobile broadband type for them.
                return NetworkInterfaceType.None;
            }
        }
    }
}
