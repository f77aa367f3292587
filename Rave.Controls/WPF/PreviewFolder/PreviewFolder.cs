using System.IO;
using System.Linq;
using System.Windows.Controls;
using Rave.Instance;
using Rave.Utils;
using Xceed.Wpf.AvalonDock.Layout;

namespace Rave.Controls.WPF.PreviewFolder
{
    /// <summary>
    /// The preview folder pane, docked through Content: the files of the preview folder
    /// (Configuration.PreviewFolder, where the wave browser builds preview banks), kept up to date;
    /// the game is told of each file written there (RemoteControl.SendBankPreviewUpdated).
    /// </summary>
    public class PreviewFolder
    {
        private readonly ListBox m_files = new ListBox();
        private readonly FileSystemWatcher m_watcher;

        public PreviewFolder()
        {
            Directory.CreateDirectory(Configuration.PreviewFolder);
            Content = new LayoutAnchorable { Content = m_files };
            m_watcher = new FileSystemWatcher(Configuration.PreviewFolder) { IncludeSubdirectories = true };
            m_watcher.Created += (sender, e) => Refresh();
            m_watcher.Deleted += (sender, e) => Refresh();
            m_watcher.Renamed += (sender, e) => Refresh();
            m_watcher.Changed += (sender, e) =>
            {
                if (File.Exists(e.FullPath) && RaveInstance.RemoteControl != null)
                {
                    RaveInstance.RemoteControl.SendBankPreviewUpdated(e.FullPath);
                }
            };
            m_watcher.EnableRaisingEvents = true;
            Refresh();
        }

        public LayoutAnchorable Content { get; private set; }

        private void Refresh()
        {
            m_files.Dispatcher.BeginInvoke((System.Action)(() =>
            {
                m_files.ItemsSource = Directory.GetFiles(Configuration.PreviewFolder, "*", SearchOption.AllDirectories)
                    .Select(file => file.Substring(Configuration.PreviewFolder.Length).TrimStart('\\', '/')).ToList();
            }));
        }
    }
}
