/*
 * Renames a folder with a POST to /renameFolder.action and reports the renamed folder through
 * OnRenameFolderResponse, together with the folderId from paramDictonary. On an error or an empty
 * reply the folder argument is null, but folderId and the error are still passed.
 */
using System;
using System.Xml.Linq;




namespace CloudAPI_Task
{
    public class CATaskRenameFolder: CloudAPITask
    {
        public delegate void RenameFolderResponse(object sender, CARespFile folder, long folderId, Exception error);
        public RenameFolderResponse OnRenameFolderResponse;

        #region public override

        public override string _getRequestURI()
        {
            return "/renameFolder.action";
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
            CARespFile file = null;
            if (null != element && null == error)
            {
                file = new CARespFile();
                file.isFile = false;
                file.fileId = ElementHelper.getChildNodeInt64Value(element, "id");
                file.fileName = ElementHelper.getChildNodeValue(element, "name");
                file.rev = ElementHelper.getChildNodeInt64Value(element, "rev");

                file.createDate = ElementHelper.getChildNodeDateValue(element, "createDate");
            }
            // Read whether or not the call succeeded, so the handler can tie even a failed reply
            // to the folder it targeted.
            Int64 folderId = Convert.ToInt64(paramDictonary["folderId"]);

            if (null != OnRenameFolderResponse)
            {
                OnRenameFolderResponse(this, file, folderId, error);
            }
        }

        #endregion
    }
}
