/*
 * Describes a file to upload: target folder, base file id, name, size, md5, last write time and
 * local path.
 */
using System;

//file request
namespace CloudAPI_Task
{
    public class CAReqUploadFile
    {
        public long parentFolderId { get; set; }
        public long baseFileId { get; set; }
        public string fileName { get; set; }
        public long size { get; set; }
        public string md5 { get; set; }
        public DateTime lastWrite { get; set; }
        public string localPath {get; set;}
    }
}
