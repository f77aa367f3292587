using System;

namespace Solvitra.AssetManager.Infrastructure.Data
{
    /// <summary>
    /// Version-control status of one file.
    /// </summary>
    public class FileStatus
    {
        /// <summary>
        /// user@workspace holding the lock, else one that has the file open; empty if none.
        /// </summary>
        public string Owner { get; set; }

        /// <summary>
        /// Open in this workspace.
        /// </summary>
        public bool IsOpen { get; set; }

        /// <summary>
        /// Locked by any workspace.
        /// </summary>
        public bool IsLocked { get; set; }

        public bool IsLockedByMe { get; set; }

        /// <summary>
        /// Time of the latest revision on the server.
        /// </summary>
        public DateTime LastModTime { get; set; }
    }
}
