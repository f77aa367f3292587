namespace Solvitra.AssetManager.Infrastructure.Interfaces
{
    /// <summary>
    /// Runs raw requests against the server; each server type has its own request handler
    /// interface.
    /// </summary>
    public interface IRequestHandler
    {
    }
}
