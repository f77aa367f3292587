/*
 * Outcome of a server request; Pending, being zero, is the default for a new request.
 */
namespace Solvitra.AssetManager.Infrastructure.Enums
{
    public enum RequestStatus
    {
        Pending,
        Succeeded,
        Failed
    }
}
