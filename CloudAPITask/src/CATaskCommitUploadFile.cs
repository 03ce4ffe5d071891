/*
 * Commits an upload by posting the upload id to the commit URL, both read from paramDictonary,
 * then turns the XML reply into a CARespFile for OnCommitUploadFileResponse. The "fileCommitUrl"
 * and "uploadFileId" keys must be set before the request is built.
 */
using System;
using System.Xml.Linq;





namespace CloudAPI_Task
{
    public class CATaskCommitUploadFile : CloudAPITask
    {
        public delegate void CommitUploadFileResponse(CARespFile file);
        public CommitUploadFileResponse OnCommitUploadFileResponse;

        #region public override
        public override string _getUrl()
        {
            return paramDictonary["fileCommitUrl"];
        }

        public override string _getRequestURI()
        {
            // Uri.LocalPath keeps only the path of fileCommitUrl and drops the scheme, host and
            // query string.
            Uri url = new Uri(this._getUrl());
            return url.LocalPath;
        }

        public override string _getMethod()
        {
            return "POST";
        }

        public override HttpRequestType _httpRequestType()
        {
            return HttpRequestType.HttpRequestPostString;
        }

        public override string _getRequestParams()
        {
            // An upload id of 42 yields the string "?uploadFileId=42".
            string httpBodyStr = String.Format("?{0}={1}", 
                "uploadFileId", paramDictonary["uploadFileId"]);
            return httpBodyStr;
        }

        public override void _dealWithResponse(XElement element, Exception error)
        {
            CARespFile myFile = null;
            if (null != element && null == error)
            {
                myFile = new CARespFile();
                // Child elements are read directly, so a missing id, name, md5, size or rev
                // element throws instead of giving a default.
                myFile.fileId = Int64.Parse(element.Element("id").Value);
                myFile.isFile = true;
                myFile.fileName = element.Element("name").Value;
                DateTime createDate;
                // If createDate does not parse, TryParse leaves DateTime.MinValue, unlike
                // ElementHelper, which gives the current time.
                DateTime.TryParse(element.Element("createDate").Value, out createDate);
                myFile.createDate = createDate;
                myFile.md5 = element.Element("md5").Value;
                myFile.fileSize = Convert.ToInt64(element.Element("size").Value);
                myFile.rev = Convert.ToInt64(element.Element("rev").Value);
            }

            // Receives null on failure; there is no null check, so the delegate must be assigned
            // before a reply is handled.
            OnCommitUploadFileResponse(myFile);
        }

        #endregion

    }
}
