/*
 * Shared string names for HTTP headers, query parameters and reply fields, so each name is spelled
 * once across the tasks. CloudAPITask.getHeaders reads the header names, the tasks' reply handlers
 * read the id keys, and CATaskDataflowReport reads the dataflow keys.
 */
using System;

namespace CloudAPI_Task
{
    public class CloudAPIKeys
    {
        public const string KEY_APPKEY = "AppKey";

        /// <summary>
        /// Header names that getHeaders sets on every request; the Date value is also fed into the
        /// signature.
        /// </summary>
        public const string KEY_SIGNATURE = "Signature";
        public const string KEY_DATE = "Date";

        /// <summary>
        /// The same names are used literally in getSignature's input dictionary.
        /// </summary>
        public const string KEY_REQUESTURI = "RequestURI";
        public const string KEY_OPERATE = "Operate";

        /// <summary>
        /// Standard HTTP header names used for ranged transfers.
        /// </summary>
        public const string KEY_CONTENTLENGTH = "Content-Length";
        public const string KEY_RANGE = "Range";
        /// <summary>
        /// Custom upload header names, sent as they stand.
        /// </summary>
        public const string KEY_EDRIVEUPLOADFILEID = "Edrive-UploadFileId";
        public const string KEY_EDRIVEUPLOADFILERANGE = "Edrive-UploadFileRange";

        // object
        public const string KEY_KEEPALIVE = "keepAlive";


        /// <summary>
        /// Login and session names. sessionKey is both the header name and a signature input, and
        /// sessionSecret is also a signature input.
        /// </summary>
        public const string KEY_LOGINNAME= "loginName";
        public const string KEY_PASSWORD = "password";
        public const string KEY_SESSIONKEY = "sessionKey";
        public const string KEY_SESSIONSECRET = "sessionSecret";

        /// <summary>
        /// Query parameter names for file and folder requests, written exactly as the server
        /// expects them.
        /// </summary>
        public const string KEY_FILETYPE = "fileType";
        public const string KEY_MEDIATYPE = "mediaType";
        public const string KEY_ICONOPTION = "iconOption";
        public const string KEY_RECURSIVE = "recursive";
        /// <summary>
        /// The rename and share tasks read this back to report which file a reply belongs to, so
        /// its value must be a numeric string.
        /// </summary>
        public const string KEY_FILEID = "fileId";
        public const string KEY_PARENTFOLDERID = "parentFolderId";
        public const string KEY_RELATIVEPATH = "relativePath";
        public const string KEY_FOLDERNAME = "folderName";
        public const string KEY_BASEFILEID = "baseFileId";
        public const string KEY_FILENAME = "fileName";
        public const string KEY_SIZE = "size";
        public const string KEY_MEDIAATTR = "mediaAttr";
        public const string KEY_PAGENUM = "pageNum";
        public const string KEY_PAGESIZE = "pageSize";
        public const string KEY_MD5 = "md5";
        public const string KEY_LASTWRITE = "lastWrite";
        public const string KEY_LOCALPATH = "localPath";

        public const string KEY_UPLOADFILEID = "uploadFileId";
        public const string KEY_FILEUPLOADURL = "fileUploadUrl";
        /// <summary>
        /// Read back by the folder move and folder delete tasks.
        /// </summary>
        public const string KEY_FOLDERID = "folderId";
        public const string KEY_DESTFOLDERNAME = "destFolderName";
        public const string KEY_DESTFILENAME = "destFileName";
        /// <summary>
        /// Both move tasks read this with Int64.Parse, so a missing or non-numeric value throws in
        /// the reply handler.
        /// </summary>
        public const string KEY_DESTPARENTFOLDERID = "destParentFolderId";
        public const string KEY_SHAREMOBILE = "shareMobile";
        public const string KEY_SHAREEMAIL = "shareEmail";

        /// <summary>
        /// Upload flow field names, matching the properties of the upload request and reply
        /// classes.
        /// </summary>
        public const string KEY_FILECOMMITURL = "fileCommitUrl";
        public const string KEY_INPUTSTREAM = "inputStream";

        /// <summary>
        /// Reply field names; the reply handlers pass matching string literals such as id,
        /// createDate and rev to ElementHelper.
        /// </summary>
        public const string KEY_DOWNLOADURL = "downloadUrl";
        public const string KEY_ID = "id";
        public const string KEY_CREATEDATE = "createDate";

        public const string KEY_REV = "rev";
        public const string KEY_ICONSMALLURL ="iconSmallUrl";
        public const string KEY_ICONMEDIUMURL = "iconMediumUrl";
        public const string KEY_ICONLARGEURL = "iconLargeUrl";
        public const string KEY_FILELIST = "fileList";
        public const string KEY_SHAREDATE = "shareDate";
        public const string KEY_OWNERACCOUNT = "ownerAccount";

        /// <summary>
        /// Account profile field names.
        /// </summary>
        public const string KEY_HEADPORTRAIT = "headPortrait";
        public const string KEY_NICKNAME = "nickname";
        public const string KEY_GENDER = "gender";
        public const string KEY_BIRTHDAY = "birthday";
        public const string KEY_REALNAME = "realname";
        public const string KEY_MOBILE = "mobile";
        public const string KEY_EMAIL = "email";

        public const string KEY_IDNUMBER = "idNumber";
        public const string KEY_SAFEMOBILE = "safeMobile";
        public const string KEY_SAFEMOBILEVERIFYCODE = "safeMobileVerifyCode";
         public const string KEY_SRCURL = "srcUrl";
         public const string KEY_ACCESSKEY = "accessKey";

         /// <summary>
         /// Client and feedback field names.
         /// </summary>
         public const string KEY_COMMITMODE = "commitMode";
         public const string KEY_CLIENTTYPE = "clientType";
         public const string KEY_NETWORKACCESSMODE = "networkAccessMode";
         public const string KEY_TELECOMSOPERATOR = "telecomsOperator";
         public const string KEY_NAME = "name";
         public const string KEY_QQ = "qq";
         public const string KEY_FEEDBACK = "feedback";

         public const string KEY_MICROBLOGCODE = "microblogCode";
         public const string KEY_MICROBLOGUSERNAME = "microblogUsername";         
         public const string KEY_MICROBLOGPASSWORD = "microblogPassword";         
         public const string KEY_SHAREFILEMSG = "shareFileMsg";

         /// <summary>
         /// If either dataflow key is present in a report's parameters, CATaskDataflowReport sends
         /// only the parameters it was given and does not append its counters.
         /// </summary>
         public const string KEY_UPLOADDATAFLOW = "uploadDataflow";
         public const string KEY_DOWNLOADDATAFLOW = "downloadDataflow";
         public const string KEY_UPLOADFILECOUNT = "uploadFileCount";
         public const string KEY_DOWNLOADFILECOUNT = "downloadFileCount";


         /// <summary>
         /// Device and client identification field names.
         /// </summary>
         public const string KEY_VERSION = "version";
         public const string KEY_MODEL = "model";
         public const string KEY_OSFAMILY = "osFamily";
         public const string KEY_OSVERSION = "osVersion";
         public const string KEY_CLIENTSN = "clientSn";
    }
}
