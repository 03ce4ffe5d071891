/*
 * Creates a folder with a POST to /createFolder.action and reports the result through
 * OnCreateFolderResponse. An error-free reply becomes a folder CARespFile. The callback also gets
 * the relativePath and parentFolderId read back from paramDictonary, so each reply can be matched
 * to the request that produced it.
 */
using System;
using System.Xml.Linq;



namespace CloudAPI_Task
{
    public class CATaskCreateFolder:CloudAPITask
    {
        public delegate void CreateFolderResponse(object sender, string relativePath, CARespFile folder, long destParentFolderId, Exception error);
        public CreateFolderResponse OnCreateFolderResponse;

        #region public override

        public override string _getRequestURI()
        {
            return "/createFolder.action";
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
            // On an error or an empty reply the folder stays null, but the callback still fires
            // with the error.
            if (null != element && null == error)
            {
                file = new CARespFile();
                file.isFile = false;
                file.fileId = ElementHelper.getChildNodeInt64Value(element, "id");
                file.fileName = ElementHelper.getChildNodeValue(element, "name");
                file.rev = ElementHelper.getChildNodeInt64Value(element, "rev");

                file.createDate = ElementHelper.getChildNodeDateValue(element, "createDate");
            }

            if (null != OnCreateFolderResponse)
            {
                // parentFolderId must be a valid integer string in paramDictonary, or Int64.Parse
                // throws before the handler runs.
                OnCreateFolderResponse(this, paramDictonary["relativePath"], 
                    file, 
                    Int64.Parse(paramDictonary["parentFolderId"]), 
                    error);
            }
        }

        #endregion
    }
}
