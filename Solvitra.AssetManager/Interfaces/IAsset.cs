namespace Solvitra.AssetManager.Interfaces
{
    /// <summary>
    /// A file opened in a changelist.
    /// </summary>
    public interface IAsset
    {
        IChangeList ChangeList { get; }

        string DepotPath { get; }

        string LocalPath { get; }

        bool Lock();

        /// <summary>
        /// Reverts the file to the server's copy; an added file's local file is deleted if asked.
        /// </summary>
        void Revert(bool deleteAddedFile);
    }
}
