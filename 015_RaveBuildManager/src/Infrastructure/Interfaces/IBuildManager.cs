namespace Rave.BuildManager.Infrastructure.Interfaces
{
    /// <summary>
    /// Runs wave and metadata builds.
    /// </summary>
    public interface IBuildManager
    {
    }
}
