namespace Solvitra.AssetManager.Infrastructure.Enums
{
    /// <summary>
    /// How an open file is brought up to the server's latest revision.
    /// </summary>
    public enum ResolveAction
    {
        Unknown,
        /// <summary>Takes the side that changed; fails when both changed.</summary>
        Merge,
        /// <summary>Keeps the local file.</summary>
        Yours,
        /// <summary>Takes the server's file.</summary>
        Theirs
    }
}
