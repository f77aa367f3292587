using System.Collections.Generic;
using System.IO;
using rage;
using rage.Compiler;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;

namespace Rave.Types
{
    public partial class TypeUtils
    {
        /// <summary>
        /// What the in-memory compile worker is handed: the banks, the metadata file they build,
        /// the compiler and the stream it writes.
        /// </summary>
        private class CompileRequest
        {
            public IMetaDataCompiler Compiler { get; set; }
            public bool EditMode { get; set; }
            public audMetadataFile MetadataFile { get; set; }
            public List<IXmlBank> ObjectBanks { get; set; }
            public audProjectSettings ProjectSettings { get; set; }
            public MemoryStream Stream { get; set; }
        }
    }
}
