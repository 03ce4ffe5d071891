/*
 * Identifies each kind of API task. Apart from TaskNone at -1, the members count up from 0, so
 * CATaskUserLogin is 0 and CATaskDataflowReport is 19. Inserting a member renumbers every member
 * after it.
 */
namespace CloudAPI_Task
{
    public enum TaskType
    {
        TaskNone = -1,

        CATaskUserLogin,
        CATaskListFiles,
        CATaskCreateFolder,
        
        CATaskGetUploadFileStatus,
        CATaskCreateUploadFile,
        CATaskUploadFileData,
        CATaskCommitUploadFile,
        
        
        CATaskDeleteFile,
        CATaskDeleteFolder,
        CATaskRenameFile,
        CATaskRenameFolder,
        CATaskMoveFile,
        CATaskMoveFolder,
        CATaskCopyFile,

        CATaskGetUserInfo,
        CATaskListMediaFiles,
        CATaskUserLogout,
        CATaskKeepUserSession,
        CATaskShareFile,
        CATaskDataflowReport,
    }
}
