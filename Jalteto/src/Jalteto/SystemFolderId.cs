/*
 * Ids for the file browser's folders, grouped by range: 0 is the root and -1 unknown, real system
 * folders sit just below zero, virtual views start at -10000, and search folders are reserved from
 * -20000.
 */
using System.Windows;
using System.Windows.Controls;
using System.IO.IsolatedStorage;

namespace Jalteto
{
    public enum SystemFolderId
    {
        SystemFolderId_Unknown = -1,
        SystemFolderId_Root = 0, //根目录
        SystemFolderId_Secure = -10,// 保险箱
        SystemFolderId_Files = -11,// 文件夹根目录
        SystemFolderId_New_Image = -12,// 新照片
        SystemFolderId_New_Movie = -13,// 新视频
        SystemFolderId_New_Music = -14,// 新音乐	
        SystemFolderId_New_Document = -15,// 新文档
        SystemFolderId_Contacts = -20,  // 手机通讯录

        /// <summary>
        /// Marks where the virtual range begins; the virtual folders follow one step below it each.
        /// </summary>
        SystemFolderId_VirtualBegin = -10000,
        SystemFolderId_Recycle = -10001,    //回收站目录
        SystemFolderId_BeShared = -10002,   //收到的分享文件
        SystemFolderId_Shared = -10003, //我的分享
        SystemFolderId_Image = -10004,  // 我的照片
        SystemFolderId_Movie = -10005,  // 我的视频
        SystemFolderId_Music = -10006,  // 我的音乐
        SystemFolderId_Document = -10007,   // 我的文档

        // 下面是搜索用的保留目录，勿用
        SystemFolderId_Search = -20000,
        SystemFolderId_SearchImage = -20001,    // 搜索文件夹下图片
        SystemFolderId_SearchMovie = -20002,
        SystemFolderId_SearchMusic = -20003,
        SystemFolderId_SearchDocument = -20004,
    }
}
