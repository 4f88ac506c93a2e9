/*
 * Describes a node's resource limits and current usage. NodeApiResult mirrors the snake_case
 * fields of the node JSON, which Json.NET fills by matching property names. ConvertToNode then
 * copies them into the public Node under readable names.
 */
using System;

namespace VALRITO.Libraries.RabbitMQ.Utils.Model
{
    [Serializable]
    public class Node
    {
        public long MemoryLimit { get; set; }
        public long MemoryUsed { get; set; }
        /// <summary>
        /// Each Limit property comes from the matching *_total field of the API result.
        /// </summary>
        public int SocketsLimit { get; set; }
        public int SocketsUsed { get; set; }
        public int FileDescriptorsLimit { get; set; }
        public int FileDescriptorsUsed { get; set; }
        /// <summary>
        /// Copied from disk_free_limit, a threshold of free space, so compare it with DiskSpaceFree
        /// rather than with an amount used.
        /// </summary>
        public long DiskSpaceLimit { get; set; }
        public long DiskSpaceFree { get; set; }
        public int ProcessesLimit { get; set; }
        public int ProcessesUsed { get; set; }
        public string Name { get; set; }
    }

    [Serializable]
    internal class NodeApiResult
    {
        /// <summary>
        /// Fields missing from the JSON keep their default of 0 or null, because Json.NET leaves
        /// unmatched properties untouched.
        /// </summary>
        public long mem_limit { get; set; }
        public long mem_used { get; set; }
        public int sockets_total { get; set; }
        public int sockets_used { get; set; }
        public int fd_total { get; set; }
        public int fd_used { get; set; }
        public long disk_free_limit { get; set; }
        public long disk_free { get; set; }
        public int proc_total { get; set; }
        public int proc_used { get; set; }
        public string name { get; set; }

        internal Node ConvertToNode()
        {
            return new Node()
            {
                DiskSpaceLimit = disk_free_limit,
                DiskSpaceFree = disk_free,
                FileDescriptorsLimit = fd_total,
                FileDescriptorsUsed = fd_used,
                MemoryLimit = mem_limit,
                MemoryUsed = mem_used,
                ProcessesLimit = proc_total,
                ProcessesUsed = proc_used,
                SocketsLimit = sockets_total,
                SocketsUsed = sockets_used,
                Name = name,
            };
        }
    }
}
