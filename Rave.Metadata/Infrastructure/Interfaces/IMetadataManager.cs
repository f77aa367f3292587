using rage.Compiler;

namespace Rave.Metadata.Infrastructure.Interfaces
{
    /// <summary>
    /// The compiler of one metadata type.
    /// </summary>
    public interface IMetadataManager
    {
        IMetaDataCompiler Compiler { get; }
        string Type { get; }
    }
}
