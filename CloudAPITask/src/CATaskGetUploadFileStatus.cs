/*
 * Asks the server by GET for the state of an earlier upload and turns the reply's child nodes into
 * a CARespUploadFileStatus for the caller's handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;



namespace CloudAPI_Task
{
    public class CATaskGetUploadFileStatus : CloudAPITask
    {
        public delegate void GetUploadFileStatusResponse(CARespUploadFileStatus uploadFileStatus, Exception error);
        public CATaskGetUploadFileStatus.GetUploadFileStatusResponse OnGetUploadFileStatusResponse;

        public override String _getRequestURI()
        {
            return "/getUploadFileStatus.action";
        }

        public override string _getMethod()
        {
            return "GET";
        }
        
        public override void _dealWithResponse(XElement element, Exception error)
        {
            CARespUploadFileStatus result = null;
            // The result stays null unless a reply element arrived with no error. The handler
            // therefore sees either a filled object with a null error or a null object.
            if (element != null && error == null)
            {
                result = new CARespUploadFileStatus();
                // Each field is read by child-node name, with the ElementHelper call chosen to
                // match its type: Int64, string or int.
                result.uploadFileId = ElementHelper.getChildNodeInt64Value(element, "uploadFileId");
                result.fileUploadUrl = ElementHelper.getChildNodeValue(element, "fileUploadUrl");
                result.fileCommitUrl = ElementHelper.getChildNodeValue(element, "fileCommitUrl");
                result.fileDataExists = ElementHelper.getChildNodeIntValue(element, "fileDataExists");
                result.size = ElementHelper.getChildNodeInt64Value(element, "size");
            }

            OnGetUploadFileStatusResponse(result, error);
        }
    }
}
