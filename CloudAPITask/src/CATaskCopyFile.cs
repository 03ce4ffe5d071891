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

        /// <summary>
        /// Hands the copy on to the listener; the entry is null when the copy failed.
        /// </summary>
        public override void _dealWithResponse(XElement element, Exception error)
        {
            CARespFile file = null;
            if (element != null && error == null)
            {
                file = new CARespFile();
                file.fileId = ElementHelper.getChildNodeInt64Value(element, "id");
                file.fileName = ElementHelper.getChildNodeValue(element, "name");
                file.createDate = ElementHelper.getChildNodeDateValue(element, "createDate");
                file.md5 = ElementHelper.getChildNodeValue(element, "md5");
                file.fileSize = ElementHelper.getChildNodeInt64Value(element, "size");
                file.rev = ElementHelper.getChildNodeInt64Value(element, "rev");
            }

            long fileId = Convert.ToInt64(paramDictonary[CloudAPIKeys.KEY_FILEID]);
            long destParentFolderId = Int64.Parse(paramDictonary[CloudAPIKeys.KEY_DESTPARENTFOLDERID]);
            if (OnCopyFileResponse != null) OnCopyFileResponse(file, fileId, destParentFolderId);
        }
    }
}
