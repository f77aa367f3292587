using Rave.TypeDefinitions.Infrastructure.Interfaces;

namespace Rave.Types.Infrastructure.Interfaces.Objects.TypedObjects
{
    /// <summary>
    /// An object whose fields come from a type definition.
    /// </summary>
    public interface ITypedObjectInstance : IObjectInstance
    {
        ITypeDefinition TypeDefinition { get; }

        bool PopulateMissingFields();
    }
}
