/*
 * Move-file task: POSTs the caller's parameters to /moveFile.action and reports the moved file to
 * OnMoveFileResponse.
 */
using System;


using System.Xml.Linq;


namespace CloudAPI_Task
{
    public class CATaskMoveFile : CloudAPITask
    {
        public delegate void MoveFileResponse(object sender,CARespFile file, long fileId, long destParentFolderId, Exception error);

        public MoveFileResponse OnMoveFileResponse;


        public override string _getRequestURI()
        {
            return "/moveFile.action";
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
        /// Fills a file entry from id, name, createDate, size and rev when a reply parsed without
        /// error; otherwise it is null. The source id and destination folder come from
        /// paramDictonary, so fileId and destParentFolderId must both be present.
        /// destParentFolderId must also parse as an integer, or the handler throws before the
        /// listener runs.
        /// </summary>
        public override void _dealWithResponse(XElement element, Exception error)
        {
            CARespFile file = null;
            if (element != null && error == null)
            {
                file = new CARespFile();
                file.isFile = true;
                file.fileId = ElementHelper.getChildNodeInt64Value(element, "id");
                file.fileName = ElementHelper.getChildNodeValue(element, "name");
                file.createDate = ElementHelper.getChildNodeDateValue(element, "createDate");
                file.md5 = ElementHelper.getChildNodeValue(element, "md5");
                file.fileSize = ElementHelper.getChildNodeInt64Value(element, "size");
                file.rev = ElementHelper.getChildNodeInt64Value(element, "rev");
            }

            long fileId = Convert.ToInt64(paramDictonary[CloudAPIKeys.KEY_FILEID]);
            long destParentFolderId = Int64.Parse(paramDictonary[CloudAPIKeys.KEY_DESTPARENTFOLDERID]);
            if (OnMoveFileResponse != null) OnMoveFileResponse(this,file, fileId, destParentFolderId, error);
        }
     }
}
