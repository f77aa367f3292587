namespace Rave.HierarchyBrowser.Infrastructure.Enums
{
    /// <summary>
    /// How a hierarchy browser orders the objects below a node: as the referencing fields list
    /// them, or by name.
    /// </summary>
    public enum HierarchyBrowserModes
    {
        Default,
        SortName,
    }
}
