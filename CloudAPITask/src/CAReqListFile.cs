/*
 * Holds the options for one file-listing request: the folder id, recursion, which entry kinds to
 * include, icon sizes, media type, whether media attributes are wanted, and paging. It only stores
 * these values and checks none of them.
 */
using System;



namespace CloudAPI_Task
{
    public class CAReqListFile
    {
        public Int64 folderId
        {
            set;
            get;
        }

        public RecursiveFlag recursive
        {
            set;
            get;
        }

        public FileType fileType
        {
            set;
            get;
        }

        public IconOption iconOption
        {
            set;
            get;
        }

        public MediaType mediaType
        {
            set;
            get;
        }

        public GetMediaAttr mediaAttr
        {
            set;
            get;
        }

        /// <summary>
        /// pageNum and pageSize have no range check, so zero or negative values pass through
        /// unchanged.
        /// </summary>
        public int pageNum
        {
            set;
            get;
        }

        public int pageSize
        {
            set;
            get;
        }
    }
}
