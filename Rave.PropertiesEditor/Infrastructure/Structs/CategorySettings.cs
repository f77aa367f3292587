namespace Rave.PropertiesEditor.Infrastructure.Structs
{
    /// <summary>
    /// The settings of a category, as the category editor keeps them by category name.
    /// </summary>
    public struct CategorySettings
    {
    }
}
