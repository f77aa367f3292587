using System.Collections;

namespace Rave.Plugins.Infrastructure.Interfaces
{
    /// <summary>
    /// Works on the nodes selected in an object browser.
    /// </summary>
    public interface IRAVEObjectBrowserPlugin : IRAVEPlugin
    {
        void Process(ArrayList nodes);
    }
}
