namespace Rave.HierarchyBrowser.Infrastructure.Interfaces
{
    /// <summary>
    /// The hierarchy viewer pane.
    /// </summary>
    public interface IHierarchyBrowser
    {
    }
}
