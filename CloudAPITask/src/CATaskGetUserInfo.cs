/*
 * Fetches the logged-in user's name and storage figures by GET and hands them to the caller's
 * handler as a CARespUserInfo.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;



namespace CloudAPI_Task
{
    public class CATaskGetUserInfo : CloudAPITask
    {
        public delegate void GetUserInfoResponse(CARespUserInfo userInfo, Exception error);
        public CATaskGetUserInfo.GetUserInfoResponse OnGetUserInfoResponse;

        public override String _getRequestURI()
        {
            string requestUrl = "/getUserInfo.action";
            return requestUrl;
        }

        public override String _getMethod()
        {
            return "GET";
        }

        public override void _dealWithResponse(XElement element, Exception error)
        {
            // The result object is created before the check, so on failure the handler still gets
            // an object, with a null name and sizes of 0, next to the error.
            CARespUserInfo result = new CARespUserInfo();
            if (element != null && error == null)
            {
                result.loginName = ElementHelper.getChildNodeValue(element, "loginName");
                result.capacity = ElementHelper.getChildNodeInt64Value(element, "capacity");
                result.available = ElementHelper.getChildNodeInt64Value(element, "available");
                result.maxFilesize = ElementHelper.getChildNodeInt64Value(element, "maxFilesize");
            }

            // The handler is called on success and on failure alike.
            OnGetUserInfoResponse(result, error);
        }
    }
}
