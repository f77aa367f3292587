using System.Collections.Generic;
using System.Xml.Serialization;

using ProcessParameters = System.Collections.Generic.Dictionary<string, string>;

namespace Solvitra.Audio.Pipeline
{
    /// <summary>
    /// Interface that provides a single function called 'Process' that takes an input package and returns an output package
    /// </summary>
    public interface IPipelineStageProcessor
    {
        /// <summary>
        /// Names this stage's tool and its version.
        /// </summary>
        string ToolIdentifier { get; }
        /// <summary>
        /// Takes a package, returns the processed package.
        /// </summary>
        Package Process(Package package);
    }

}
