namespace Rave.ObjectSetEditor.Models
{
    using System.ComponentModel;
    using System.Xml;

    /// <summary>
    /// The Object Set Entry Interface, Implemented for Sound Sets but will be used for Object Sets as well.
    /// </summary>
    public interface IObjectSetEntryModel : INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Gets or sets the Comments field for this Entry [not for the whole file].
        /// </summary>
        string Comments { get; set; }

        /// <summary>
        /// Gets or sets the Name of this Entry.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the XmlNode associated with the Entry.
        /// </summary>
        XmlNode Node { get; set; }
        
        /// <summary>
        /// Gets or sets the Object which is the type of Object 
        /// IE Sound or ChildSceneObject or ChildScene.
        /// </summary>
        string Object { get; set; }

        /// <summary>
        /// Gets the Type from the whole of the Object Set.
        /// </summary>
        string Type { get; }

        #endregion
    }
}
