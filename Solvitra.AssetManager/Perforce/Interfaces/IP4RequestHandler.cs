using Solvitra.AssetManager.Infrastructure.Interfaces;

namespace Solvitra.AssetManager.Perforce.Interfaces
{
    public interface IP4RequestHandler : IRequestHandler
    {
        /// <summary>
        /// Runs the request's command and fills in its status, records and errors.
        /// </summary>
        void ActionRequest(P4RunCmdRequest request);
    }
}
