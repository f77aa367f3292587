/*
 * Plugs the math operation editor into the host for MathOperationSound objects. One view model
 * serves every edited object. The view is created on first access to View, with that view model as
 * its DataContext, and EditObject hands each object to the view model.
 */
using System.Windows;
using Rave.Plugins;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace MathOperationEditor
{
    /// <summary>
    /// Opens the math operation editor on MathOperationSound objects.
    /// </summary>
    public class MathOperationEditorPlugin : ObjectEditorPlugin
    {
        private readonly MathOperationEditorViewModel m_viewModel = new MathOperationEditorViewModel();
        private MathOperationEditorView m_view;

        public MathOperationEditorPlugin()
            : base("Math Operation Editor", "MathOperationSound")
        {
        }

        public override UIElement View
        {
            get { return m_view ?? (m_view = new MathOperationEditorView { DataContext = m_viewModel }); }
        }

        public override void EditObject(IObjectInstance objectInstance)
        {
            m_viewModel.EditObject(objectInstance);
        }
    }
}
