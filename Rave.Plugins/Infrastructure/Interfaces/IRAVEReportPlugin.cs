using System.Collections.Generic;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Rave.Plugins.Infrastructure.Interfaces
{
    /// <summary>
    /// A report on the Reports menu; the browsers are keyed by metadata type.
    /// </summary>
    public interface IRAVEReportPlugin : IRAVEPlugin
    {
        void DisplayResults(IWaveBrowser waveBrowser, Dictionary<string, IObjectBrowser> browsers);
    }
}
