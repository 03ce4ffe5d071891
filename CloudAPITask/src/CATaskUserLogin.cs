/*
 * Logs the user in by GET without a session key or signature, since no session exists yet. On
 * success it stores the returned session key, secret, keep-alive period and login name in APIUtil
 * for later requests.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;



namespace CloudAPI_Task
{
    public class CATaskUserLogin : CloudAPITask
    {
        public delegate void loginSuccess(bool result, Exception error);
        public CATaskUserLogin.loginSuccess OnLoginSuccess;

        public override String _getRequestURI()
        {
            return "/userLogin.action";
        }

        public override String _getMethod()
        {
            return "GET";
        }

        public override bool _needSessionKey()
        {
            return false;
        }

        public override bool _needSignature()
        {
            return false;
        }

        public override void _dealWithResponse(XElement element, Exception error)
        {
            bool result = false;
            // Success means only that a reply element arrived with no error.
            if (element != null && error == null)
            {
                APIUtil.sessionKey = ElementHelper.getChildNodeValue(element, "sessionKey");
                APIUtil.sessionSecret = ElementHelper.getChildNodeValue(element, "sessionSecret");
                // This is stored after the key and secret. The keepAlive setter then starts
                // CloudAPI's heartbeat at three quarters of the returned period, so 1200 seconds
                // becomes a 900-second timer.
                APIUtil.keepAlive = ElementHelper.getChildNodeInt64Value(element, "keepAlive");
                APIUtil.loginName = ElementHelper.getChildNodeValue(element, "loginName");
                result = true;
            }

            // The handler is optional; without one the session is still stored.
            if (OnLoginSuccess != null)
            {
                OnLoginSuccess(result, error);
            }
        }
    }
}
