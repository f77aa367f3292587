using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Xceed.Wpf.AvalonDock.Layout;

namespace Rave.Controls.Forms.Docking
{
    /// <summary>
    /// Base of the Windows Forms panes the main window docks: the pane is shown in an AvalonDock
    /// anchorable (titled with the control's Text) through a WindowsFormsHost. The anchorable is
    /// made on first use, so a pane can be built and used without WPF.
    /// </summary>
    public class DockableWFControl : UserControl
    {
        private object m_dockableContent;

        /// <summary>
        /// The anchorable the main window docks; its content hosts this control.
        /// </summary>
        public LayoutAnchorable DockableContent
        {
            get { return (LayoutAnchorable)(m_dockableContent ?? (m_dockableContent = CreateDockableContent())); }
        }

        /// <summary>
        /// The browsers' name for DockableContent.
        /// </summary>
        public LayoutAnchorable Content
        {
            get { return DockableContent; }
        }

        private LayoutAnchorable CreateDockableContent()
        {
            return new LayoutAnchorable { Title = Text, Content = new WindowsFormsHost { Child = this }, CanFloat = true };
        }
    }
}
