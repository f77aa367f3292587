using System;
using System.Windows.Forms;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Infrastructure.Data;
using Rave.Instance;
using Rave.Utils;

namespace Rave.AssetBrowser
{
    /// <summary>
    /// Node which represents a file.
    /// </summary>
    public class AssetNode : TreeNode
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="asset">File which this node represents.</param>
        public AssetNode(IAsset asset)
        {
            Asset = asset;
            // Upper-casing and unifying the separators lets the Contains test below match the
            // upper-cased object XML path whatever the case or slash style of the local path, e.g.
            // "a/b.xml" becomes "A\B.XML".
            Path = asset.LocalPath.ToUpper().Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
            // Replace drops every occurrence of the object XML path, not only a leading one. A
            // path outside it is shown in full.
            Text = ObjectName = Path.Contains(Configuration.ObjectXmlPath.ToUpper()) ? Path.Replace(Configuration.ObjectXmlPath.ToUpper(), String.Empty) : Path;
            // Starts with the unlocked icon (1). Index 2 is set only once the status reports a
            // lock.
            ImageIndex = 1;
        }
        /// <summary>
        /// File which this node represents.
        /// </summary>
        public IAsset Asset { get; private set; }

        public String ObjectName { get; private set; }

        public String Path { get; private set; }
        
        /// <summary>
        /// Gets the file status.
        /// </summary>
        /// <returns>File status of the file that this AssetNode represents</returns>
        public FileStatus GetFileStatus()
        {
            return RaveInstance.AssetManager.GetFileStatus(Asset.DepotPath);
        }

        /// <summary>
        /// Gets the file status description.
        /// </summary>
        /// <returns>Returns the string description of the File Status of the file that this AssetNode represents</returns>
        public String GetFileStatusDescription()
        {
            FileStatus status = GetFileStatus();
            string sRet = "Owner: " + status.Owner + System.Environment.NewLine;
            sRet += "Locked: " + (status.IsLocked ? "yes" : "no") + System.Environment.NewLine;
            sRet += "Locked by me: " + (status.IsLockedByMe ? "yes" : "no") + System.Environment.NewLine;
            sRet += "Open: " + (status.IsOpen ? "yes" : "no") + System.Environment.NewLine;
            sRet += "Last modified: " + status.LastModTime;

            // Building the description also refreshes the lock icon, just as UpdateLockingIcon
            // does.
            ImageIndex = (status.IsLocked) ? 2 : 1;
            return sRet;
        }

        /// <summary>
        /// Updates the lock icon.
        /// </summary>
        public void UpdateLockingIcon()
        {
            FileStatus status = GetFileStatus();
            ImageIndex = (status.IsLocked) ? 2 : 1;
        }
    }
}
