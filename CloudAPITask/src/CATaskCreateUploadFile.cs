/*
 * Registers a new upload with a POST to /createUploadFile.action and hands the upload id, data
 * URL, commit URL and data-exists flag to OnCreateUploadFileResponse as a CARespUploadFile.
 */
using System;
using System.Xml.Linq;





namespace CloudAPI_Task
{
    public class CATaskCreateUploadFile : CloudAPITask
    {
        public delegate void CreateUploadFileResponse( CARespUploadFile uploadFile);
        public CreateUploadFileResponse OnCreateUploadFileResponse;

        #region public override

        public override string _getRequestURI()
        {
            return "/createUploadFile.action";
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
            CARespUploadFile file = null;
            // Only error is tested here, so the reply element must be non-null whenever error is
            // null.
            if (null == error)
            {
                file = new CARespUploadFile();
                file.uploadFileId =  Int64.Parse( element.Element("uploadFileId").Value);
                file.fileUploadUrl = element.Element("fileUploadUrl").Value;
                // fileCommitUrl goes through ElementHelper and becomes an empty string if absent,
                // while the other three fields throw when their element is missing.
                file.fileCommitUrl = ElementHelper.getChildNodeValue(element, "fileCommitUrl");
                file.fileDataExists = Int32.Parse( element.Element("fileDataExists").Value);
            }

            // Receives null on error, and there is no null check, so the delegate must be set.
            OnCreateUploadFileResponse(file);
        }

        #endregion
    }
}
