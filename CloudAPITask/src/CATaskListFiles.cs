/*
 * Lists a folder with a GET to /listFiles.action and converts the XML reply into a CARespListFiles
 * for OnListFilesResponse. _dealWithResponse reads lastRev and passes the fileList element to
 * getFileList, which builds one CARespFile for each folder or file entry. The folderId from
 * paramDictonary is returned with the result so the handler knows which folder it describes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;




namespace CloudAPI_Task
{
    public class CATaskListFiles:CloudAPITask
    {
        public delegate void ListFilesResponse(object sender, Int64 folderId, CARespListFiles listFiles,Exception error);
        public ListFilesResponse OnListFilesResponse;

        #region public override

        public override string _getRequestURI()
        {
            return "/listFiles.action";
        }

        public override string _getMethod()
        {
            return "GET";
        }

        public override void _dealWithResponse(XElement element, Exception error)
        {
            // The result object is created up front and sent even on failure, so the handler
            // always gets a non-null value and must check error to know whether its fields were
            // filled.
            CARespListFiles res = new CARespListFiles();
            // Read before the success check so the handler receives the requested folder id even
            // when the call failed.
            Int64 folderId = Convert.ToInt64(paramDictonary["folderId"]);
            
            if (null != element && null == error)
            {
                res.lastRev = ElementHelper.getChildNodeInt64Value(element, "lastRev");
                XElement fileList = element.Element("fileList");
                // A reply without a fileList element leaves res.fileList at whatever
                // CARespListFiles starts with.
                if (null != fileList)
                {
                    res.fileList = getFileList(fileList);
                } 
            }

            if (null != OnListFilesResponse)
            {
                OnListFilesResponse(this, folderId, res, error);
            }
        }

        /// <summary>
        /// All folder entries are added before any file entries, whatever their order in the XML:
        /// for children file A, folder B, file C, the result is B, A, C. Through ElementHelper,
        /// missing numbers become 0, missing text becomes an empty string, and a missing or
        /// unparsable createDate becomes the current time.
        /// </summary>
        public List<CARespFile> getFileList(XElement element)
        {
            List<CARespFile> fileList = new List<CARespFile>();
            
                foreach (var tmp in element.Elements("folder"))
                {
                    CARespFile file = new CARespFile();
                    file.isFile = false;
                    file.fileId = ElementHelper.getChildNodeInt64Value(tmp,"id");
                    file.fileName = ElementHelper.getChildNodeValue(tmp, "name");
                    file.rev = ElementHelper.getChildNodeInt64Value(tmp, "rev");

                    file.createDate = ElementHelper.getChildNodeDateValue(tmp, "createDate");
                    
                    // The icon block is optional; without it the three icon URL fields stay unset.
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
                    // Only file entries carry md5 and size; folder entries leave them unset.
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

                    fileList.Add(file);
                }

            return fileList;
        }
        #endregion
    }
}
