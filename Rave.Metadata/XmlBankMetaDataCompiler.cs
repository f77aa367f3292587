using System;
using System.Collections.Generic;
using rage;
using rage.Compiler;
using rage.ToolLib.Logging;
using Rave.Instance;
using Rave.Metadata.Infrastructure.Interfaces;
using Rave.Metadata.Infrastructure.Managers;
using Rave.Utils;

namespace Rave.Metadata
{
    /// <summary>
    /// Makes a compiler for each configured metadata type, keyed by type (case ignored). Each
    /// compiles with the type definitions loaded for its type.
    /// </summary>
    public class XmlBankMetaDataCompiler : IXmlBankMetaDataCompiler
    {
        public XmlBankMetaDataCompiler(ILog log, audProjectSettings projectSettings)
        {
            ProjectSettings = projectSettings;
            MetadataManagers = new Dictionary<string, IMetadataManager>(StringComparer.OrdinalIgnoreCase);
            foreach (audMetadataType metadataType in Configuration.MetadataTypes)
            {
                string type = metadataType.Type;
                var compiler = new MetaDataCompiler(log, () => RaveInstance.AllTypeDefinitions[type]);
                MetadataManagers[type] = new MetadataManager(type, compiler);
            }
        }

        public IDictionary<string, IMetadataManager> MetadataManagers { get; private set; }
        public audProjectSettings ProjectSettings { get; private set; }
    }
}
