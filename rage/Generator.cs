using System.Xml.Linq;
using rage.ToolLib.Logging;

namespace rage.Types
{
    /// <summary>
    /// The metadata type definitions a generator may look types up in.
    /// </summary>
    public interface ITypeDefinitionsManager
    {
    }
}

namespace rage.Generator
{
    /// <summary>
    /// A step the metadata compiler runs on a built-waves document to produce more metadata.
    /// </summary>
    public interface IGenerator
    {
        bool Init(ILog log, string workingPath, audProjectSettings projectSettings, rage.Types.ITypeDefinitionsManager typeDefManager, params string[] args);

        XDocument Generate(ILog log, XDocument inputDoc);

        void Shutdown();
    }
}
