namespace CommonLibrary.NetWork
{
    public class UtilNetWork
    {
        /// <summary>
        /// True while the device has a network connection that requests can go out on.
        /// </summary>
        public static bool IsNetWorkConnected()
        {
            return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
