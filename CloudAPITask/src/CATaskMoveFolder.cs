/*
 * Move-folder task: POSTs the caller's parameters to /moveFolder.action and reports the moved
 * folder to OnMoveFolderResponse.
 */
using System;


using System.Xml.Linq;


namespace CloudAPI_Task
{
    public class CATaskMoveFolder : CloudAPITask
    {
        public delegate void MoveFolderResponse(object sender,CARespFile file, long fileId, long destParentFolderId, Exception error);

        public MoveFolderResponse OnMoveFolderResponse;


        public override string _getRequestURI()
        {
            return "/moveFolder.action";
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
        /// Builds a folder entry from id, name, rev and createDate when a reply parsed without
        /// error; otherwise it stays null. The ids come from paramDictonary, so folderId and
        /// destParentFolderId must both be present. destParentFolderId must also parse as a number
        /// ("42" gives 42), or the handler throws before any listener is called.
        /// </summary>
        public override void _dealWithResponse(XElement element, Exception error)
        {
            CARespFile file = null;
            if (element != null && error == null)
            {
                file = new CARespFile();
                file.isFile = false;
                file.fileId = ElementHelper.getChildNodeInt64Value(element, "id");                
                file.fileName = ElementHelper.getChildNodeValue(element, "name");
                file.rev = ElementHelper.getChildNodeInt64Value(element, "rev");
                file.createDate = ElementHelper.getChildNodeDateValue(element, "createDate");
            }

            long fileId = Convert.ToInt64(paramDictonary[CloudAPIKeys.KEY_FOLDERID]);
            long destParentFolderId = Int64.Parse(paramDictonary[CloudAPIKeys.KEY_DESTPARENTFOLDERID]);
            if (OnMoveFolderResponse != null) OnMoveFolderResponse(this,file, fileId,destParentFolderId, error);
        }
    }
}
