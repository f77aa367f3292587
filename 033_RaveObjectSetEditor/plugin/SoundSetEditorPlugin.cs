using System;
using System.Windows;
using System.Xml;
using rage.ToolLib;
using Rave.ObjectSetEditor.Models;
using Rave.ObjectSetEditor.View;
using Rave.ObjectSetEditor.ViewModel;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.ObjectSetEditor
{
    /// <summary>
    /// Opens the object set editor on SoundSet objects (their named sounds).
    /// </summary>
    public class SoundSetEditorPlugin : IRAVEObjectEditorPlugin
    {
        private readonly ObjectSetEditorViewModel<SoundSetEntryModel> m_viewModel;
        private ObjectSetEditorView m_view;
        private string m_name = "Sound Set Editor";

        public SoundSetEditorPlugin()
        {
            m_viewModel = new ObjectSetEditorViewModel<SoundSetEntryModel>(new ObjectSetModel<SoundSetEntryModel>());
            m_viewModel.SetType = new SoundSetEntryModel().Type;
            m_viewModel.OnObjectRefClick += objectInstance => OnObjectRefClick.Raise(objectInstance);
        }

        public event Action<IObjectInstance> OnObjectRefClick;

        public string ObjectType
        {
            get { return "SoundSet"; }
        }

        public UIElement View
        {
            get { return m_view ?? (m_view = new ObjectSetEditorView { DataContext = m_viewModel }); }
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
