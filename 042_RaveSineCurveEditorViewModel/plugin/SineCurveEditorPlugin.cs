using System;
using System.Windows;
using System.Xml;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.SineCurveEditor.View;
using Rave.SineCurveEditor.ViewModel;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.SineCurveEditor
{
    /// <summary>
    /// Opens the sine curve editor on SineCurve objects. The view model draws on the view's plotter, so
    /// both are made when the editor is first shown.
    /// </summary>
    public class SineCurveEditorPlugin : IRAVEObjectEditorPlugin
    {
        private SineCurveEditorView m_view;
        private SineCurveEditorViewModel m_viewModel;
        private string m_name = "Sine Curve Editor";

        event Action<IObjectInstance> IRAVEObjectEditorPlugin.OnObjectRefClick
        {
            add { }
            remove { }
        }

        public string ObjectType
        {
            get { return "SineCurve"; }
        }

        public UIElement View
        {
            get
            {
                CreateView();
                return m_view;
            }
        }

        public string GetName()
        {
            return m_name;
        }

        /// <summary>
        /// Takes the plug-in's name from the Name element of its list node, when it has one.
        /// </summary>
        public bool Init(XmlNode settings)
        {
            XmlNode name = settings == null ? null : settings["Name"];
            if (name != null && !string.IsNullOrEmpty(name.InnerText))
            {
                m_name = name.InnerText;
            }

            return true;
        }

        public void EditObject(IObjectInstance objectInstance)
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
