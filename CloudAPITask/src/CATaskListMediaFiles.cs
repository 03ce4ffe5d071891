/*
 * Lists media files with a GET to /listMediaFiles.action and reports them through
 * OnMediaListFilesResponse as a CARespListMediaFiles. Parsing follows the plain listing: lastRev
 * first, then folders before files, each with optional icon URLs. Each file also gets its media
 * attributes from getMediaAttr. The requested folderId from paramDictonary is passed back with the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;




namespace CloudAPI_Task
{
    public class CATaskListMediaFiles: CloudAPITask
    {
        public delegate void MediaListFilesResponse(object sender, Int64 folderId, CARespListMediaFiles listFiles, Exception error);
        public MediaListFilesResponse OnMediaListFilesResponse;

        #region public override

        public override string _getRequestURI()
        {
            return "/listMediaFiles.action";
        }

        public override string _getMethod()
        {
            return "GET";
        }

        public override void _dealWithResponse(XElement element, Exception error)
        {
            // Sent to the handler even on failure; lastRev then stays 0 and fileList stays null,
            // so error must be checked first.
            CARespListMediaFiles res = new CARespListMediaFiles();
            Int64 folderId = Convert.ToInt64(paramDictonary["folderId"]);
            
            if (null != element && null == error)
            {
                res.lastRev = ElementHelper.getChildNodeInt64Value(element, "lastRev");
                XElement fileList = element.Element("fileList");
                if (null != fileList)
                {
                    res.fileList = getFileList(fileList);
                }
            }

            if (null != OnMediaListFilesResponse)
            {
                OnMediaListFilesResponse(this, folderId, res, error);
            }
        }

        /// <summary>
        /// Turns each mediaAttr child into a dictionary with exactly the keys streamKind, name and
        /// value; a missing grandchild gives an empty string rather than a missing key. The three
        /// keys are fixed and distinct, so Add never throws on a duplicate. An element with no
        /// mediaAttr children yields an empty list, not null.
        /// </summary>
        private List<Dictionary<string,string>> getMediaAttr(XElement element)
        {
            var dicList = new List<Dictionary<string,string>>();

            foreach (var tmp in element.Elements("mediaAttr"))
            {
                var dic = new Dictionary<string, string>();
                dic.Add("streamKind", ElementHelper.getChildNodeValue(tmp, "streamKind"));
                dic.Add("name", ElementHelper.getChildNodeValue(tmp, "name"));
                dic.Add("value", ElementHelper.getChildNodeValue(tmp, "value"));

                dicList.Add(dic);
            }

            return dicList;
        }

        private List<CARespFile> getFileList(XElement element)
        {
            List<CARespFile> fileList = new List<CARespFile>();
            
                // Folders are collected first, so for children file A, folder B, file C the list
                // is B, A, C.
                foreach (var tmp in element.Elements("folder"))
                {
                    CARespFile file = new CARespFile();
                    file.isFile = false;
                    file.fileId = ElementHelper.getChildNodeInt64Value(tmp, "id"); ;
                    file.fileName = ElementHelper.getChildNodeValue(tmp, "name"); ;
                    file.rev = ElementHelper.getChildNodeInt64Value(tmp, "rev");

                    file.createDate = ElementHelper.getChildNodeDateValue(tmp, "createDate"); 

                    var icon = tmp.Element("icon");
                    if (null != icon)
                    {
                        file.iconSmallUrl = ElementHelper.getChildNodeValue(icon, "smallUrl");
                        file.iconMediumUrl = ElementHelper.getChildNodeValue(icon, "mediumUrl");
                        file.iconLargeUrl = ElementHelper.getChildNodeValue(icon, "largeUrl");
                    }
                    fileList.Add(file);
                }

                foreach (var tmp in element.Elements("file"))
                {
                    CARespFile file = new CARespFile();
                    file.isFile = true;
                    file.fileId = ElementHelper.getChildNodeInt64Value(tmp, "id");
                    file.fileName = ElementHelper.getChildNodeValue(tmp, "name");
                    file.createDate = ElementHelper.getChildNodeDateValue(tmp, "createDate"); 
                    file.md5 = ElementHelper.getChildNodeValue(tmp, "md5");
                    file.fileSize = ElementHelper.getChildNodeInt64Value(tmp, "size");
                    file.rev = ElementHelper.getChildNodeInt64Value(tmp, "rev");

                    var icon = tmp.Element("icon");
                    if (null != icon)
                    {
                        file.iconSmallUrl = ElementHelper.getChildNodeValue(icon, "smallUrl");
                        file.iconMediumUrl = ElementHelper.getChildNodeValue(icon, "mediumUrl");
                        file.iconLargeUrl = ElementHelper.getChildNodeValue(icon, "largeUrl");
                    }

                    // Only files get mediaAttr; folder entries leave it unset.
                    file.mediaAttr = getMediaAttr(tmp);
                    fileList.Add(file);
                }

            return fileList;
        }
        #endregion
    }

    /// <summary>
    /// Result of a media listing: the lastRev value from the reply and the parsed entries. Both
    /// keep their defaults, 0 and null, when the reply failed or had no fileList element.
    /// </summary>
    public class CARespListMediaFiles
    {
        public long lastRev { get; set; }
        public List<CARespFile> fileList { get; set; }
    }
}
