namespace Rave.ObjectBrowser.Infrastructure.Interfaces
{
    /// <summary>
    /// An object browser pane of one metadata type, as the main window and the reports see it.
    /// </summary>
    public interface IObjectBrowser
    {
    }
}
