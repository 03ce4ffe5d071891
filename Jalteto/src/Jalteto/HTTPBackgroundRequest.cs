/*
 * Wraps one Windows Phone background transfer. The caller sets the URL, method, upload or download
 * location, headers, tag and callbacks, then calls startAsynchronous, which builds a
 * BackgroundTransferRequest once and queues it with BackgroundTransferService. Status and progress
 * events from that request both go to ProcessTransfer, which records waiting states, reports
 * cumulative bytes, adds new bytes to APIUtil.uploadDataflow and, on completion, reports the
 * result and removes the transfer. The isStarted and isCancelled flags make building and removal
 * happen at most once per instance, while static helpers act on the service's whole queue,
 * matching requests by their Tag string.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Phone.BackgroundTransfer;
using CloudAPI_Task;

namespace Jalteto
{
    public class HTTPBackgroundRequest
    {
        public string requestMethod { get; set; }
        public string requestUploadLocation { get; set; }
        public string responseDownloadLocation { get; set; }
        public int responseStatusCode { get; set; }
        /// <summary>
        /// Copied into the request's Headers when it is built. addRequestHeader uses
        /// Dictionary.Add, so adding the same name twice throws ArgumentException, and headers
        /// added after start never reach the request.
        /// </summary>
        public Dictionary<String, String> requestHeaders;


        /// <summary>
        /// Receives the transfer's cumulative BytesSent on every Transferring event, not the
        /// increment.
        /// </summary>
        public delegate void DidFinishLoadingSelector(object sender, long progress);
        /// <summary>
        /// Called with true only when the transfer completes with HTTP status 200 or 206; called
        /// with false on any other completed status or when queuing fails.
        /// </summary>
        public delegate void DidFinishSelector(object sender, bool result, Exception error);

        public DidFinishLoadingSelector OnDidFinishLoadingSelector;
        public DidFinishSelector OnDidFinishSelector;



        public Uri url { get; set; }
        public Exception error { get; set; }
        public bool isStarted { get; set; }
        public bool isFinished { get; set; }
        public bool isCancelled { get; set; }


        /// <summary>
        /// Stored on the request as its decimal string, and the static tag lookups convert their
        /// argument the same way, so 42 becomes "42" on both sides.
        /// </summary>
        public long requestTag { get; set; }

        /// <summary>
        /// BytesSent from the previous Transferring event, so only the difference is added to the
        /// shared dataflow total.
        /// </summary>
        private long countedBytesSent;


        /// <summary>
        /// Each waiting flag is set when ProcessTransfer sees the matching status; nothing in this
        /// class clears one once it is set.
        /// </summary>
        public bool WaitingForExternalPower { get; set; }
        public bool WaitingForExternalPowerDueToBatterySaverMode { get; set; }
        public bool WaitingForNonVoiceBlockingNetwork { get; set; }
        public bool WaitingForWiFi { get; set; }

        /// <summary>
        /// Null until _buildURLRequest runs; cancel hands this to the removal routine.
        /// </summary>
        public BackgroundTransferRequest  request { get; internal set; }

        public HTTPBackgroundRequest(Uri aURL)
        {
            this.url = aURL;

            this.requestHeaders = new Dictionary<String, String>();
            this.isStarted = false;
            this.isCancelled = false;
            this.isFinished = false;

            this.WaitingForExternalPower = false;
            this.WaitingForExternalPowerDueToBatterySaverMode = false;
            this.WaitingForNonVoiceBlockingNetwork = false;
            this.WaitingForWiFi = false;
        }

        /// <summary>
        /// When _buildURLRequest returns null (already started or cancelled), nothing is queued and
        /// no callback fires. If Add throws, any queued request equal to this one is removed, the
        /// error is logged and OnDidFinishSelector gets false with the exception.
        /// </summary>
        public void startAsynchronous() {

            BackgroundTransferRequest backgroundTransferRequest  =  this._buildURLRequest();

            try
            {
                if (null != backgroundTransferRequest )
                {
                    BackgroundTransferService.Add(backgroundTransferRequest);

                 }

            }
            catch (Exception e)
            {
                foreach (BackgroundTransferRequest newRequest in BackgroundTransferService.Requests)
                {
                    if (newRequest.Equals(backgroundTransferRequest))
                        BackgroundTransferService.Remove(newRequest);
                }
                ExceptionLog.CreateInstance().setExceptionLog("AddBackgroundTransfer err:" + e.ToString());
                if (this.OnDidFinishSelector != null)
                    this.OnDidFinishSelector(this, false, e);
            }
        }

        public static int RequestsCount() {
           int count =0;
          foreach (BackgroundTransferRequest newRequest in BackgroundTransferService.Requests)
            {
                count++;
            }
            return count;
        }
        
        /// <summary>
        /// Removes every request in the service's queue, whatever created it.
        /// </summary>
        public static void clearAllRequest() {
            foreach (BackgroundTransferRequest newRequest in BackgroundTransferService.Requests)
            {
                BackgroundTransferService.Remove(newRequest);
            }
        }

        /// <summary>
        /// 通过tar删除pool中的某个请求request
        /// </summary>
        /// <param name="tag"></param>
        public static void RemoveTransferWithRequestTag(long tag)
        {   
           // Removes only the first queued request whose Tag equals the tag's string form; a
           // failure is both shown in a message box and logged.
           string tagString = Convert.ToString(tag);
            try
            {
                foreach (BackgroundTransferRequest newRequest in BackgroundTransferService.Requests)
                {
                    if (newRequest.Tag.Equals(tagString))
                    {
                        BackgroundTransferService.Remove(newRequest);
                        break;
                    }

                }
            }
            catch (Exception e)
            {
                MessageBox.Show("RemoveTransferRequest: " + e.ToString());
                ExceptionLog.CreateInstance().setExceptionLog("RemoveTransferRequest err:" + e.ToString());
            }
        }

        public static void AllRequestState() {

            foreach (BackgroundTransferRequest newRequest in BackgroundTransferService.Requests)
            {
                TransferStatus state = newRequest.TransferStatus;
            }
        }
        /// <summary>
        /// 说明：查找是否存在改tag上传
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public static bool FindRequestUpLoadingByTag(long tag) {

            // True only when a queued request with this tag is in a status other than None,
            // Unknown or Completed, such as Waiting, Paused or Transferring; no match returns
            // false.
            string tagString = Convert.ToString(tag);

             foreach (BackgroundTransferRequest newRequest in BackgroundTransferService.Requests)
             {
                 if (newRequest.Tag.Equals(tagString))
                 {
                     TransferStatus state = newRequest.TransferStatus;
                     if (state != TransferStatus.None && state != TransferStatus.Unknown && state != TransferStatus.Completed)
                         return true;
                 }
             }

             return false;
        }

         public void addRequestHeader(String header, String value)
        {

            this.requestHeaders.Add(header, value);

        }

         /// <summary>
         /// Before startAsynchronous the request is null, so cancel only sets isCancelled and
         /// isFinished, and a later startAsynchronous then builds and queues nothing.
         /// </summary>
         public void cancel()
        {
            RemoveTransferWithRequest(this.request);
        }

         /// <summary>
         /// Status and progress events are handled alike, so a state change and a byte update both
         /// run the full ProcessTransfer switch.
         /// </summary>
         public void transfer_TransferStatusChanged(object sender, BackgroundTransferEventArgs e)
         {
             ProcessTransfer(e.Request);
         }

         public void transfer_TransferProgressChanged(object sender, BackgroundTransferEventArgs e)
         {
             ProcessTransfer(e.Request);
         }

        /// <summary>
        /// Returns at once if already cancelled, so a second Completed event, or one after cancel,
        /// removes nothing again. Otherwise it marks this instance cancelled and finished, looks
        /// the transfer up by RequestId and logs any removal error.
        /// </summary>
        private void RemoveTransferWithId(string transferId)
         {
             if ( this.isCancelled)
                 return;

             this.isCancelled = true;
             this.isFinished = true;

             BackgroundTransferRequest transfer = BackgroundTransferService.Find(transferId);
             try
             {
                 if (null != transfer)
                     BackgroundTransferService.Remove(transfer);
             }
             catch (Exception e)
             {

                 ExceptionLog.CreateInstance().setExceptionLog("RemoveTransferRequest err:" + e.ToString());
             }
         }

        /// <summary>
        /// Same guard and flags as RemoveTransferWithId, but removes the given request object
        /// directly; a null request only sets the flags.
        /// </summary>
        private void RemoveTransferWithRequest(BackgroundTransferRequest transfer)
         {
             if (this.isCancelled)
                 return;

             this.isCancelled = true;
             this.isFinished = true;

             try
             {
                 if (null != transfer)
                     BackgroundTransferService.Remove(transfer);
             }
             catch (Exception e)
             {
                 ExceptionLog.CreateInstance().setExceptionLog("RemoveTransferRequest err:" + e.ToString());
             }
         }

        private BackgroundTransferRequest _buildURLRequest( )
        {  
            
            // Building is allowed once: isStarted is set before anything else, so a second call,
            // or one after cancel, returns null.
            if (this.isStarted || this.isCancelled)
                return null;

            this.isStarted = true;

            this.request = new BackgroundTransferRequest(this.url);


            this.request.TransferPreferences = TransferPreferences.AllowCellularAndBattery;
            this.request.TransferStatusChanged += new EventHandler<BackgroundTransferEventArgs>( transfer_TransferStatusChanged);
            this.request.TransferProgressChanged += new EventHandler<BackgroundTransferEventArgs>(transfer_TransferProgressChanged);

            if ( string.IsNullOrEmpty(this.requestMethod))
                this.request.Method = "GET";
            else
                this.request.Method = this.requestMethod;

            // Both locations are treated as relative URIs; a null or empty string leaves the
            // property unset.
            if (!string.IsNullOrEmpty(requestUploadLocation))
                this.request.UploadLocation = new Uri(requestUploadLocation, UriKind.Relative);


            if (!string.IsNullOrEmpty(responseDownloadLocation))
                this.request.DownloadLocation = new Uri(responseDownloadLocation, UriKind.Relative);


            this.request.Tag = Convert.ToString(this.requestTag);


            // Header values are written onto the request by name, overwriting any existing value
            // for that name.
            if (this.requestHeaders != null)
            {
                foreach (string header in this.requestHeaders.Keys)
                {
                    this.request.Headers[header] = this.requestHeaders[header];
                }
            }
            return this.request;
        }

        private void ProcessTransfer(BackgroundTransferRequest transfer)
        {
            // None, Waiting, Paused and Unknown are ignored; each waiting-for-condition status
            // only raises its flag.
            switch (transfer.TransferStatus)
            {
                case TransferStatus.None:
                case TransferStatus.Waiting:
                case TransferStatus.Paused:
                case TransferStatus.Unknown:
                    break;
                case TransferStatus.WaitingForWiFi:
                    this.WaitingForWiFi = true;
                    break;
                case TransferStatus.WaitingForExternalPower:
                    this.WaitingForExternalPower = true;
                    break;
                case TransferStatus.WaitingForExternalPowerDueToBatterySaverMode:
                    this.WaitingForExternalPowerDueToBatterySaverMode = true;
                    break;
                case TransferStatus.WaitingForNonVoiceBlockingNetwork:
                    this.WaitingForNonVoiceBlockingNetwork = true;
                    break;
                // Success is judged by HTTP status 200 or 206, and TransferError is passed either
                // way. The transfer is then removed by id, which also marks this instance
                // cancelled and finished, so a later cancel does nothing.
                case TransferStatus.Completed:
                    {
                        //理论上，这个是不会存在的，为什么呢？任务完成，
                        //背景下载就会退出了，所以onTransferProgressChanged永远不会被执行了！
                        //但是由于.net架构的原因有可能会执行，所以这里还是作了对应。
                        if ((transfer.StatusCode == 200) || (transfer.StatusCode == 206))
                        {
                            if (this.OnDidFinishSelector != null)
                                this.OnDidFinishSelector(this, true, transfer.TransferError);
                        }
                        else if (this.OnDidFinishSelector != null)
                        {
                            this.OnDidFinishSelector(this, false, transfer.TransferError);
                        }

                        RemoveTransferWithId(transfer.RequestId);
                        break;
                    }
                case TransferStatus.Transferring:
                    {
                        // Worked case: events reporting 100 and then 250 bytes add 100 and then
                        // 150 to uploadDataflow, while the callback gets 100 and then 250.
                        long bytesSent = transfer.BytesSent;

                        // BytesSent counts the whole transfer; only what is new since the last event is added.
                        APIUtil.uploadDataflow += bytesSent - this.countedBytesSent;
                        this.countedBytesSent = bytesSent;

                        if (this.OnDidFinishLoadingSelector != null)
                            this.OnDidFinishLoadingSelector(this, bytesSent);

                        break;
                    }
            }
        }
    }
}
