using System.Windows;
using Rave.Plugins;
using Rave.SineCurveEditor.View;
using Rave.SineCurveEditor.ViewModel;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.SineCurveEditor
{
    /// <summary>
    /// Opens the sine curve editor on SineCurve objects. The view model draws on the view's plotter, so
    /// both are made when the editor is first shown.
    /// </summary>
    public class SineCurveEditorPlugin : ObjectEditorPlugin
    {
        private SineCurveEditorView m_view;
        private SineCurveEditorViewModel m_viewModel;

        public SineCurveEditorPlugin()
            : base("Sine Curve Editor", "SineCurve")
        {
        }

        public override UIElement View
        {
            get
            {
                CreateView();
                return m_view;
            }
        }

        public override void EditObject(IObjectInstance objectInstance)
        {
            CreateView();
            m_viewModel.EditObject(objectInstance);
        }

        private void CreateView()
        {
            if (m_view == null)
            {
                m_viewModel = new SineCurveEditorViewModel();
                m_view = new SineCurveEditorView(m_viewModel);
            }
        }
    }
}
