/*
 * Names the states an upload can be in and the error codes it can report, as plain integer enums.
 */
using System.Windows;
using System.Windows.Controls;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
namespace Jalteto
{
    public enum UploadState
    {
        /// <summary>
        /// Zero is the default for an unset field; later members count up, so UploadStateError is
        /// 7.
        /// </summary>
        UploadStateUnknown = 0,
        UploadStateDone, //已完成
        UploadStateUploading, //正在上传
        UploadStateWaiting, //等待中
        UploadStatePause,// 暂停
        UploadStateRemoved, //队列中已移除
        UploadStateFileNotFound, // 本地源文件未找到
        UploadStateError, // 上传出错
    };
    public enum UploadErrorType
    {
        UploadErrorSuccess = 0,
        UploadErrorFileNotFound = 1,// 本地文件丢失了
        UploadErrorWriteFile = 2, // 写本地文件出错（磁盘不足等）
        UploadErrorFileUploading = 3, // 本地文件正被其它地方占用
        UploadErrorTimeout = 4, // 网络上传出错
        /// <summary>
        /// Codes jump from 4 to 8001, keeping these separate from the low local ones.
        /// </summary>
        UploadErrorCreateFold = 8001,// 依目录创建出错
        UploadErrorCreateFile = 8002,// 做秒传时创建出错，多出现在单文件秒传出错
        UploadErrorCommit = 8003,// 做秒传提交时出错
        UploadErrorUnknown = 9999,// 出现未知出错情况，多出现在TraceException中
    };
}
