using System.Collections.Generic;

namespace Solvitra.AssetManager.Interfaces
{
    /// <summary>
    /// A pending changelist: the files opened in it and the operations on them.
    /// </summary>
    public interface IChangeList
    {
        IAssetManager AssetManager { get; }

        string NumberAsString { get; }

        string Description { get; }

        IList<IAsset> Assets { get; }

        /// <summary>
        /// Opens the file for edit in this changelist, locked if asked, and makes it writable.
        /// </summary>
        IAsset CheckoutAsset(string path, bool lockAsset);

        /// <summary>
        /// Locks a file open in this workspace; false when another workspace holds the lock.
        /// </summary>
        bool LockAsset(string path);

        IAsset MarkAssetForAdd(string path, string fileType = null);

        IAsset MarkAssetForDelete(string path);

        /// <summary>
        /// The asset of a file open in this changelist, or null.
        /// </summary>
        IAsset GetAsset(string path);

        /// <summary>
        /// Takes the file out of the changelist and leaves the local file as it is.
        /// </summary>
        void RemoveAsset(IAsset asset);

        /// <summary>
        /// Reverts the files of this changelist (only those equal to the server's, if asked);
        /// local files of added files are deleted if asked.
        /// </summary>
        void Revert(bool deleteAddedFiles, bool unchangedOnly);

        void RevertUnchanged();

        /// <summary>
        /// Submits the changelist; false when it holds no files.
        /// </summary>
        bool Submit(string description = null);

        /// <summary>
        /// Deletes the changelist, which must be empty.
        /// </summary>
        void Delete();
    }
}
