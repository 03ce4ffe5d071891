/*
 * Delete-folder task: POSTs the caller's parameters to /deleteFolder.action and reports the
 * outcome.
 */
using System;


using System.Xml.Linq;


namespace CloudAPI_Task
{
    public class CATaskDeleteFolder : CloudAPITask
    {
        public delegate void DeleteFolderResponse(object sender,long folderId, Exception error);

        public DeleteFolderResponse OnDeleteFolderResponse;


        public override string _getRequestURI()
        {
            return "/deleteFolder.action";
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
        /// Only the folder id from the request and the error are passed on. The reply body is not
        /// read, and a missing folderId key throws.
        /// </summary>
        public override void _dealWithResponse(XElement element, Exception error)
        {
            long fileId = Convert.ToInt64(paramDictonary[CloudAPIKeys.KEY_FOLDERID]);
            if (OnDeleteFolderResponse != null) OnDeleteFolderResponse(this,fileId, error);
        }
    }
}
