/*
 * Base request task that turns a subclass's hooks into one signed HTTP call and hands the parsed
 * reply back. ThreadProc checks connectivity and the session key. _HttpRequest then builds the URL
 * from the server address, request path and paramDictonary, adds the Date, Signature, sessionKey
 * and task headers, and starts the WebClient call chosen by _httpRequestType. Every completion
 * handler funnels into responseCompleted, which counts downloaded characters, parses the XML and
 * turns an error root into an Exception. onThreadDealWithResponse then runs _dealWithResponse on
 * the UI dispatcher thread, and all tasks share APIUtil's session fields and dataflow counters.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Xml.Linq;


using CommonLibrary.NetWork;

using System.Windows;


namespace CloudAPI_Task
{
    public class CloudAPITask : ICloudAPITaskBehavior
    {
  

        // http;
        WebClient webClient = null;

        //http parameters
        public Dictionary<string, string> paramDictonary { get; set; }
        /// <summary>
        /// Signature used to marshal the reply onto the dispatcher thread through BeginInvoke.
        /// </summary>
        private delegate void DealWithResponseDelegate(XElement element, Exception error);

        /// <summary>
        /// Source data for PUT uploads; it travels as the user state of OpenWriteAsync and is read
        /// in webclient_OpenWriteCompleted, which leaves it open.
        /// </summary>
        public Stream httpStreamBody { get; set; }

        /// <summary>
        /// Byte position in httpStreamBody where copying starts, so an upload can resume partway
        /// through the data.
        /// </summary>
        public long startOffset { get; set; }

        public CloudAPITask() : base()
        {
            paramDictonary = new Dictionary<string, string>();
        }

        /// <summary>
        /// Joins the server address from APIUtil with the task's path, appending a path such as
        /// /renameFile.action directly with no separator added.
        /// </summary>
        public override string _getUrl()
        {
            string url = String.Format("{0}{1}", APIUtil.getAPIServerUrl(), _getRequestURI());
            return url;
        }

       
        public override HttpRequestType _httpRequestType()
        {
            return HttpRequestType.HttpRequestGet;
        }
        public override string _getRequestURI()
        {
            return null;
        }

        /// <summary>
        /// Builds the query string in the dictionary's enumeration order, escaping keys and values;
        /// a null dictionary gives an empty string. Example: fileId=12 then fileName=a b gives
        /// ?fileId=12&amp;fileName=a%20b. If the first included value is null or empty, the loop
        /// stops and the result is empty; after that, empty values are skipped one by one. Ignored
        /// keys never count as the first one.
        /// </summary>
        public override string _getRequestParams()
        {
            string requestParams = String.Empty;
            int index = 0;

            if (paramDictonary == null)
            {
                return requestParams;
            }

            foreach (string key in paramDictonary.Keys)
            {

                if (_ignoreParamKey(key))
                {
                    continue;
                }

                string encodedValue = paramDictonary[key];
                //check if value is empty
                if (index == 0)
                {
                    if (String.IsNullOrEmpty(encodedValue))
                    {
                        break;
                    }
                    requestParams += String.Format("?{0}={1}", Uri.EscapeDataString(key),
                        Uri.EscapeDataString(encodedValue));
                }
                else
                {
                    if (string.IsNullOrEmpty(encodedValue))
                    {
                        continue;
                    }
                    requestParams += String.Format("&{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(encodedValue));
                }
                index++;
            }
            return requestParams;
        }

        /// <summary>
        /// Hook for subclasses to drop a key from the query string while keeping it in
        /// paramDictonary for reply handling.
        /// </summary>
        public override bool _ignoreParamKey(string key)
        {
            return false;
        }

        /// <summary>
        /// By default every request carries a Signature header and a session key; subclasses
        /// override these to opt out.
        /// </summary>
        public override bool _needSignature()
        {
            return true;
        }

        public override bool _needSessionKey()
        {
            return true;
        }

        public override string _getHTTPBody()
        {
            return null;
        }

        public override Stream _getHTTPStreamBody()
        {
            return null;
        }

        public override string _getMethod()
        {
            return "GET";
        }

        public override Dictionary<string, string> _getHeaders()
        {
            return null;
        }

        public override void _dealWithResponse(XElement element, Exception error)
        {
        }

        public override void _UploadFileProgress(long progress)
        {
        }

        /// <summary>
        /// Full request address: server, path and query string. For GET requests _HttpRequest
        /// appends a random r parameter to this later.
        /// </summary>
        public string getUrl()
        {
            string url = String.Format("{0}{1}", _getUrl(), _getRequestParams());
            return url;
        }

        /// <summary>
        /// Builds the outgoing headers in a fixed order: Date, then Signature, then sessionKey,
        /// then the task's own. The one date string is both sent and signed, so the signed date
        /// matches the sent header. Dictionary.Add throws on a repeated name, so task headers must
        /// not reuse these three keys.
        /// </summary>
        public Dictionary<string, string> getHeaders()
        {
            
            Dictionary<string, string> headers = new Dictionary<string, string>();
            string dateString = APIUtil.GMTString(DateTime.Now);
            headers.Add(CloudAPIKeys.KEY_DATE, dateString);
            if (_needSignature() == true)
            {
                string signature = getSignature(dateString);
                // A null signature simply leaves the header out, and the request still goes ahead.
                if (signature != null)
                {
                    headers.Add(CloudAPIKeys.KEY_SIGNATURE, signature);
                }
            }
            // The session key header is skipped while no session exists, even for tasks that ask
            // for it; ThreadProc rejects that case when it is the entry point.
            if (_needSessionKey() == true && APIUtil.sessionKey != null)
            {
                headers.Add(CloudAPIKeys.KEY_SESSIONKEY, APIUtil.sessionKey);
            }

            Dictionary<string, string> taskHeaders = _getHeaders();
            if (taskHeaders != null)
            {
                foreach (string headerkey in taskHeaders.Keys)
                {
                    headers.Add(headerkey, taskHeaders[headerkey]);
                }
            }
            return headers;
        }

        public string getMethod()
        {
            string method = _getMethod();
            return method;
        }

        /// <summary>
        /// Collects the values the signature covers (session key, method, request path, date and
        /// session secret) and passes them to APIUtil.getSignature. Only the path is signed, so
        /// query parameters and the r value added for GET requests do not change it.
        /// </summary>
        public string getSignature(string GMTDateString)
        {
            Dictionary<string, string> headersDic = new Dictionary<string, string>();
            headersDic.Add("sessionKey", APIUtil.sessionKey);
            headersDic.Add("Operate", _getMethod());
            headersDic.Add("RequestURI", _getRequestURI());
            headersDic.Add("Date", GMTDateString);
            headersDic.Add("sessionSecret", APIUtil.sessionSecret);
            string signature = APIUtil.getSignature(headersDic);

            return signature;
        }

        public Stream getHTTPStreamBody()
        {
            Stream body = _getHTTPStreamBody();

            return body;
        }

        //3 Http process
        public void cancelHttpRequest()
        {
            if (webClient != null)
            {
                webClient.CancelAsync();
            }
        }

        /// <summary>
        /// Sends the request asynchronously and returns at once; the reply arrives through one of
        /// the completion handlers below.
        /// </summary>
        public override void _HttpRequest()
        {
            String requestUri = this.getUrl();
            IDictionary<string, string> headers = this.getHeaders();
            // GET, POST, PUT, DELETE
            string method = this.getMethod();
            // Http Request, WebClient
            HttpRequestType type = this._httpRequestType();

            // A fresh client per call keeps handlers from earlier requests off this one.
            webClient = new WebClient();

           
            if (headers != null)
            {
                foreach (string key in headers.Keys)
                {
                    string value = headers[key];
                    webClient.Headers[key] = value;
                }
            }
            

            // POST with an empty body, since all parameters are already in the query string.
            if (type == HttpRequestType.HttpRequestPostString)
            {
                webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(uploadStringCompleted);
                webClient.UploadStringAsync(new Uri(requestUri), "");
            }
            else if (type == HttpRequestType.HttpRequestPutWriteData)
            {
                // PUT: passing httpStreamBody as user state lets the open-write handler find the
                // data to copy.
                webClient.OpenWriteCompleted += new OpenWriteCompletedEventHandler(webclient_OpenWriteCompleted);
                webClient.OpenWriteAsync(new Uri(requestUri), "PUT", httpStreamBody);
            }
            else
            {
                // A new GUID as r makes every GET address unique, so no stored reply is reused;
                // for example, action?fileId=7 becomes action?fileId=7&r= followed by the GUID. It
                // is added after signing and does not affect the signature.
                requestUri = requestUri + (requestUri.Contains("?") ? "&r=" : "?r=") + System.Guid.NewGuid().ToString();
                webClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(dealWithResponse);
                webClient.DownloadStringAsync(new Uri(requestUri));
            }
        }

        /// <summary>
        /// Entry point taking a single object argument, matching the thread pool callback shape. A
        /// missing network or, when required, an empty session key is reported straight to
        /// _dealWithResponse without sending anything. If both checks fail, the session key error
        /// wins because it is assigned last.
        /// </summary>
        public void ThreadProc(Object stateInfo)
        {
            CloudAPIError error = null;
            if (UtilNetWork.IsNetWorkConnected() == false)
            {
                error = CloudAPIError.errorWithCode(CloudAPIErrorDefine.APIErrorNoConnection);
            }

            if (_needSessionKey() == true)
            {
                String sessionKey = APIUtil.sessionKey;
                if (String.IsNullOrEmpty(sessionKey) == true)
                {
                    error = CloudAPIError.errorWithCode(CloudAPIErrorDefine.APIErrorInvalidSessionKey);
                }
            }

            // error
            if (error != null)
            {
                onThreadDealWithResponse(null, error);
                return;
            }

            //http request
            this._HttpRequest();
        }

        /// <summary>
        /// Runs on the dispatcher thread and hands the result to the subclass.
        /// </summary>
        void onMainThreadDealWithResponse(XElement element, Exception error)
        {
            _dealWithResponse(element, error);
        }

        public void RequestHttp()
        {
        }

        /// <summary>
        /// Common tail for every request style. On success, the reply length in characters is added
        /// to APIUtil.downloadDataflow and the text is parsed. A root named error becomes an
        /// Exception carrying its message child, while the element is still passed on. An empty
        /// reply leaves element null, and a reply that does not parse is passed on as the error.
        /// </summary>
        private void responseCompleted(object sender, Exception error, string xmlstr)
        {

            XElement element = null;

            if (error != null)
            {
                if (error.GetType().Name == "WebException")
                {
                    WebException we = (WebException)error;
                    HttpWebResponse httpResponse = (HttpWebResponse)we.Response;
                    if (httpResponse != null)
                    {
                    }
                }
            }
            else
            {
                // get all the header key-value pairs
                WebClient wc = (WebClient)sender;
                if (wc != null)
                {
                    WebHeaderCollection headers = wc.ResponseHeaders;
                }

                try
                {
                    if (!String.IsNullOrEmpty(xmlstr))
                    {
                        APIUtil.downloadDataflow += xmlstr.Length;
                        // load xml
                        element = XElement.Parse(xmlstr);
                        if (element != null && element.Name.ToString().Equals("error"))
                        {
                            string errormsg = ElementHelper.getChildNodeValue(element, "message");
                            error = new Exception(errormsg);
                        }
                    }
                }
                catch (Exception xmlerror)
                {
                    error = xmlerror;
                }
            }

            onThreadDealWithResponse(element, error);
        }

        /// <summary>
        /// Runs the handler directly when already on the UI thread and otherwise queues it on the
        /// dispatcher, so every reply delivered here reaches _dealWithResponse on that thread.
        /// </summary>
        private void onThreadDealWithResponse(XElement element, Exception error)
        {
            if (Deployment.Current.Dispatcher.CheckAccess())
            {
                onMainThreadDealWithResponse(element, error);
            }
            else
            {
                Deployment.Current.Dispatcher.BeginInvoke(new DealWithResponseDelegate(onMainThreadDealWithResponse), element, error);
            }
        }


        /// <summary>
        /// Result is read only when Error is null, because reading it after a failed call throws.
        /// </summary>
        public void dealWithResponse(object sender, DownloadStringCompletedEventArgs e)
        {

            if (e.Cancelled == true)
            {
                return;
            }

            Exception error = e.Error;

            string xmlstr = (error == null) ? e.Result : String.Empty;

            responseCompleted(sender, error, xmlstr);
        }

        private void uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {

            if (e.Cancelled == true)
            {
                return;
            }

            Exception error = e.Error;

            string xmlstr = (error == null) ? e.Result : String.Empty;

            responseCompleted(sender, error, xmlstr);
        }

        /// <summary>
        /// Copies httpStreamBody from startOffset into the request stream in 4096-byte chunks,
        /// reporting progress and adding each chunk to APIUtil.uploadDataflow. Progress counts only
        /// the bytes sent in this request, so with startOffset 8192 the first call reports 4096.
        /// Closing the request stream completes the upload. The PUT reply body is not read, so
        /// responseCompleted gets an empty string and _dealWithResponse receives a null element plus
        /// the error, if any. The source stream stays open, so a resumed upload can read it again.
        /// </summary>
        private void webclient_OpenWriteCompleted(object sender, OpenWriteCompletedEventArgs e)
        {
            if (e.Cancelled == true)
            {
                return;
            }

            // Result is read only when Error is null, because reading it after a failed call throws.
            if (e.Error != null)
            {
                responseCompleted(null, e.Error, string.Empty);
                return;
            }

            Stream fileStream = e.UserState as Stream;
            Stream requestStream = e.Result;
            byte[] buffer = new byte[4096];
            int readFileLength = 0;

            fileStream.Seek(startOffset, SeekOrigin.Begin);
            int totalReadLength = 0;
            while ((readFileLength = fileStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                requestStream.Write(buffer, 0, readFileLength);
                totalReadLength += readFileLength;
                _UploadFileProgress(totalReadLength);

                APIUtil.uploadDataflow += readFileLength;
            }
            Exception error = null;
            try
            {
                requestStream.Close();
            }
            catch (Exception closeError)
            {
                error = closeError;
            }
            // Closing the stream already disposed the reply, so there are no headers to read.
            responseCompleted(null, error, string.Empty);
        }

    }
}
