namespace Rave.ObjectSetEditor.Models
{
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Runtime.CompilerServices;
    using System.Xml;
    using Rave.Plugins.Infrastructure;
    using WPFToolLib.Extensions;

    /// <summary>
    /// A model representing a Single SoundSetEntry. This is the base class for the soundSetEntry used
    /// to represent the sounds in the control. It contains the Type Name and an category for display
    /// </summary>
    public class SoundSetEntryModel : IObjectSetEntryModel
    {
        #region Fields

        /// <summary>
        /// The name of the sound set entry.
        /// </summary>
        private string name;

        /// <summary>
        /// The sound in this entry
        /// </summary>
        private string sound;

        /// <summary>
        /// An Xml.Node associated with this SoundSetEntry.
        /// </summary>
        private XmlNode _node;
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// A initializes a new instance of the <see cref="SoundSetEntryModel"/> class.  
        /// </summary>
        public SoundSetEntryModel()
        {
            // This matches the DefaultValue attribute on Object, so a new blank entry shows
            // "NULL_SOUND".
            this.Object = "NULL_SOUND";
            // The name starts out null, so this assignment is skipped by the equality check.
            this.Name = null; 
            this.Comments = null;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SoundSetEntryModel"/> class.
        /// </summary>
        public SoundSetEntryModel(string name, string sound, string comments, XmlNode node)
        {
            this.Name = name;
            this.Object = sound;
            this.Comments = comments;
            this.Node = node;
        }
        #endregion

        #region Public Create and Properties
        /// <summary>
        /// Gets the Type for this class, always returns the given type. Used for raising an event based upon a certain type [see viewmodel]
        /// </summary>
        public string Type
        {
            get
            {
                return "Sound";
            }
        }

        /// <summary>
        /// Gets or sets the name of the Sound Set Entry.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                if (name != value)
                {
                    // Names are stored trimmed, with spaces turned into underscores; for example "
                    // my sound " becomes "my_sound". The equality check above compares the raw
                    // value, so a null is only accepted while the name is already null.
                    name = value.Trim().Replace(' ', '_');
                    EventExtensions.Raise(this.PropertyChanged, this, "Name");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Name of the Sound in this Entry.
        /// </summary>
        [DefaultValue("NULL_SOUND")]
        public string Object
        {
            get
            {
                return sound;
            }

            set
            {
                // The event is raised only when the value actually changes.
                if (sound != value)
                {
                    sound = value;
                    EventExtensions.Raise(this.PropertyChanged, this, "Object");
                }
            }
        }

        /// <summary>
        /// Gets or sets the comments for the SoundSetEntry.
        /// </summary>
        public string Comments 
        {
            get
            {
                return comments;
            }

            set
            {
                if (comments != value)
                {
                    comments = value;
                    EventExtensions.Raise(this.PropertyChanged, this, "Comments");
                }
            }
        }

        private string comments;

        /// <summary>
        /// Gets or sets the Node field.
        /// </summary>
        public XmlNode Node 
        { 
            get
            {
                return _node; 
            }

            set
            {
                // Unlike the other properties, this always raises the event, even when the same
                // node is assigned again.
                _node = value;
                EventExtensions.Raise(this.PropertyChanged, this, "Node");
            }
        }

        /// <summary>
        /// Property Changed Handler used to notify [WPF Bindings] on change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
