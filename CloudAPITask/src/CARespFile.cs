/*
 * File or folder entry parsed from a reply, with optional icon addresses, child entries and media
 * attributes.
 */
using System;

using System.Collections.Generic;



//file request
namespace CloudAPI_Task
{
    public class CARespFile
    {
        bool _isFile;


        public CARespFile()
        {
        }

        /// <summary>
        /// The getter answers from md5 alone: an entry with a non-empty md5 counts as a file, and
        /// anything else does not.
        /// </summary>
        public bool isFile
        {
            get
            {
                if (md5 != null && md5.Length > 0)
                {
                    return true;
                }
                return false;

            }
            set
            {
                _isFile = value;
            }
        }

        //file
        // These fields' name are different with docs
        public Int64 fileId { get; set; } //id  
        public string fileName { get; set; } //name 
        public DateTime createDate { get; set; } // createDate
        public String md5 { get; set; } // md5 only file

        public Int64 fileSize{ get; set; } // size only file


        public Int64 rev { get; set; } // rev

        public string iconSmallUrl { get; set; }
        public string iconMediumUrl { get; set; }//iconMediumUrl
        public string iconLargeUrl { get; set; }//iconLargeUrl

        /// <summary>
        /// Nested entries, for an entry that carries its own list.
        /// </summary>
        public List<CARespFile> fileList { get; set; } // fileList

        //description
        public int mediaType { get; set; }
        /// <summary>
        /// Media attributes as a list of name-value maps.
        /// </summary>
        public List<Dictionary<string, string>> mediaAttr {get;set;}
    
    }

}
