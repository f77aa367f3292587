using System;
using System.Windows;
using System.Xml;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.ParameterTransformEditor
{
    /// <summary>
    /// Opens the parameter transform editor on ParameterTransformSound objects.
    /// </summary>
    public class ParameterTransformEditorPlugin : IRAVEObjectEditorPlugin
    {
        private readonly ParameterTransformEditorViewModel m_viewModel = new ParameterTransformEditorViewModel();
        private ParameterTransformEditorView m_view;
        private string m_name = "Parameter Transform Editor";

        event Action<IObjectInstance> IRAVEObjectEditorPlugin.OnObjectRefClick
        {
            add { }
            remove { }
        }

        public string ObjectType
        {
            get { return "ParameterTransformSound"; }
        }

        public UIElement View
        {
            get { return m_view ?? (m_view = new ParameterTransformEditorView { DataContext = m_viewModel }); }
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
            m_viewModel.EditObject(objectInstance);
        }
    }
}
