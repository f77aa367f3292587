using System;
using System.Xml;
using LORVIVIO.Editor.Model;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// A view model that represents a link between a character id and a character index.
    /// </summary>
    public class CharacterMapping : ModelBase
    {
        #region Fields
        /// <summary>
        /// The private field used for the <see cref="CharacterId"/> property.
        /// </summary>
        private Guid _characterId;

        /// <summary>
        /// The private field used for the <see cref="SpeakerId"/> property.
        /// </summary>
        private int _speakerId;

        /// <summary>
        /// The private field used for the <see cref="VoiceId"/> property.
        /// </summary>
        private Guid _voiceId;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CharacterMapping"/> class.
        /// </summary>
        public CharacterMapping(CharacterMappings mappings)
            : base(mappings)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CharacterMapping"/> class.
        /// </summary>
        public CharacterMapping(CharacterMappings mappings, XmlReader reader)
            : base(mappings)
        {
            Deserialise(reader);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the id of the character to link.
        /// </summary>
        public Guid CharacterId
        {
            get { return _characterId; }
            set
            {
                // The default voice is copied in only when the id actually changes; setting the
                // same id again leaves a chosen voice untouched.
                if (SetProperty(ref _characterId, value, "CharacterId"))
                {
                    // Assumes the parent is a CharacterMappings; constructing with another parent
                    // makes this cast throw.
                    CharacterMappings parentMappings = (CharacterMappings)Parent;
                    DialogueCharacter character = parentMappings.Configurations.GetCharacter(value);
                    if (character != null)
                    {
                        // This overwrites any voice chosen earlier, so callers that set both must
                        // set CharacterId before VoiceId.
                        VoiceId = character.DefaultVoice;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the index of the character to link.
        /// </summary>
        public int SpeakerId
        {
            get { return _speakerId; }
            set { SetProperty(ref _speakerId, value, "SpeakerId"); }
        }

        /// <summary>
        /// Gets or sets the id of the voice to link to the character.
        /// </summary>
        public Guid VoiceId
        {
            get
            {
                // An empty stored voice is never returned while the character resolves: the
                // character's current default voice is read on every get, so a later change to
                // that default shows through until a voice is set explicitly.
                if (_voiceId == Guid.Empty)
                {
                    CharacterMappings parentMappings = (CharacterMappings)Parent;
                    DialogueCharacter character = parentMappings.Configurations.GetCharacter(_characterId);
                    if (character != null)
                    {
                        return character.DefaultVoice;
                    }
                }

                return _voiceId;
            }

            set { SetProperty(ref _voiceId, value, "VoiceId"); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Deserialises this instance from the provided xml reader.
        /// </summary>
        /// <param name="reader">
        /// The reader to deserialise this instance from.
        /// </param>
        private void Deserialise(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (String.Equals("CharacterId", reader.Name))
                {
                    string attr = reader.ReadElementContentAsString();
                    // Writes the backing field directly so loading raises no change notification
                    // and does not replace the voice with the character's default.
                    if (!Guid.TryParseExact(attr, "D", out _characterId))
                    {
                        _characterId = Guid.Empty;
                    }

                    continue;
                }
                else if (String.Equals("SpeakerId", reader.Name))
                {
                    string attr = reader.GetAttribute("value");
                    if (!Int32.TryParse(attr, out _speakerId))
                    {
                        // SpeakerId is read from a "value" attribute, unlike the other two which
                        // are element content; a missing or non-numeric attribute falls back to
                        // the unspecified slot.
                        _speakerId = (int)SpeechSpeaker.Unspecified;
                    }
                }
                else if (String.Equals("VoiceId", reader.Name))
                {
                    string attr = reader.ReadElementContentAsString();
                    if (!Guid.TryParseExact(attr, "D", out _voiceId))
                    {
                        _voiceId = Guid.Empty;
                    }

                    continue;
                }

                // Reached for the SpeakerId element and unknown elements alike, since GetAttribute
                // does not advance the reader; the GUID branches have already consumed their
                // element and continue.
                reader.Skip();
            }

            // Leaves the reader positioned after this item's end tag so the enclosing loop sees
            // the next sibling.
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
            }
        }
        #endregion
    } // LORVIVIO.Text.Model.CharacterMapping {Class}
} // LORVIVIO.Text.Model {Namespace}
