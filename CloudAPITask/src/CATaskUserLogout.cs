/*
 * Logs the user out with a GET to /userLogout.action. The APIUtil session values are cleared when
 * the request body is requested. The heartbeat is cancelled only after a successful reply, and
 * OnLogoutSuccess then receives true or false.
 */
using System;
using System.IO;
using System.Xml.Linq;






namespace CloudAPI_Task
{
    public class CATaskUserLogout:CloudAPITask
    {
        #region Constructors
        public CATaskUserLogout()
        {
        }
        #endregion

        #region Delegates
        public delegate void logoutSuccess(bool result);
        #endregion

        #region public:
        public logoutSuccess OnLogoutSuccess;
        #endregion

        #region public override

        public override string _getRequestURI()
        {
            return "/userLogout.action";
        }

        public override string _getMethod()
        {
            return "GET";
        }

        public override Stream _getHTTPStreamBody()
        {
            // Clearing the session here rather than in _dealWithResponse means a failed logout
            // reply does not keep the old session; null is returned because the GET has no body.
            APIUtil.sessionKey = String.Empty;
            APIUtil.sessionSecret = String.Empty;
            APIUtil.keepAlive = -1; 
            return null;
        }

        public override void _dealWithResponse(XElement element, Exception error)
        {
            bool result = false;
            if (null != element && null == error)
            {
                CloudAPI.CreateInstance().cancelHeartBeat();
                result = true;
            }

            if (null != OnLogoutSuccess)
            {
                OnLogoutSuccess(result);
            }
        }

        #endregion
    }
}
