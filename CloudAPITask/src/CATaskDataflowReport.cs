/*
 * Reports the upload and download counts gathered in APIUtil as a signed POST to
 * /dataflowReport.action, and on success deducts what was reported.
 */
using System;

using System.Text;

using System.Xml.Linq;


namespace CloudAPI_Task
{
    public class CATaskDataflowReport : CloudAPITask
    {
        public delegate void DataflowReport(bool result,Exception error);

        public DataflowReport OnDataflowReport;

        /// <summary>
        /// Counter values captured when the query string is built, so that exactly these amounts
        /// are deducted on success.
        /// </summary>
        long uploadDataflow;
        long downloadDataflow;

        public override string _getRequestURI()
        {
            return "/dataflowReport.action";
        }

        public override HttpRequestType _httpRequestType()
        {
            return HttpRequestType.HttpRequestPostString;
        }

        public override string _getMethod()
        {
            return "POST";
        }

        /// <summary>
        /// Appends the counters to the base query string. For example, ?a=1 with 500 up and 1200
        /// down gives ?a=1&amp;uploadDataflow=500&amp;downloadDataflow=1200, and empty base
        /// parameters give ?uploadDataflow=500&amp;downloadDataflow=1200. When the caller already
        /// supplied either dataflow key, only the base parameters are sent.
        /// </summary>
        public override string _getRequestParams()
        {
            string parasString = base._getRequestParams();
            uploadDataflow = APIUtil.uploadDataflow;
            downloadDataflow = APIUtil.downloadDataflow;
            string reportedUpload = null;
            string reportedDownload = null;
            if (paramDictonary != null)
            {
                paramDictonary.TryGetValue(CloudAPIKeys.KEY_UPLOADDATAFLOW, out reportedUpload);
                paramDictonary.TryGetValue(CloudAPIKeys.KEY_DOWNLOADDATAFLOW, out reportedDownload);
            }
            if(reportedUpload!=null||reportedDownload!=null)
            {
                return parasString;
            }

            StringBuilder sb = new StringBuilder();
            if (String.IsNullOrEmpty(parasString))
            {
                sb.Append("?");
            }
            else
            {
                sb.Append(parasString);
                sb.Append("&");
            }
            sb.AppendFormat("uploadDataflow={0}", uploadDataflow);
            sb.AppendFormat("&downloadDataflow={0}", downloadDataflow);

            return sb.ToString();
        }

        /// <summary>
        /// Subtracting the snapshot rather than zeroing keeps bytes counted while the report was in
        /// flight: reporting 1200 when the counter has reached 1500 leaves 300. The listener always
        /// gets true, together with the error if any.
        /// </summary>
        public override void _dealWithResponse(XElement element, Exception error)
        {

            bool response=true;
            if(error==null)
            {
                APIUtil.uploadDataflow-=uploadDataflow;
                APIUtil.downloadDataflow-=downloadDataflow;
            }

            if (OnDataflowReport != null) OnDataflowReport(response, error);
        }

     }
}
