namespace Rave.BuildManager.Infrastructure.Enums
{
    /// <summary>
    /// How a build's output file that changed on the server meanwhile is resolved.
    /// </summary>
    public enum ResolveType
    {
        None,
        Merge,
        Yours,
        Theirs
    }
}
