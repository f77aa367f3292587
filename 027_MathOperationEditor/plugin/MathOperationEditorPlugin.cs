using System;
using System.Windows;
using System.Xml;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace MathOperationEditor
{
    /// <summary>
    /// Opens the math operation editor on MathOperationSound objects.
    /// </summary>
    public class MathOperationEditorPlugin : IRAVEObjectEditorPlugin
    {
        private readonly MathOperationEditorViewModel m_viewModel = new MathOperationEditorViewModel();
        private MathOperationEditorView m_view;
        private string m_name = "Math Operation Editor";

        event Action<IObjectInstance> IRAVEObjectEditorPlugin.OnObjectRefClick
        {
            add { }
            remove { }
        }

        public string ObjectType
        {
            get { return "MathOperationSound"; }
        }

        public UIElement View
        {
            get { return m_view ?? (m_view = new MathOperationEditorView { DataContext = m_viewModel }); }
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
