/*
 * Asks the server by POST to delete one file, then reports the file id and any error to the
 * caller's handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;



namespace CloudAPI_Task
{
    public class CATaskDeleteFile : CloudAPITask
    {
        public delegate void DeleteFileResponse(object sender, Int64 fileId, Exception error);
        public CATaskDeleteFile.DeleteFileResponse OnDeleteFileResponse;

        public override String _getRequestURI()
        {
            return "/deleteFile.action";
        }

        public override HttpRequestType _httpRequestType()
        {
            return HttpRequestType.HttpRequestPostString;
        }

        public override string _getMethod()
        {
            return "POST";
        }

        public override void _dealWithResponse(XElement element, Exception error)
        {
            // The id comes from the request parameters that CloudAPI.deleteFile filled, not from
            // the reply, so the handler receives it even when the call failed.
            Int64 fileId = Convert.ToInt64(paramDictonary["fileId"]);
            // Without an attached handler the outcome is dropped.
            if (OnDeleteFileResponse != null)
            {
                OnDeleteFileResponse(this, fileId, error);
            }
        }
    }
}
