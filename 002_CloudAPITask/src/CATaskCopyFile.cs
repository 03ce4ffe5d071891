/*
 * Copy-file task: sends the caller's parameters to /copyFile.action as a signed POST carrying the
 * session key.
 */
using System;


using System.Xml.Linq;


namespace CloudAPI_Task
{
    public class CATaskCopyFile : CloudAPITask
    {
        /// <summary>
        /// Listener signature carrying the copied file entry, the source id and the destination
        /// folder id.
        /// </summary>
        public delegate void CopyFileResponse(CARespFile file, long fileId, long destParentFolderId);

        public CopyFileResponse OnCopyFileResponse;


        public override string _getRequestURI()
        {
            return "/copyFile.action";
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

        }
    }
}
