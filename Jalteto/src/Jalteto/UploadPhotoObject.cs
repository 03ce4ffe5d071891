/*
 * Plain data holder for one photo upload, with no logic of its own: the file's local and remote
 * identity, target folder, progress, state and error are set and read by other code.
 */
using System;

namespace Jalteto
{
    public class UploadPhotoObject
    {
        public long uploadFileId { get; set; }  //上传过程中返回的文件id
        public UploadState state { get; set; }  //上传状态
        public String saveFilePath { get; set; } //本地路径
        public String fileURL { get; set; } //远程路径
        public long fileSize { get; set; }  //图片大小
        public DateTime fileDate { get; set; } //图片日期 byte
        public String fileName { get; set; }  //图片名称
        public long parentFolderId { get; set; } //上传目录
        public double current { get; set; } //已上传进度
        public UploadErrorType uploadErr { get; set; } //error
        public String fileMD5 { get; set; } //文件的md5值
        public UploadPhotoObject()
        {

        }
    }
}
