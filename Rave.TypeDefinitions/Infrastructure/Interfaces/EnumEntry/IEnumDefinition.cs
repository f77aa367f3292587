namespace Rave.TypeDefinitions.Infrastructure.Interfaces.EnumEntry
{
    /// <summary>
    /// A named enum of the type definitions and its values.
    /// </summary>
    public interface IEnumDefinition
    {
        string Name { get; }
        IEnumValueEntry[] Values { get; }

        IEnumValueEntry FindEnumFromValue(string valueName);
    }

    /// <summary>
    /// One value of an enum: the name written to the XML, the name shown and its description.
    /// </summary>
    public interface IEnumValueEntry
    {
        string Description { get; }
        string DisplayName { get; }
        string ValueName { get; }
    }
}
