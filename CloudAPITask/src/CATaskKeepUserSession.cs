/*
 * Session keep-alive task: a signed GET to /keepUserSession.action with no reply handling.
 */

namespace CloudAPI_Task
{
    public class CATaskKeepUserSession : CloudAPITask
    { 
        public override string _getRequestURI()
        {
            return "/keepUserSession.action";
        }

        public override string _getMethod()
        {
            return "GET";
        }
    }
}
