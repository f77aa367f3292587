using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using LORVIVIO.Editor.Model;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// Represents a projection of a <see cref="ILine"/> into the target platform.
    /// </summary>
    public class LineProjection : ModelBase
    {
        #region Fields

        /// <summary>
        /// Private field for the <see cref="AudioFilepath"/> property.
        /// </summary>
        private String _audioFilepath;

        /// <summary>
        /// Private field for the <see cref="AudioType"/> property.
        /// </summary>
        private Guid _audioType;

        /// <summary>
        /// Private field for the <see cref="Dialogue"/> property.
        /// </summary>
        private String _dialogue;

        /// <summary>
        /// Private field for the <see cref="Export"/> property.
        /// </summary>
        private Boolean _export;

        /// <summary>
        /// Private field for the <see cref="ProjectionType"/> property.
        /// </summary>
        private Guid _projectionType;

        /// <summary>
        /// Private field for the <see cref="Recorded"/> property.
        /// </summary>
        private Boolean _recorded;

        /// <summary>
        /// Private field for the <see cref="SentForRecording"/> property.
        /// </summary>
        private Boolean _sentForRecording;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="LineProjection"/> class.
        /// </summary>
        public LineProjection(Guid type, ILine line)
            : base(line)
        {
            // Fields are set directly so no notification or sync runs during construction.
            // Configurations already resolves through the parent set by base(line); with no line,
            // the default audio type comes from a fresh DialogueConfigurations.
            this._audioFilepath = String.Empty;
            this._audioType = Configurations.DefaultAudioTypeId;
            this._recorded = false;
            this._sentForRecording = false;
            this._dialogue = String.Empty;
            this._projectionType = type;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="LineProjection"/> class.
        /// </summary>
        internal LineProjection(XmlReader reader, ILine line)
            : base(line)
        {
            this._audioFilepath = String.Empty;
            this._audioType = Configurations.DefaultAudioTypeId;
            this._recorded = false;
            this._sentForRecording = false;
            this._dialogue = String.Empty;

            // Values read from the file are loaded with the undo engine suspended, so they do not
            // become undoable edits; the using block ends the suspension even if Deserialise
            // throws.
            using (new SuspendUndoEngine(this.UndoEngine, SuspendUndoEngineMode.Undo))
            {
                this.Deserialise(reader);
            }
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="LineProjection"/> class as a deep
        /// copy of the specified line projection.
        /// </summary>
        internal LineProjection(LineProjection other, ILine line)
            : base(line)
        {
            // A copy keeps the path, audio type, projection type and dialogue, but starts
            // unrecorded and not sent for recording; Export is not copied and stays false.
            this._audioFilepath = other._audioFilepath;
            this._audioType = other._audioType;
            this._projectionType = other._projectionType;
            this._recorded = false;
            this._sentForRecording = false;
            this._dialogue = other._dialogue;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating the filepath where the audio for this projection is
        /// stored.
        /// </summary>
        public String AudioFilepath
        {
            get { return this._audioFilepath; }
            set
            {
                // Null is stored as an empty string, so readers of this property never see null.
                this.SetProperty(ref this._audioFilepath, value ?? String.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the id for the audio type.
        /// </summary>
        public Guid AudioType
        {
            get { return this._audioType; }
            set
            {
                this.SetProperty(ref this._audioType, value);
            }
        }

        public DialogueConfigurations Configurations
        {
            get
            {
                // Without a parent line this builds a new DialogueConfigurations on every call, so
                // nothing set on the result is kept.
                if (this.Line == null)
                {
                    return new DialogueConfigurations();
                }
                return this.Line.Configurations;
            }
        }

        /// <summary>
        /// Gets or sets the text that should be said during the dialogue line.
        /// </summary>
        public String Dialogue
        {
            get { return this._dialogue; }
            set
            {
                this.SetProperty(ref this._dialogue, value ?? String.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this projection should be exported.
        /// </summary>
        public Boolean Export
        {
            get { return this._export; }
            set
            {
                this.SetProperty(ref this._export, value);
            }
        }

        public ILine Line
        {
            // Null when the parent is not an ILine.
            get { return this.Parent as ILine; }
        }

        public Guid ProjectionType
        {
            get { return this._projectionType; }
            set { this.SetProperty(ref this._projectionType, value); }
        }

        public Boolean Recorded
        {
            get { return this._recorded; }
            set { this.SetProperty(ref this._recorded, value); }
        }

        public Boolean SentForRecording
        {
            get { return this._sentForRecording; }
            set { this.SetProperty(ref this._sentForRecording, value); }
        }

        #endregion Properties

        #region Methods

        public override object DeepClone()
        {
            // The copy keeps this projection's parent line; use DeepClone(ILine) to attach it to
            // another line.
            return new LineProjection(this, this.Line);
        }

        public LineProjection DeepClone(ILine line)
        {
            return new LineProjection(this, line);
        }

        public void Serialise(XmlWriter writer)
        {
            // Only child elements are written; the caller opens and closes the enclosing element.
            // Guids use the "D" format because Deserialise parses them with TryParseExact and "D",
            // and would reject any other form.
            writer.WriteElementString("ProjectionType", this._projectionType.ToString("D"));
            writer.WriteElementString("AudioFilepath", this._audioFilepath);
            writer.WriteElementString("AudioType", this._audioType.ToString("D"));
            writer.WriteElementString("Dialogue", this._dialogue);

            writer.WriteStartElement("Export");
            // Flags go in a value attribute as "True" or "False", which Deserialise reads back
            // with Boolean.TryParse.
            writer.WriteAttributeString("value", this._export.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("Recorded");
            writer.WriteAttributeString("value", this._recorded.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("SentForRecording");
            writer.WriteAttributeString("value", this._sentForRecording.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Sets the field to the specified value and raises a notification that the property
        /// with the specified name has been changed.
        /// </summary>
        /// <param name="field">
        /// The field that is to be set and compared.
        /// </param>
        /// <param name="value">
        /// The new value for the field.
        /// </param>
        /// <param name="comparer">
        /// The equality comparer that can be used to determine if the value changes.
        /// </param>
        /// <param name="names">
        /// The names of the properties that have changed.
        /// </param>
        /// <typeparam name="T">
        /// The type of the field.
        /// </typeparam>
        /// <returns>
        /// True if the property has been changed; otherwise, false.
        /// </returns>
        protected override bool SetProperty<T>(
            ref T field, T value, IEqualityComparer<T> comparer, IEnumerable<String> names)
        {
            // Only the first projection drives the line. After a real change (base returns false
            // for an equal value), the other projections are synced from it and the line raises a
            // notification under the same name, once per changed name. Changes to other
            // projections stay local.
            if (base.SetProperty(ref field, value, comparer, names))
            {
                if (this.Line != null && this.Line.Projections.IndexOf(this) == 0)
                {
                    foreach (String name in names)
                    {
                        // Don't synchronise anything that could affect the projection order.
                        if (String.Equals(name, "ProjectionType") ||
                            String.Equals(name, "Export"))
                        {
                            continue;
                        }
                        this.Line.SyncProjectionValues();
                        this.Line.NotifyPropertyChanged(name);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loads the logic for the current dialogue line in from the specified xml reader.
        /// </summary>
        private void Deserialise(XmlReader reader)
        {
            // A self-closing element holds no values; Skip moves past it and the constructor
            // defaults stay.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            // MoveToContent skips whitespace and comments, and the loop stops at the closing tag
            // or end of input. Elements may come in any order, and other names are not read.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                String element = null;
                if (String.Equals("ProjectionType", reader.Name))
                {
                    element = reader.ReadElementContentAsString();
                    // An unreadable projection type becomes Guid.Empty, while an unreadable audio
                    // type falls back to the configured default.
                    if (!Guid.TryParseExact(element, "D", out this._projectionType))
                    {
                        this._projectionType = Guid.Empty;
                    }
                    continue;
                }
                else if (String.Equals("AudioFilepath", reader.Name))
                {
                    this._audioFilepath = reader.ReadElementContentAsString();
                    continue;
                }
                else if (String.Equals("AudioType", reader.Name))
                {
                    element = reader.ReadElementContentAsString();
                    if (!Guid.TryParseExact(element, "D", out this._audioType))
                    {
                        this._audioType = Configurations.DefaultAudioTypeId;
                    }
                    continue;
                }
                else if (String.Equals("Dialogue", reader.Name))
                {
                    this._dialogue = reader.ReadElementContentAsString();
                    continue;
                }
                else if (String.Equals("Export", reader.Name))
                {
                    // A missing value attribute gives null, which TryParse rejects, so the flag
                    // reads as false; the same holds for Recorded and SentForRecording.
                    String attribute = reader.GetAttribute("value");
                    if (!Boolean.TryParse(attribute, out this._export))
                    {
                        this._export = false;
                    }
                }
                else if (String.Equals("Recorded", reader.Name))
                {
                    String attribute = reader.GetAttribute("value");
                    if (!Boolean.TryParse(attribute, out this._recorded))
                    {
                        this._recorded = false;
                    }
                }
                else if (String.Equals("SentForRecording", reader.Name))
                {
                    String attribute = reader.GetAttribute("value");
                    if (!Boolean.TryParse(attribute, out this._sentForRecording))
                    {
                        this._sentForRecording = false;
                    }
                }
                reader.Skip();
            }

            // The closing tag is consumed only when the reader is on it, leaving the reader after
            // this projection for the caller.
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
            }
        }
        #endregion Methods
    } // LORVIVIO.Text.Model.LineProjection {Class}
} // LORVIVIO.Text.Model {Namespace}
