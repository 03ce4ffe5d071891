/*
 * Returns the phone's name as the platform's DeviceStatus reports it.
 */
using Microsoft.Phone.Info;

namespace CommonLibrary.UtilitiesClass
{
    public class UserDeviceInfo
    {
        public static string GetDeviceName()
        {
            return DeviceStatus.DeviceName;
        }
    }
}
