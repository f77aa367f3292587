namespace Rave.WaveBrowser.Infrastructure.Interfaces
{
    /// <summary>
    /// The wave browser pane, as the other parts of the editor and the plug-ins use it.
    /// </summary>
    public interface IWaveBrowser
    {
        string FormatGameString(string name);
        IActionLog GetActionLog();
        void LoadWaveLists(bool forceLoad);
    }
}
