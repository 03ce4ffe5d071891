/*
 * One user's drive in the stand-in cloud server: a tree of folders and files kept in memory. The
 * root (0) holds the files root (-11), which holds the new-photos folder (-12): the system folders
 * the app asks for by id. Every change takes the next revision number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CloudServer
{
    public class Node
    {
        public long Id;
        public long ParentId;
        public string Name;
        public bool IsFolder;
        public long Rev;
        public DateTime CreateDate;
        public byte[] Data;
        public string Md5;
    }

    public class Drive
    {
        public const long Root = 0;
        public const long FilesRoot = -11;
        public const long NewPhotos = -12;

        private static long nextId = 0;

        public readonly Dictionary<long, Node> Nodes = new Dictionary<long, Node>();
        public long LastRev;
        public long UploadDataflow;
        public long DownloadDataflow;
        public readonly List<string> Shares = new List<string>();

        public Drive()
        {
            Nodes[Root] = new Node { Id = Root, ParentId = Root, Name = "", IsFolder = true, CreateDate = DateTime.Now };
            Add(new Node { Id = FilesRoot, ParentId = Root, Name = "Files", IsFolder = true });
            Add(new Node { Id = NewPhotos, ParentId = FilesRoot, Name = "New Photos", IsFolder = true });
        }

        public long StoredBytes
        {
            get { return Nodes.Values.Where(n => !n.IsFolder).Sum(n => (long)n.Data.Length); }
        }

        /// <summary>
        /// Ids of new files and folders are unique across all drives.
        /// </summary>
        public Node NewFolder(long parentId, string name)
        {
            return Add(new Node { Id = Interlocked.Increment(ref nextId), ParentId = parentId, Name = name, IsFolder = true });
        }

        public Node NewFile(long parentId, string name, byte[] data, string md5)
        {
            return Add(new Node { Id = Interlocked.Increment(ref nextId), ParentId = parentId, Name = name, Data = data, Md5 = md5 });
        }

        private Node Add(Node node)
        {
            node.Rev = ++LastRev;
            node.CreateDate = DateTime.Now;
            return Nodes[node.Id] = node;
        }

        public void Touch(Node node)
        {
            node.Rev = ++LastRev;
        }

        public IEnumerable<Node> Children(long folderId)
        {
            return Nodes.Values.Where(n => n.ParentId == folderId && n.Id != Root);
        }

        public Node Child(long folderId, string name)
        {
            return Children(folderId).FirstOrDefault(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public bool IsInside(long id, long folderId)
        {
            for (long current = id; current != Root; current = Nodes[current].ParentId)
            {
                if (current == folderId)
                {
                    return true;
                }
            }
            return folderId == Root;
        }

        public void Remove(Node node)
        {
            foreach (Node child in Children(node.Id).ToList())
            {
                Remove(child);
            }
            Nodes.Remove(node.Id);
            ++LastRev;
        }
    }
}
