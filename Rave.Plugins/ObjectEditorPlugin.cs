namespace Rave.Plugins
{
    using System;
    using System.Windows;
    using System.Xml;
    using global::Rave.Plugins.Infrastructure.Interfaces;
    using global::Rave.Types.Infrastructure.Interfaces.Objects;
    using rage.ToolLib;

    /// <summary>
    /// What the object editor plug-ins share: the object type they edit and their name, taken from
    /// the Name element of their list node when it has one.
    /// </summary>
    public abstract class ObjectEditorPlugin : IRAVEObjectEditorPlugin
    {
        private string m_name;

        protected ObjectEditorPlugin(string name, string objectType)
        {
            m_name = name;
            ObjectType = objectType;
        }

        public event Action<IObjectInstance> OnObjectRefClick;

        public string ObjectType { get; private set; }

        public abstract UIElement View { get; }

        public string GetName()
        {
            return m_name;
        }

        public bool Init(XmlNode settings)
        {
            XmlNode name = settings == null ? null : settings["Name"];
            if (name != null && !string.IsNullOrEmpty(name.InnerText))
            {
                m_name = name.InnerText;
            }

            return true;
        }

        public abstract void EditObject(IObjectInstance objectInstance);

        /// <summary>
        /// Asks to find an object the editor names.
        /// </summary>
        protected void ObjectRefClicked(IObjectInstance objectInstance)
        {
            OnObjectRefClick.Raise(objectInstance);
        }
    }
}
