using System;
using System.Diagnostics;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Model;
using System.Xml;

namespace LORVIVIO.Text.Model
{

    /// <summary>
    /// A model object that provides read access to a single audibility object
    /// authored within the dialogue tool.
    /// </summary>
    [DebuggerDisplay("{_name}")]
    public sealed class DialogueAudibility : ModelBase
    {
        #region Fields
        /// <summary>
        /// The private field used for the <see cref="ExportIndex"/> property.
        /// </summary>
        private int _exportIndex;

        /// <summary>
        /// The private field used for the <see cref="ExportString"/>
        /// property.
        /// </summary>
        private String _exportString;

        /// <summary>
        /// The private field used for the <see cref="Name"/> property.
        /// </summary>
        private String _name;

        /// <summary>
        /// The private field used for the <see cref="Id"/> property.
        /// </summary>
        private Guid _id;
        #endregion

        #region Constructor
        /// <summary>
        /// Initialises a new instance of the <see cref="DialogueAudibility"/> class.
        /// </summary>
        /// <param name="id">
        /// The id associated with this audibility.
        /// </param>
        /// <param name="name">
        /// The data for the <see cref="Name"/> property.
        /// </param>
        /// <param name="exportIndex">
        /// The data for the <see cref="ExportIndex"/> property.
        /// </param>
        /// <param name="exportString">
        /// The data for the <see cref="ExportString"/> property.
        /// </param>
        public DialogueAudibility(Guid id, String name, int exportIndex, String exportString)
        {
            // Fields are set directly rather than through SetProperty, so constructing the object
            // goes through none of the change handling that the property setters use.
            _id = id;
            _name = name;
            _exportIndex = exportIndex;
            _exportString = exportString;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="DialogueAudibility"/> class.
        /// </summary>
        /// <param name="reader">
        /// A xml reader that is currently sitting at the start node that represents
        /// the audibility model that needs to be deserialised.
        /// </param>
        public DialogueAudibility(XmlReader reader)
        {
            if (reader == null)
            {
                throw new SmartArgumentNullException(() => reader);
            }

            // Set before reading so that a record with no ExportIndex element, or an empty record,
            // keeps -1 rather than the default 0.
            _exportIndex = -1;
            this.Deserialise(reader);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating the index used for the exporting.
        /// </summary>
        public int ExportIndex
        {
            get { return _exportIndex; }
            set { this.SetProperty(ref _exportIndex, value); }
        }

        /// <summary>
        /// Gets or sets the string identifying the exported token.
        /// </summary>
        public String ExportString
        {
            get { return _exportString; }
            set { this.SetProperty(ref _exportString, value); }
        }

        /// <summary>
        /// Gets or sets the audibility name.
        /// </summary>
        public String Name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value); }
        }

        /// <summary>
        /// Gets the unique identifier used by this audibility.
        /// </summary>
        public Guid Id
        {
            // There is no setter, so the id is fixed by whichever constructor built the object.
            get { return _id; }
        }
        #endregion

        #region ModelBase Overrides
        /// <summary>
        /// Performs a deep copy of this instance of the model.
        /// </summary>
        /// <returns>
        /// A deep copy of this instance of the model.
        /// </returns>
        /// <remarks>
        /// Classes that override this method should be aware that the new instance
        /// will have its <see cref="ModelBase.SetHasChanges"/> flag set so the clean up
        /// operations can be performed if necessary.
        /// </remarks>
        public override object DeepClone()
        {
            // Deep cloning is not offered for this model, and every call throws.
            throw new NotSupportedException();
        }
        #endregion

        #region Serialisation
        /// <summary>
        /// Takes the instance of the audibility model and serialises it to xml using the
        /// specified xml stream writer to the segmentNodes.
        /// </summary>
        /// <param name="writer">
        /// The xml writer to serialise the instance to.
        /// </param>
        public void Serialise(XmlWriter writer)
        {
            if (writer == null)
            {
                // Debug.Assert is compiled out of release builds, where a null writer simply
                // writes nothing and raises no exception.
                Debug.Assert(writer != null, "Unable to serialise into a null writer.");
            }
            else
            {
                // Only the child elements are written here. The caller writes the enclosing
                // element that Deserialise expects the reader to start on.
                writer.WriteElementString("Name", _name);
                writer.WriteElementString("Id", _id.ToString("D"));
                writer.WriteStartElement("ExportIndex");
                // The index is written as an invariant-culture attribute, so the ExportIndex
                // element itself has no content.
                writer.WriteAttributeString("value", _exportIndex.ToStringInvariant());
                writer.WriteEndElement();
                writer.WriteElementString("ExportString", _exportString);
            }
        }

        /// <summary>
        /// Takes a data node with the structure that this audibility would be serialised to
        /// and takes this instance down the same structure.
        /// </summary>
        /// <param name="reader">
        /// The xml reader to get the xml node that represents the audibility structure.
        /// </param>
        private void Deserialise(XmlReader reader)
        {
            // A self-closing element has no end tag to read, so it is skipped whole. Name and
            // ExportString then stay null and Id stays Guid.Empty.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            // MoveToContent steps over whitespace and comments. Children may come in any order,
            // and a repeated child overwrites the earlier value.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (String.Equals("Name", reader.Name))
                {
                    _name = reader.ReadElementContentAsString();
                }
                else if (String.Equals("Id", reader.Name))
                {
                    String str = reader.ReadElementContentAsString();
                    // Only the hyphenated "D" form that Serialise writes is accepted. Any other
                    // text gives Guid.Empty.
                    if (!Guid.TryParseExact(str, "D", out _id))
                    {
                        _id = Guid.Empty;
                    }
                }
                else if (String.Equals("ExportIndex", reader.Name))
                {
                    String str = reader.GetAttribute("value");
                    // A missing attribute gives null, which fails to parse. TryParse has already
                    // written 0 to the field, hence the reset to -1.
                    if (!Int32.TryParse(str, out _exportIndex))
                    {
                        _exportIndex = -1;
                    }

                    // GetAttribute does not move the reader, so the element must be skipped, or
                    // the loop would meet it again forever.
                    reader.Skip();
                }
                else if (String.Equals("ExportString", reader.Name))
                {
                    _exportString = reader.ReadElementContentAsString();
                }
                else
                {
                    // Unknown children are passed over so that extra elements do not stop the
                    // read.
                    reader.Skip();
                }
            }

            // This leaves the reader just past this record's end tag, ready for the caller's next
            // node.
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
            }
        }
        #endregion
    } // LORVIVIO.Text.Model.DialogueAudibility {Class}
} // LORVIVIO.Text.Model {Namespace}
