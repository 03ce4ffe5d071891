/*
 * Holds process-wide static state for the cloud client: the session key, secret and login name,
 * the heartbeat period and the upload and download byte totals. It also offers helpers for request
 * signing, HTTP dates, number parsing and the phone's network details. After a login the session
 * values are stored here, and setting keepAlive hands three quarters of the period to CloudAPI's
 * heartbeat timer. getSignature builds the canonical string from a parameter dictionary and signs
 * it through hmac_sha1, which hex-encodes the digest with ByteToString.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;
using Microsoft.Phone.Net.NetworkInformation;


namespace CloudAPI_Task
{
    public class APIUtil
    {
        /// <summary>
        /// 会话连接保活周期(单位:秒)
        /// </summary>
        private static long _keepAlive = -1;
        /// <summary>
        /// 会话连接保活周期(单位:秒)
        /// </summary>
        public static long keepAlive
        {
            set
            {
                // Only a positive period starts the heartbeat.
                if (value > 0)
                {
                    // Integer arithmetic multiplies before dividing, so 600 gives 1800 / 4 = 450
                    // and 1 gives 3 / 4 = 0.
                    _keepAlive = value * 3 / 4;
                    // The shortened period, not the server's, becomes the timer interval in
                    // seconds.
                    keepUserSession(_keepAlive);
                }
                else
                {
                    // Zero or a negative value stores 0 and leaves any running heartbeat timer as
                    // it is; before the first set the getter returns -1.
                    _keepAlive = 0;
                }
            }

            get
            {
                return _keepAlive;
            }
        }

        /// <summary>
        /// 用户会话key
        /// </summary>
        private static string _sessionKey;
        /// <summary>
        /// 用户会话key
        /// </summary>
        public static string sessionKey
        {
            set
            {
                _sessionKey = value;
            }

            get
            {
                return _sessionKey;
            }
        }

        /// <summary>
        /// 用户会话secret
        /// </summary>
        private static string _sessionSecret;
        /// <summary>
        /// 用户会话secret
        /// </summary>
        public static string sessionSecret
        {
            set
            {
                _sessionSecret = value;
            }

            get
            {
                return _sessionSecret;
            }
        }

        /// <summary>
        /// 用户登录名
        /// </summary>
        private static string _loginName;
        /// <summary>
        /// 用户登录名
        /// </summary>
        public static string loginName
        {
            set
            {
                _loginName = value;
            }

            get
            {
                return _loginName;
            }
        }

        /// <summary>
        /// 保持用户会话活性
        /// </summary>
        private static void keepUserSession(long keepAlive)
        {
            // The period in seconds becomes the interval of CloudAPI's heartbeat DispatcherTimer;
            // a second call reuses that timer with the new interval.
            CloudAPI.CreateInstance().startHeartBeat(keepAlive);
        }

        /// <summary>
        /// 上传流量
        /// </summary>
        private static long _uploadDataflow;
        /// <summary>
        /// 上传流量
        /// </summary>
        public static long uploadDataflow
        {
            set
            {
                APIUtil._uploadDataflow = value;
            }

            // CloudAPI.StatisticsReport reads this on each report tick; nothing in this class adds
            // to it or resets it.
            get
            {
                return _uploadDataflow;
            }
        }

        /// <summary>
        /// 下载流量
        /// </summary>
        private static long _downloadDataflow;
        /// <summary>
        /// 下载流量
        /// </summary>
        public static long downloadDataflow
        {
            set
            {
                APIUtil._downloadDataflow = value;
            }

            get
            {
                return _downloadDataflow;
            }
        }

        /// <summary>
        /// hmac-sha1签名算法
        /// </summary>
        public static string hmac_sha1(string original, string key)
        {
            // If either input is null, no hash is computed and null is returned.
            if (original == null || key == null)
            {
                return null;
            }

            UTF8Encoding encoder = new UTF8Encoding();
            byte[] byteKeys = encoder.GetBytes(key);
            HMACSHA1 myHMACSHA1 = new HMACSHA1(byteKeys);
            byte[] byteText = encoder.GetBytes(original);
            // HMAC-SHA1 yields a 20-byte digest, which ByteToString turns into 40 hex characters.
            byte[] hashBytes = myHMACSHA1.ComputeHash(byteText);
            return ByteToString(hashBytes);
             
        }

        private static string ByteToString(byte[] buff)
        {
            // An empty array gives an empty string.
            string sbinary = "";
            for (int i = 0; i < buff.Length; i++)
            {
                // Each byte becomes two uppercase hex digits, so 10 gives "0A" and 255 gives "FF".
                sbinary += buff[i].ToString("X2"); // hex format
            }
            return sbinary;
        }
        
        /// <summary>
        /// 转换编码
        /// </summary>
        public static string getUtf8Encoding(string s)
        {
            if (s == null)
            {
                return null;
            }

            // Encodes to UTF-8 and decodes straight back, so ordinary text comes out equal to the
            // input.
            byte[] bytes = Encoding.GetEncoding("utf-8").GetBytes(s);
            String sEncoded = Encoding.GetEncoding("utf-8").GetString(bytes, 0, bytes.Length);
            return sEncoded;
        }
        /// <summary>
        /// 签名算法-SessionKey={SessionKey}&Operate={Operate}&RequestURI={RequestURI}&Date={Date}
        /// </summary>
        public static String getSignature(Dictionary<string, string> paramDict)
        {
            String signStr = null;
            String resultStr = null;

            // The dictionary must hold sessionKey (lower-case first letter), Operate, RequestURI
            // and Date, or the indexer throws KeyNotFoundException. With sessionKey k, Operate GET
            // and RequestURI /getUserInfo.action, the text reads
            // SessionKey=k&Operate=GET&RequestURI=/getUserInfo.action&Date= followed by the date.
            signStr = String.Format("SessionKey={0}&Operate={1}&RequestURI={2}&Date={3}",
                    paramDict["sessionKey"], paramDict["Operate"], paramDict["RequestURI"], paramDict["Date"]);

            // The session secret is the HMAC key, so a null sessionSecret value makes the
            // signature null.
            resultStr = hmac_sha1(APIUtil.getUtf8Encoding(signStr), APIUtil.getUtf8Encoding(paramDict["sessionSecret"]));
            return resultStr;
        }

        /// <summary>
        /// 服务器地址: the CLOUD_API_URL setting when it is set (a server on this machine), else the
        /// service's own address.
        /// </summary>
        public static String getAPIServerUrl()
        {
            // The CLOUD_API_URL environment variable wins whenever it is set; otherwise the fixed
            // default address is used.
            return Environment.GetEnvironmentVariable("CLOUD_API_URL") ?? "http://api.cloud.example";
        }

        /// <summary>
        /// dataformat转换为符合http协议中GMT格式的字符串
        /// </summary>
        public static string GMTString(DateTime dt)
        {
            // The "r" pattern gives the RFC 1123 form ending in GMT. A DateTime of kind
            // Unspecified is treated as local time when it is converted.
            string rst = dt.ToUniversalTime().ToString("r");
            return rst;
        }

         /// <summary>
        ///  将字符串转换为Int64型变量
         /// </summary>
         public static Int64 string2Int64(string value)
         {
             Int64 result = 0;

             try
             {
                 // Input that is not a number, such as "12a", or that lies past the Int64 range,
                 // such as "9223372036854775808", is logged and gives 0.
                 result = Int64.Parse(value);
             }
             catch (FormatException)
             {
                 Console.WriteLine("Unable to convert '{0}'.", value);
             }
             catch (OverflowException)
             {
                 Console.WriteLine("'{0}' is out of range.", value);
             }

             return result;
         }

        /// <summary>
        /// 获取当前的运营商
        /// </summary>
        public static string getTelecomsOperator()
        {
            return DeviceNetworkInformation.CellularMobileOperator;
        }

        /// <summary>
        /// 获取当前网络接入方式
        /// </summary>
        public static string getNetworkAccessMode()
        {
            // Cellular CDMA and GSM and Wi-Fi get their own labels; every other interface type,
            // None included, is reported as "MOBILE".
            switch (NetworkInterface.NetworkInterfaceType)
            {
                case NetworkInterfaceType.MobileBroadbandCdma: //网络状态为 蜂窝网络,CDMA
                    return "CDMA1x";
                case NetworkInterfaceType.MobileBroadbandGsm: //网络状态为 蜂窝网络,GPRS
                    return "GPRS";
                case NetworkInterfaceType.Wireless80211: //网络状态为 WI-FI
                    return "WiFi";
                case NetworkInterfaceType.None:
                     return "MOBILE";
                default:
                     return "MOBILE";
            }
        }
    }
}
