using System;


using System.Security.Cryptography;

namespace CloudAPI_Task
{
    public class CATaskUploadFile : CloudAPITask
    {
        #region public override
        public override string _getUrl()
        {
            return "http://upload.cloud.example/uploadSmallFile.action";
        }

        public override string _getRequestURI()
        {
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
