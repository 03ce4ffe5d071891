/*
 * Commit request carrying the same fields as the upload reply, including its derived commit
 * address.
 */

//file request
namespace CloudAPI_Task
{
    public class CAReqCommitUploadFile : CARespUploadFile
    {
    
    }
}
