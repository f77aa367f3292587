using System.Collections;
using Rave.Utils.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Rave.Plugins.Infrastructure.Interfaces
{
    /// <summary>
    /// Works on the nodes selected in the wave browser.
    /// </summary>
    public interface IRAVEWaveBrowserPlugin : IRAVEPlugin
    {
        void Process(IWaveBrowser waveBrowser, IActionLog actionLog, ArrayList nodes, IBusy busyFrm);
    }
}
