/*
 * Defines the contract every request task fills in: its path and query string, which parameters to
 * leave out, the HTTP method, extra headers and body, and whether signing and a session key apply.
 * It also sets which send style to use and how the parsed XML reply or error is handled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

using CommonLibrary.NetWork;

namespace CloudAPI_Task
{
    public abstract class ICloudAPITaskBehavior
    {
        public abstract string _getUrl();
        public abstract string _getRequestURI();
        public abstract string _getRequestParams();
        public abstract bool _ignoreParamKey(string key);
        public abstract string _getHTTPBody();
        public abstract Stream _getHTTPStreamBody();
        public abstract string _getMethod();
        public abstract Dictionary<string, string> _getHeaders();
        public abstract bool _needSignature();
        public abstract bool _needSessionKey();
        public abstract void _dealWithResponse(XElement element, Exception error);
        public abstract HttpRequestType _httpRequestType();
        public abstract void _HttpRequest();
        public abstract void _UploadFileProgress(long progress);
    }
}
