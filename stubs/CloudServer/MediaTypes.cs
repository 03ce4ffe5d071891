/*
 * Part of the stand-in cloud API server: the media type numbers it reports for each file.
 */
using System;
using System.IO;
using System.Linq;

namespace CloudServer
{
    /// <summary>
    /// The server's media type numbers (1 image, 2 music, 3 video, 4 document, 5 web page, 0
    /// other), by file extension.
    /// </summary>
    public static class MediaTypes
    {
        public const int Image = 1;

        private static readonly string[][] extensions =
        {
            new[] { "jpg", "jpeg", "png", "gif", "bmp" },
            new[] { "mp3", "wma", "wav", "aac", "m4a", "amr", "mid" },
            new[] { "mp4", "wmv", "avi", "3gp", "mov", "mkv", "flv", "rmvb" },
            new[] { "doc", "docx", "xls", "xlsx", "ppt", "pptx", "pdf", "txt" },
            new[] { "htm", "html" }
        };

        public static int Of(string fileName)
        {
            string extension = Path.GetExtension(fileName).TrimStart('.').ToLowerInvariant();
            return Array.FindIndex(extensions, list => list.Contains(extension)) + 1;
        }
    }
}
