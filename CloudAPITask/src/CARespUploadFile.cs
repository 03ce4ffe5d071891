/*
 * Upload session reply: the upload id, the address for the data, and a commit address derived from
 * it when none is set.
 */
using System;




//file request
namespace CloudAPI_Task
{
    public class CARespUploadFile
    {
        public long uploadFileId { get; set; }
        public string fileUploadUrl { get; set; }

        string _fileCommitUrl;
        /// <summary>
        /// Lazily builds the commit address from the upload address's host and port, then keeps it
        /// for later reads. For example, host H on port 8080 gives the http scheme with H:8080 and
        /// path /commitUploadFile.action. An explicit set takes priority.
        /// </summary>
        public string fileCommitUrl
        {
            get
            {
                if (String.IsNullOrEmpty(_fileCommitUrl)
                    && !String.IsNullOrEmpty(fileUploadUrl))
                {
                    Uri uri1 = new Uri(fileUploadUrl);
                    _fileCommitUrl = String.Format("http://{0}:{1}/commitUploadFile.action", 
                        uri1.Host, uri1.Port);
                }
                return _fileCommitUrl;
            }
            set
            {
                _fileCommitUrl = value;
            }
        }

        public int fileDataExists { get; set; }
    }
}
