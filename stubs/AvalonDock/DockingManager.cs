// Stand-in for AvalonDock's DockingManager (Xceed.Wpf.AvalonDock, not served): the docking host
// control of the main window, holding its layout and the windows its anchorables float in.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Controls")]

namespace Xceed.Wpf.AvalonDock
{
    [ContentProperty("Layout")]
    public class DockingManager : Control
    {
        private readonly List<LayoutFloatingWindowControl> m_floatingWindows = new List<LayoutFloatingWindowControl>();
        private LayoutRoot m_layout;

        public DockingManager()
        {
            Layout = new LayoutRoot();
        }

        public LayoutRoot Layout
        {
            get { return m_layout; }
            set
            {
                m_layout = value;
                m_layout.Manager = this;
            }
        }

        public IEnumerable<LayoutFloatingWindowControl> FloatingWindows
        {
            get { return m_floatingWindows; }
        }

        /// <summary>
        /// Opens a window showing the content of a floated anchorable.
        /// </summary>
        internal void Float(LayoutAnchorable anchorable)
        {
            var window = new LayoutFloatingWindowControl(anchorable);
            m_floatingWindows.Add(window);
            window.Closed += (sender, e) => m_floatingWindows.Remove(window);
            window.Show();
        }
    }
}

namespace Xceed.Wpf.AvalonDock.Controls
{
    /// <summary>
    /// A window holding a floated anchorable; its Content is the anchorable's content.
    /// </summary>
    public class LayoutFloatingWindowControl : Window
    {
        public LayoutFloatingWindowControl(LayoutAnchorable anchorable)
        {
            Title = anchorable.Title;
            Content = anchorable.Content;
        }
    }
}
