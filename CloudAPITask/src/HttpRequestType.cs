/*
 * Request kinds: none at -1, a plain get, a posted string, or written file data.
 */
namespace CloudAPI_Task
{
    public enum HttpRequestType
    {
        RequestNone = -1,
        HttpRequestGet = 0,                //获取
        HttpRequestPostString,    //往服务器发送字符串
        HttpRequestPutWriteData       //往服务器发送文件
    }
}
