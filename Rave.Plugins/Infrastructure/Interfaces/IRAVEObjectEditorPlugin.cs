using System;
using System.Windows;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.Plugins.Infrastructure.Interfaces
{
    /// <summary>
    /// An editor for game objects of ObjectType ('/' separates several types).
    /// </summary>
    public interface IRAVEObjectEditorPlugin : IRAVEPlugin
    {
        string ObjectType { get; }

        /// <summary>
        /// The editor's WPF view, for the properties editor to host.
        /// </summary>
        UIElement View { get; }

        /// <summary>
        /// Shows the object in the editor (null detaches it).
        /// </summary>
        void EditObject(IObjectInstance objectInstance);

        /// <summary>
        /// Raised when the editor asks to find an object it names (the properties editor passes it on as its own OnObjectRefClick).
        /// </summary>
        event Action<IObjectInstance> OnObjectRefClick;
    }
}
