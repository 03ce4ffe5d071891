/*
 * Stand-in for the cloud drive's API server, written from the client tasks that call it. It keeps
 * accounts, sessions, one Drive per user and upload sessions in memory, and answers every
 * /<name>.action request in the XML the tasks parse. Each reply is computed from the request; a
 * failure answers HTTP 200 with an <error> root carrying <code> and <message> (the names of
 * CloudAPIErrorDefine). Every action but userLogin needs a live session (sessionKey header) and a
 * Signature header equal to HMAC-SHA1, with the session's secret, over
 * SessionKey={key}&Operate={method}&RequestURI={path}&Date={Date header}.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using CloudAPI_Task;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CloudServer
{
    public class ApiError : Exception
    {
        public ApiError(CloudAPIErrorDefine code) : base(code.ToString())
        {
            Code = code;
        }

        public CloudAPIErrorDefine Code { get; private set; }
    }

    public class CloudApiServer : IDisposable
    {
        public const long Capacity = 1L << 30;
        public const long MaxFilesize = 100L << 20;

        private class Session
        {
            public string LoginName;
            public string Secret;
            public DateTime LastSeen;
        }

        private class UploadSession
        {
            public long Id;
            public string Owner;
            public long ParentId;
            public string FileName;
            public long Size;
            public string Md5;
            public byte[] ExistingData;
            public MemoryStream Received = new MemoryStream();
        }

        private readonly object sync = new object();
        private readonly Dictionary<string, string> accounts;
        private readonly Dictionary<string, Drive> drives = new Dictionary<string, Drive>();
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private readonly Dictionary<long, UploadSession> uploads = new Dictionary<long, UploadSession>();
        private readonly long keepAlive;
        // The app takes upload id 1 for an upload that has no session yet.
        private long nextUploadId = 10001;
        private WebApplication app;

        /// <param name="accounts">Login names (with their mail domain) and passwords.</param>
        /// <param name="keepAlive">Seconds a session lives without a request.</param>
        public CloudApiServer(IDictionary<string, string> accounts, long keepAlive)
        {
            this.accounts = new Dictionary<string, string>(accounts, StringComparer.OrdinalIgnoreCase);
            this.keepAlive = keepAlive;
            foreach (string loginName in this.accounts.Keys)
            {
                drives[loginName] = new Drive();
            }
        }

        /// <summary>
        /// The address it listens on, http://127.0.0.1:port.
        /// </summary>
        public string Url { get; private set; }

        public Drive DriveOf(string loginName)
        {
            return drives[loginName];
        }

        /// <summary>
        /// Starts listening on 127.0.0.1; port 0 takes a free one.
        /// </summary>
        public CloudApiServer Start(int port)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            app = builder.Build();
            app.Run(Handle);
            app.StartAsync().GetAwaiter().GetResult();
            Url = app.Services.GetService(typeof(IServer)) is IServer server
                ? server.Features.Get<IServerAddressesFeature>().Addresses.First() : null;
            return this;
        }

        public void WaitForShutdown()
        {
            app.WaitForShutdown();
        }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
        }

        private async Task Handle(HttpContext context)
        {
            XElement reply;
            try
            {
                reply = await Answer(context);
            }
            catch (ApiError e)
            {
                reply = new XElement("error", new XElement("code", (int)e.Code), new XElement("message", e.Message));
            }
            if (reply != null)
            {
                context.Response.ContentType = "text/xml; charset=utf-8";
                await context.Response.WriteAsync(reply.ToString(SaveOptions.DisableFormatting));
            }
        }

        private async Task<XElement> Answer(HttpContext context)
        {
            HttpRequest request = context.Request;
            switch (request.Path.Value)
            {
                case "/userLogin.action":
                    return Locked(() => Login(request));
                case "/icon.action":
                    await Icon(context);
                    return null;
                case "/uploadFileData.action":
                    return await UploadFileData(request, Authenticate(request));
                case "/uploadSmallFile.action":
                    return await UploadSmallFile(request, Authenticate(request));
            }
            Session session = Authenticate(request);
            return Locked(() => Action(request, session, drives[session.LoginName]));
        }

        private XElement Locked(Func<XElement> answer)
        {
            lock (sync)
            {
                return answer();
            }
        }

        private XElement Action(HttpRequest request, Session session, Drive drive)
        {
            switch (request.Path.Value)
            {
                case "/userLogout.action":
                    sessions.Remove(request.Headers["sessionKey"]);
                    return Success();
                case "/keepUserSession.action":
                    return Success();
                case "/getUserInfo.action":
                    return new XElement("userInfo", new XElement("loginName", session.LoginName),
                        new XElement("capacity", Capacity), new XElement("available", Capacity - drive.StoredBytes),
                        new XElement("maxFilesize", MaxFilesize));
                case "/listFiles.action":
                    return List(request, drive, false);
                case "/listMediaFiles.action":
                    return List(request, drive, true);
                case "/createFolder.action":
                    return CreateFolder(request, drive);
                case "/createUploadFile.action":
                    return CreateUploadFile(request, session);
                case "/getUploadFileStatus.action":
                    return UploadXml(request, Upload(session, Number(request, "uploadFileId")));
                case "/commitUploadFile.action":
                    return CommitUploadFile(request, session, drive);
                case "/deleteFile.action":
                    drive.Remove(Existing(drive, Number(request, "fileId"), false));
                    return Success();
                case "/deleteFolder.action":
                    drive.Remove(Existing(drive, Number(request, "folderId"), true));
                    return Success();
                case "/renameFile.action":
                    return Rename(request, drive, Existing(drive, Number(request, "fileId"), false), Text(request, "destFileName"));
                case "/renameFolder.action":
                    return Rename(request, drive, Existing(drive, Number(request, "folderId"), true), Text(request, "destFolderName"));
                case "/moveFile.action":
                    return Move(request, drive, Existing(drive, Number(request, "fileId"), false), Text(request, "destFileName"));
                case "/moveFolder.action":
                    return Move(request, drive, Existing(drive, Number(request, "folderId"), true), Text(request, "destFolderName"));
                case "/copyFile.action":
                    return CopyFile(request, drive);
                case "/shareFile.action":
                    return ShareFile(request, drive);
                case "/dataflowReport.action":
                    drive.UploadDataflow += Number(request, "uploadDataflow");
                    drive.DownloadDataflow += Number(request, "downloadDataflow");
                    return Success();
            }
            throw new ApiError(CloudAPIErrorDefine.APIErrorInvalidArgument);
        }

        private static XElement Success()
        {
            return new XElement("success");
        }

        private static string Text(HttpRequest request, string name)
        {
            return request.Query[name].ToString();
        }

        private static long Number(HttpRequest request, string name)
        {
            long value;
            if (!long.TryParse(Text(request, name), out value))
            {
                throw new ApiError(CloudAPIErrorDefine.APIErrorInvalidArgument);
            }
            return value;
        }

        private static string Md5(byte[] data)
        {
            return Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();
        }

        private XElement Login(HttpRequest request)
        {
            string loginName = Text(request, "loginName");
            string password;
            if (!accounts.TryGetValue(loginName, out password))
            {
                throw new ApiError(CloudAPIErrorDefine.APIErrorNoSuchUser);
            }
            if (password != Text(request, "password"))
            {
                throw new ApiError(CloudAPIErrorDefine.APIErrorInvalidPassword);
            }
            string key = Guid.NewGuid().ToString("N");
            Session session = new Session { LoginName = accounts.Keys.First(k => string.Equals(k, loginName, StringComparison.OrdinalIgnoreCase)), Secret = Guid.NewGuid().ToString("N"), LastSeen = DateTime.UtcNow };
            sessions[key] = session;
            return new XElement("userSession", new XElement("loginName", session.LoginName),
                new XElement("sessionKey", key), new XElement("sessionSecret", session.Secret),
                new XElement("keepAlive", keepAlive));
        }

        private Session Authenticate(HttpRequest request)
        {
            lock (sync)
            {
                string key = request.Headers["sessionKey"];
                Session session;
                if (string.IsNullOrEmpty(key) || !sessions.TryGetValue(key, out session)
                    || (DateTime.UtcNow - session.LastSeen).TotalSeconds > keepAlive)
                {
                    throw new ApiError(CloudAPIErrorDefine.APIErrorInvalidSessionKey);
                }
                string signed = string.Format("SessionKey={0}&Operate={1}&RequestURI={2}&Date={3}",
                    key, request.Method, request.Path.Value, request.Headers["Date"]);
                string signature = Convert.ToHexString(HMACSHA1.HashData(Encoding.UTF8.GetBytes(session.Secret), Encoding.UTF8.GetBytes(signed)));
                if (!string.Equals(signature, request.Headers["Signature"], StringComparison.OrdinalIgnoreCase))
                {
                    throw new ApiError(CloudAPIErrorDefine.APIErrorInvalidSignature);
                }
                session.LastSeen = DateTime.UtcNow;
                return session;
            }
        }

        private async Task Icon(HttpContext context)
        {
            long fileId = Number(context.Request, "fileId");
            Node node;
            lock (sync)
            {
                node = drives.Values.Select(d => d.Nodes.GetValueOrDefault(fileId)).FirstOrDefault(n => n != null && !n.IsFolder);
            }
            if (node == null || MediaTypes.Of(node.Name) != MediaTypes.Image)
            {
                context.Response.StatusCode = (int)HttpStatusCode.NotFound;
                return;
            }
            context.Response.ContentType = "image/" + Path.GetExtension(node.Name).TrimStart('.').ToLowerInvariant();
            await context.Response.Body.WriteAsync(node.Data, 0, node.Data.Length);
        }

        private static XElement NodeXml(HttpRequest request, Node node, int iconOption, bool mediaAttr)
        {
            XElement element = new XElement(node.IsFolder ? "folder" : "file",
                new XElement("id", node.Id), new XElement("name", node.Name), new XElement("rev", node.Rev),
                new XElement("createDate", node.CreateDate.ToString("yyyy-MM-dd HH:mm:ss")));
            if (node.IsFolder)
            {
                return element;
            }
            element.Add(new XElement("md5", node.Md5), new XElement("size", node.Data.Length));
            if (iconOption != 0 && MediaTypes.Of(node.Name) == MediaTypes.Image)
            {
                string url = string.Format("http://{0}/icon.action?fileId={1}&size=", request.Host, node.Id);
                XElement icon = new XElement("icon");
                string[] sizes = { "small", "medium", "large" };
                for (int i = 0; i < sizes.Length; i++)
                {
                    if ((iconOption & (1 << i)) != 0)
                    {
                        icon.Add(new XElement(sizes[i] + "Url", url + sizes[i]));
                    }
                }
                element.Add(icon);
            }
            if (mediaAttr)
            {
                element.Add(new XElement("mediaAttr", new XElement("streamKind", "General"),
                    new XElement("name", "Format"), new XElement("value", Path.GetExtension(node.Name).TrimStart('.').ToUpperInvariant())));
            }
            return element;
        }

        private static Node Folder(Drive drive, long folderId)
        {
            Node folder;
            if (!drive.Nodes.TryGetValue(folderId, out folder))
            {
                throw new ApiError(CloudAPIErrorDefine.APIErrorFileNotFound);
            }
            if (!folder.IsFolder)
            {
                throw new ApiError(CloudAPIErrorDefine.APIErrorParentNotFolder);
            }
            return folder;
        }

        /// <summary>
        /// A file or a folder the user made (system folders can't be changed).
        /// </summary>
        private static Node Existing(Drive drive, long id, bool folder)
        {
            Node node;
            if (id <= 0 || !drive.Nodes.TryGetValue(id, out node) || node.IsFolder != folder)
            {
                throw new ApiError(CloudAPIErrorDefine.APIErrorFileNotFound);
            }
            return node;
        }

        private static void CheckFreeName(Drive drive, long folderId, string name, Node except)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ApiError(CloudAPIErrorDefine.APIErrorInvalidArgument);
            }
            Node taken = drive.Child(folderId, name);
            if (taken != null && taken != except)
            {
                throw new ApiError(CloudAPIErrorDefine.APIErrorFileAlreadyExists);
            }
        }

        private XElement List(HttpRequest request, Drive drive, bool mediaAttr)
        {
            long folderId = Number(request, "folderId");
            Folder(drive, folderId);
            IEnumerable<Node> nodes = Number(request, "recursive") == 1
                ? drive.Nodes.Values.Where(n => n.Id != folderId && drive.IsInside(n.Id, folderId))
                : drive.Children(folderId);
            long fileType = Number(request, "fileType");
            long mediaType = Number(request, "mediaType");
            nodes = nodes.Where(n => (n.IsFolder ? fileType != 1 : fileType != 2)
                && (n.IsFolder || mediaType == 0 || MediaTypes.Of(n.Name) == mediaType));
            int pageNum = (int)Math.Max(1, Number(request, "pageNum"));
            int pageSize = (int)Math.Max(1, Number(request, "pageSize"));
            int iconOption = (int)Number(request, "iconOption");
            IEnumerable<XElement> page = nodes.OrderBy(n => n.IsFolder ? 0 : 1).ThenBy(n => n.Name, StringComparer.OrdinalIgnoreCase)
                .Skip((pageNum - 1) * pageSize).Take(pageSize)
                .Select(n => NodeXml(request, n, iconOption, mediaAttr && !n.IsFolder));
            return new XElement(mediaAttr ? "listMediaFiles" : "listFiles",
                new XElement("lastRev", drive.LastRev), new XElement("fileList", page));
        }

        /// <summary>
        /// Makes the folders of relativePath, then the named folder, under the parent; a folder that
        /// already has the name is handed back as it is.
        /// </summary>
        private XElement CreateFolder(HttpRequest request, Drive drive)
        {
            Node folder = Folder(drive, Number(request, "parentFolderId"));
            IEnumerable<string> names = Text(request, "relativePath").Split('/', '\\').Append(Text(request, "folderName"))
                .Where(name => name.Length > 0);
            if (!names.Any())
            {
                throw new ApiError(CloudAPIErrorDefine.APIErrorInvalidArgument);
            }
            foreach (string name in names)
            {
                Node child = drive.Child(folder.Id, name);
                if (child != null && !child.IsFolder)
                {
                    throw new ApiError(CloudAPIErrorDefine.APIErrorFileAlreadyExists);
                }
                folder = child ?? drive.NewFolder(folder.Id, name);
            }
            return NodeXml(request, folder, 0, false);
        }

        private UploadSession Upload(Session session, long uploadFileId)
        {
            UploadSession upload;
            if (!uploads.TryGetValue(uploadFileId, out upload) || upload.Owner != session.LoginName)
            {
                throw new ApiError(CloudAPIErrorDefine.APIErrorUploadFileNotFound);
            }
            return upload;
        }

        private static XElement UploadXml(HttpRequest request, UploadSession upload)
        {
            string server = "http://" + request.Host;
            return new XElement("uploadFile", new XElement("uploadFileId", upload.Id),
                new XElement("fileUploadUrl", server + "/uploadFileData.action"),
                new XElement("fileCommitUrl", server + "/commitUploadFile.action"),
                new XElement("fileDataExists", upload.ExistingData != null ? 1 : 0),
                new XElement("size", upload.Received.Length));
        }

        /// <summary>
        /// Opens an upload session; when a file with the same md5 is stored already, its data is
        /// taken and the client can commit at once.
        /// </summary>
        private XElement CreateUploadFile(HttpRequest request, Session session)
        {
            Drive drive = drives[session.LoginName];
            UploadSession upload = new UploadSession
            {
                Id = nextUploadId++, Owner = session.LoginName, ParentId = Folder(drive, Number(request, "parentFolderId")).Id,
                FileName = Text(request, "fileName"), Size = Number(request, "size"), Md5 = Text(request, "md5").ToLowerInvariant()
            };
            CheckFreeName(drive, upload.ParentId, upload.FileName, null);
            if (upload.Size < 0 || upload.Md5.Length == 0)
            {
                throw new ApiError(CloudAPIErrorDefine.APIErrorInvalidArgument);
            }
            if (upload.Size > MaxFilesize)
            {
                throw new ApiError(CloudAPIErrorDefine.APIErrorFileTooLarge);
            }
            upload.ExistingData = drives.Values.SelectMany(d => d.Nodes.Values)
                .Where(n => !n.IsFolder && n.Md5 == upload.Md5).Select(n => n.Data).FirstOrDefault();
            uploads[upload.Id] = upload;
            return UploadXml(request, upload);
        }

        /// <summary>
        /// PUT of the data from the offset in Edrive-UploadFileRange (bytes=N-). Whatever arrives is
        /// kept, even when the connection breaks, so the client can go on from the size reported.
        /// </summary>
        private async Task<XElement> UploadFileData(HttpRequest request, Session session)
        {
            UploadSession upload;
            long offset;
            string range = request.Headers["Edrive-UploadFileRange"];
            lock (sync)
            {
                upload = Upload(session, long.TryParse(request.Headers["Edrive-UploadFileId"], out offset) ? offset : 0);
                if (range == null || !range.StartsWith("bytes=") || !range.EndsWith("-")
                    || !long.TryParse(range.Substring(6, range.Length - 7), out offset) || offset > upload.Received.Length)
                {
                    throw new ApiError(CloudAPIErrorDefine.APIErrorInvalidArgument);
                }
                upload.Received.SetLength(offset);
            }
            byte[] buffer = new byte[16384];
            try
            {
                int read;
                while ((read = await request.Body.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    lock (sync)
                    {
                        upload.Received.Seek(0, SeekOrigin.End);
                        upload.Received.Write(buffer, 0, read);
                    }
                }
            }
            catch (IOException)
            {
                return null;
            }
            return Success();
        }

        private XElement CommitUploadFile(HttpRequest request, Session session, Drive drive)
        {
            UploadSession upload = Upload(session, Number(request, "uploadFileId"));
            byte[] data = upload.ExistingData ?? upload.Received.ToArray();
            if (data.Length != upload.Size || Md5(data) != upload.Md5)
            {
                throw new ApiError(CloudAPIErrorDefine.APIErrorUploadFileVerifyFailed);
            }
            Folder(drive, upload.ParentId);
            CheckFreeName(drive, upload.ParentId, upload.FileName, null);
            uploads.Remove(upload.Id);
            return NodeXml(request, drive.NewFile(upload.ParentId, upload.FileName, data, upload.Md5), 0, false);
        }

        /// <summary>
        /// One-shot upload: the body is the file, named and placed by the Edrive-* headers.
        /// </summary>
        private async Task<XElement> UploadSmallFile(HttpRequest request, Session session)
        {
            MemoryStream body = new MemoryStream();
            await request.Body.CopyToAsync(body);
            byte[] data = body.ToArray();
            lock (sync)
            {
                Drive drive = drives[session.LoginName];
                long parentId;
                long.TryParse(request.Headers["Edrive-ParentFolderId"], out parentId);
                string name = request.Headers["Edrive-FileName"];
                Folder(drive, parentId);
                CheckFreeName(drive, parentId, name, null);
                if (data.Length > MaxFilesize)
                {
                    throw new ApiError(CloudAPIErrorDefine.APIErrorFileTooLarge);
                }
                string md5 = Md5(data);
                if (!string.Equals(md5, request.Headers["Edrive-FileMD5"], StringComparison.OrdinalIgnoreCase))
                {
                    throw new ApiError(CloudAPIErrorDefine.APIErrorUploadFileVerifyFailed);
                }
                return NodeXml(request, drive.NewFile(parentId, name, data, md5), 0, false);
            }
        }

        private static XElement Rename(HttpRequest request, Drive drive, Node node, string name)
        {
            CheckFreeName(drive, node.ParentId, name, node);
            node.Name = name;
            drive.Touch(node);
            return NodeXml(request, node, 0, false);
        }

        private static XElement Move(HttpRequest request, Drive drive, Node node, string name)
        {
            Node destination = Folder(drive, Number(request, "destParentFolderId"));
            if (node.IsFolder && drive.IsInside(destination.Id, node.Id))
            {
                throw new ApiError(CloudAPIErrorDefine.APIErrorInvalidArgument);
            }
            name = name.Length > 0 ? name : node.Name;
            CheckFreeName(drive, destination.Id, name, node);
            node.ParentId = destination.Id;
            node.Name = name;
            drive.Touch(node);
            return NodeXml(request, node, 0, false);
        }

        private XElement CopyFile(HttpRequest request, Drive drive)
        {
            Node file = Existing(drive, Number(request, "fileId"), false);
            Node destination = Folder(drive, Number(request, "destParentFolderId"));
            string name = Text(request, "destFileName");
            name = name.Length > 0 ? name : file.Name;
            CheckFreeName(drive, destination.Id, name, null);
            return NodeXml(request, drive.NewFile(destination.Id, name, file.Data, file.Md5), 0, false);
        }

        private static XElement ShareFile(HttpRequest request, Drive drive)
        {
            Node file = Existing(drive, Number(request, "fileId"), false);
            List<string> recipients = (Text(request, "shareMobile") + "|" + Text(request, "shareEmail"))
                .Split('|').Where(r => r.Length > 0).ToList();
            if (recipients.Count == 0)
            {
                throw new ApiError(CloudAPIErrorDefine.APIErrorInvalidArgument);
            }
            drive.Shares.AddRange(recipients.Select(r => file.Name + " -> " + r));
            return Success();
        }
    }
}
