/*
 * Hosts the mute/solo control in a dockable AvalonDock pane, with the control bound to a new
 * MuteSoloManagerViewModel. viewModel gives the host the same instance the control is bound to;
 * ContentId names the pane for the docking layout.
 */
using Rave.MuteSoloManager.ViewModel;
using Xceed.Wpf.AvalonDock.Layout;

namespace Rave.MuteSoloManager.View
{
    /// <summary>
    /// The mute/solo manager pane, docked through Content.
    /// </summary>
    public class MuteSoloManagerView
    {
        public MuteSoloManagerView()
        {
            viewModel = new MuteSoloManagerViewModel();
            Content = new LayoutAnchorable
            {
                Title = "Mute/Solo Manager",
                ContentId = "MuteSoloManager",
                Content = new MuteSoloManagerControl { DataContext = viewModel }
            };
        }

        public MuteSoloManagerViewModel viewModel { get; private set; }

        public LayoutAnchorable Content { get; private set; }
    }
}
