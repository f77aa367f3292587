namespace Solvitra.AssetManager.Infrastructure.Enums
{
    /// <summary>
    /// The version-control servers an asset manager can be made for.
    /// </summary>
    public enum AssetManagerType
    {
        Perforce
    }
}
