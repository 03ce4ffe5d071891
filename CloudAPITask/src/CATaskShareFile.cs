/*
 * Share-file task: POSTs the caller's parameters to /shareFile.action and reports the file id with
 * any error.
 */
using System;


using System.Xml.Linq;


namespace CloudAPI_Task
{
    public class CATaskShareFile : CloudAPITask
    {
        public delegate void ShareFileResponse(object sender,long fileId, Exception error);

        public ShareFileResponse OnShareFileResponse;


        public override string _getRequestURI()
        {
            return "/shareFile.action";
        }

        public override HttpRequestType _httpRequestType()
        {
            return HttpRequestType.HttpRequestPostString;
        }

        public override string _getMethod()
        {
            return "POST";
        }

        /// <summary>
        /// The reply body is not read; only the request's fileId and the error reach the listener,
        /// so fileId must be present.
        /// </summary>
        public override void _dealWithResponse(XElement element, Exception error)
        {
            long fileId = Convert.ToInt64(paramDictonary[CloudAPIKeys.KEY_FILEID]);
            if (OnShareFileResponse != null) OnShareFileResponse(this,fileId, error);
        }
    }
}
