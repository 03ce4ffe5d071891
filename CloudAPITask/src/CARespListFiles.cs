/*
 * Holds a file listing result: a lastRev number and the listed entries.
 */
using System.Collections.Generic;

//file request
namespace CloudAPI_Task
{
    public class CARespListFiles
    {
        public long lastRev { get; set; }
        public List<CARespFile> fileList { get; set; }
    }
}
