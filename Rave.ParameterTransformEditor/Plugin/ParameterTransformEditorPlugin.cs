/*
 * Edits ParameterTransformSound objects. One view model lives as long as the plugin. The view is
 * built on first access to View and bound to it, and each EditObject is forwarded, so the same
 * view shows whichever object is selected.
 */
using System.Windows;
using Rave.Plugins;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.ParameterTransformEditor
{
    /// <summary>
    /// Opens the parameter transform editor on ParameterTransformSound objects.
    /// </summary>
    public class ParameterTransformEditorPlugin : ObjectEditorPlugin
    {
        private readonly ParameterTransformEditorViewModel m_viewModel = new ParameterTransformEditorViewModel();
        private ParameterTransformEditorView m_view;

        public ParameterTransformEditorPlugin()
            : base("Parameter Transform Editor", "ParameterTransformSound")
        {
        }

        public override UIElement View
        {
            get { return m_view ?? (m_view = new ParameterTransformEditorView { DataContext = m_viewModel }); }
        }

        public override void EditObject(IObjectInstance objectInstance)
        {
            m_viewModel.EditObject(objectInstance);
        }
    }
}
