namespace Rave.Utils.Infrastructure.Interfaces
{
    /// <summary>
    /// A progress display for long work; its methods may be called from a worker thread.
    /// </summary>
    public interface IBusy
    {
        void Close();
        void Hide();
        void SetProgress(int percent);
        void SetStatusText(string text);
        void SetUnknownDuration(bool unknownDuration);
        void Show();
    }
}
