/*
 * Numeric error codes grouped by range: 0 for success, the 1000s for file problems, the 2000s for
 * server, argument and session errors with the 2100s for login and microblog cases, the 3000s for
 * network and response failures, 4000 for a user cancel and 9999 for anything unknown.
 */
namespace CloudAPI_Task
{
    public enum CloudAPIErrorDefine
    {
        APIErrorSuccess = 0,

        APIErrorFileAlreadyExists = 1000,
        APIErrorFileNotFound = 1001,
        APIErrorFileTooLarge = 1002,

        APIErrorInternalError = 2000,
        APIErrorInvalidArgument = 2001,
        APIErrorInvalidPassword = 2002,
        APIErrorInvalidSessionKey = 2003,
        APIErrorInvalidSignature = 2004,
        APIErrorNoSuchUser = 2005,
        APIErrorParentNotFolder = 2006,
        APIErrorUploadFileVerifyFailed = 2007,
        APIErrorUploadFileNotFound = 2008,
        APIErrorUploadFileSaveFailed = 2009,
        APIErrorInvalidVerifyCode = 2100,
        APIErrorSafeAccessLoginTimeout = 2101,
        APIErrorNoMicroblogBind = 2102,
        APIErrorMicroblogAuthFailed = 2103,

        APIErrorRequestTimeOut = 3000,
        APIErrorRequestConnect = 3001,
        APIErrorInvalidResponse = 3002,
        APIErrorNoConnection = 3003,

        APIErrorUserCancelled = 4000,

        APIErrorUnkown = 9999,
    }
}
