using System.Collections.Generic;
using rage;

namespace Rave.Metadata.Infrastructure.Interfaces
{
    /// <summary>
    /// The metadata compilers of the project, one manager per metadata type.
    /// </summary>
    public interface IXmlBankMetaDataCompiler
    {
        IDictionary<string, IMetadataManager> MetadataManagers { get; }
        audProjectSettings ProjectSettings { get; }
    }
}
