/*
 * Upload reply extended with a size value.
 */

//file request
namespace CloudAPI_Task
{
    public class CARespUploadFileStatus : CARespUploadFile
    {
        public long size { get; set; }
    }
}
