/*
 * Sends one block of file content by PUT to the upload URL the server issued. The target comes
 * from the fileUploadUrl parameter, and the remaining parameters become request headers.
 * CloudAPI.uploadFileData sets the body stream and start offset on the task before queuing it.
 * Progress reports may arrive off the UI thread and are moved onto the dispatcher before the
 * handler runs, while the final outcome is a single true or false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;



namespace CloudAPI_Task
{
    public class CATaskUploadFileData : CloudAPITask
    {
        public delegate void UploadFileDataResponse(bool result);
        public delegate void UploadFileProgressChanged(object sender, Int64 size);
        public CATaskUploadFileData.UploadFileDataResponse OnUploadFileDataResponse;
        public CATaskUploadFileData.UploadFileProgressChanged OnUploadFileProgressChanged;

        public override String _getUrl()
        {
            return paramDictonary["fileUploadUrl"];
        }

        public override String _getRequestURI()
        {
            string url = _getUrl();
            Uri uri = new Uri(url);
            // Only the path of the upload URL is kept, dropping host and query; a URL with path
            // /up/put and query ?id=1 gives /up/put. LocalPath also unescapes percent-encoded
            // characters.
            return uri.LocalPath;
        }

        public override string _getMethod()
        {
            return "PUT";
        }

        public override HttpRequestType _httpRequestType()
        {
            return HttpRequestType.HttpRequestPutWriteData;
        }

        public override Dictionary<string, string> _getHeaders()
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            foreach (string key in paramDictonary.Keys)
            {
                // Every parameter except the stream placeholder and the URL becomes a header. For
                // a request built by CloudAPI.uploadFileData, that leaves Edrive-UploadFileId,
                // Content-Length and Edrive-UploadFileRange.
                if (!key.Equals("inputStream") && !key.Equals("fileUploadUrl"))
                {
                    headers.Add(key, paramDictonary[key]);
                }
            }
            return headers;
        }

        public override String _getRequestParams()
        {
            // No parameter string is returned, because the file data is supplied through
            // httpStreamBody.
            return null;
        }



        public override void _dealWithResponse(XElement element, Exception error)
        {
            // The result is true exactly when no error was reported; the reply element is not
            // inspected.
            bool result = error == null ? true : false;
            OnUploadFileDataResponse(result);
        }

        private delegate void ProgressChangedDelegate(object sender, Int64 progress);

        public override void _UploadFileProgress(Int64 size)
        {
            // On the dispatcher thread the handler runs at once. Otherwise BeginInvoke queues the
            // call on the dispatcher and returns without waiting.
            if (Deployment.Current.Dispatcher.CheckAccess())
            {
                OnUploadFileProgressChanged(this, size);
            }
            else
            {
                Deployment.Current.Dispatcher.BeginInvoke(new ProgressChangedDelegate(onMainThreadUploadFileProgress), this, size);
            }
        }

        // Reads the handler on the dispatcher thread, where the caller attaches it.
        void onMainThreadUploadFileProgress(object sender, Int64 size)
        {
            OnUploadFileProgressChanged(sender, size);
        }


    }
}
