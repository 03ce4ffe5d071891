/*
 * Client version check: a GET to /clientVersionCheck.action that can run without a logged-in
 * session.
 */
using System;


using System.Xml.Linq;


namespace CloudAPI_Task
{
    public class CATaskClientVersionCheck : CloudAPITask
    {
        public delegate void ListFilesResponse(CARespListFiles listFiles);

        public ListFilesResponse OnListFilesResponse;
        

        public override string _getRequestURI()
        {
            return "/clientVersionCheck.action";
        }
        
        public override string _getMethod()
        {
            return "GET";
        }

        /// <summary>
        /// Returning false skips both the empty-session check in ThreadProc and the sessionKey
        /// header.
        /// </summary>
        public override bool _needSessionKey()
        {
            return false;
        }

        public override void _dealWithResponse(XElement element, Exception error)
        {
        }
    }
}
