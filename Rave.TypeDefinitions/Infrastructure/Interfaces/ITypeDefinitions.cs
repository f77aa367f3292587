using System.Collections.Generic;
using Rave.TypeDefinitions.Infrastructure.EnumEntry;

namespace Rave.TypeDefinitions.Infrastructure.Interfaces
{
    /// <summary>
    /// The object types and enums of one metadata type, loaded from its definition files.
    /// </summary>
    public interface ITypeDefinitions
    {
        EnumDefinition[] Enums { get; }
        string[] FilePaths { get; }
        ITypeDefinition[] ObjectTypes { get; }
        string SchemaPath { get; }

        EnumDefinition FindEnumDefinition(string enumName);
        ITypeDefinition FindTypeDefinition(string typeName);
        List<ITypeDefinition> GetAllowedTypes(IFieldDefinition fieldDef);
        void Load(string[] filePaths);
    }
}
