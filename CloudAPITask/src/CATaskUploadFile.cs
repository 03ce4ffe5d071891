/*
 * Describes the small-file upload: a POST whose body is written file data, sent to
 * /uploadSmallFile.action on the host in the CLOUD_API_URL environment variable or a built-in
 * default host.
 */
using System;


using System.Security.Cryptography;

namespace CloudAPI_Task
{
    public class CATaskUploadFile : CloudAPITask
    {
        #region public override
        public override string _getUrl()
        {
            string server = Environment.GetEnvironmentVariable("CLOUD_API_URL") ?? "http://upload.cloud.example";
            return server + "/uploadSmallFile.action";
        }

        public override string _getRequestURI()
        {
            // Only the path is kept, so a server value ending in /api gives
            // /api/uploadSmallFile.action.
            Uri url = new Uri(this._getUrl());
            return url.LocalPath;
        }
        
        public override string _getMethod()
        {
            return "POST";
        }

        public override HttpRequestType _httpRequestType()
        {
            return HttpRequestType.HttpRequestPutWriteData;
        }
        #endregion
    }
}
