/*
 * Option values for listing requests, plus a few flags returned by the server.
 */
namespace CloudAPI_Task
{
    public enum RecursiveFlag
    {
        Recursive_NO,
        Recursive_YES
    }
    public enum FileType
    {
        FileType_All,
        FileType_File,
        FileType_Folder
    }
    /// <summary>
    /// Each value is a separate bit, so sizes can be combined: Small | Large gives 5.
    /// </summary>
    public enum IconOption
    {
        IconOption_None = 0,
        IconOption_Small = 1,
        IconOption_Middle = 2,
        IconOption_Large = 4
    }
    /// <summary>
    /// MediaType_All and MediaType_Other both equal 0, so a stored 0 reads back as either name.
    /// </summary>
    public enum MediaType { 
        MediaType_All = 0,
        MediaType_Other = 0,
        MediaType_Image = 1,
        MediaType_Music = 2,
        MediaType_Video = 3,
        MediaType_Document = 4,
        MediaType_WebPage = 5,
    }
    public enum GetMediaAttr {
        GetMediaAttr_NO=0,
        GetMediaAttr_YES=1
    }
    public enum NeedUpgrade
    {
        /// <summary>
        /// The values are 0 and 2, not 0 and 1.
        /// </summary>
        NeedUpgrade_Yes = 0,
        NeedUpgrade_No = 2
    }

    public enum FileDataExists {
        FileDataExists_NO = 0,
        FileDataExists_YES = 1
    }
}
