/*
 * Describes one chunk upload: upload id, start offset, length, source stream and destination
 * address.
 */
using System.IO;

//file request
namespace CloudAPI_Task
{
    public class CAReqUploadFileData
    {
        public long uploadFileId { get; set; }

        public long startOffset { get; set; }
        public long contentLength { get; set; }
        public Stream inputStream { get; set; }

        public string fileUploadUrl { get; set; }

    }
}
