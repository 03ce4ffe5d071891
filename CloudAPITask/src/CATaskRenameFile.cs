/*
 * Rename-file task: POSTs the caller's parameters to /renameFile.action and reports the renamed
 * file to OnRenameFileResponse.
 */
using System;


using System.Xml.Linq;


namespace CloudAPI_Task
{
    public class CATaskRenameFile : CloudAPITask
    {
        public delegate void RenameFileResponse(object sender, CARespFile file, long fileId, Exception error);

        public RenameFileResponse OnRenameFileResponse;


        public override string _getRequestURI()
        {
            return "/renameFile.action";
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
        /// Fills a CARespFile from the reply's id, name, createDate, size and rev children only
        /// when a reply parsed and no error occurred; otherwise file stays null. The file id comes
        /// from the request parameters, so listeners get it even on failure. paramDictonary must
        /// hold fileId, or a KeyNotFoundException is thrown before the listener runs.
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
            if (OnRenameFileResponse != null) OnRenameFileResponse(this,file, fileId, error);
            
        }
    }
}
