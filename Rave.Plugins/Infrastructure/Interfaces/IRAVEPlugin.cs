using System.Xml;

namespace Rave.Plugins.Infrastructure.Interfaces
{
    /// <summary>
    /// A plug-in named in the plug-in list; Init gets its list node and returns false to be dropped.
    /// </summary>
    public interface IRAVEPlugin
    {
        string GetName();

        bool Init(XmlNode settings);
    }
}
