/*
 * Pairs a metadata type name with the compiler for that type; XmlBankMetaDataCompiler makes one
 * for each configured type and stores it under that type.
 */
using rage.Compiler;
using Rave.Metadata.Infrastructure.Interfaces;

namespace Rave.Metadata.Infrastructure.Managers
{
    public class MetadataManager : IMetadataManager
    {
        public MetadataManager(string type, IMetaDataCompiler compiler)
        {
            Type = type;
            Compiler = compiler;
        }

        public IMetaDataCompiler Compiler { get; private set; }
        public string Type { get; private set; }
    }
}
