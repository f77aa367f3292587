using System.Collections;
using Rave.Utils.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Rave.Plugins.Infrastructure.Interfaces
{
    /// <summary>
    /// Works on the wave nodes a speech wave search found.
    /// </summary>
    public interface IRAVESpeechSearchPlugin : IRAVEPlugin
    {
        void Process(IWaveBrowser waveBrowser, IActionLog actionLog, ArrayList nodes, IBusy busyFrm);
    }
}
