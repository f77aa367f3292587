using System;
using System.Xml;
using LORVIVIO.Editor.Model;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// A model that represents a collection of links between character ids and character
    /// indices.
    /// </summary>
    public class CharacterMappings : ModelBase
    {
        #region Fields
        /// <summary>
        /// The private field used for the <see cref="Mappings"/> property.
        /// </summary>
        private ModelCollection<CharacterMapping> _internal;

        /// <summary>
        /// The private field used for the <see cref="Mappings"/> property.
        /// </summary>
        private ReadOnlyModelCollection<CharacterMapping> _mappings;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CharacterMappings"/> class.
        /// </summary>
        public CharacterMappings(Dialogue dialogue)
            : base(dialogue)
        {
            _internal = new ModelCollection<CharacterMapping>();
            _mappings = new ReadOnlyModelCollection<CharacterMapping>(_internal);
            // Seeding one mapping per speaker slot is not recorded for undo, so a fresh collection
            // starts with nothing to undo.
            using (SuspendUndoEngine suspender = new SuspendUndoEngine(UndoEngine, SuspendUndoEngineMode.Both))
            {
                // Produces one entry for every slot below _TOTAL except Unspecified, each with an
                // empty character id, so lookups for an unmapped character still iterate over
                // these placeholders.
                for (int i = 0; i < (int)SpeechSpeaker._TOTAL; i++)
                {
                    if (i == (int)SpeechSpeaker.Unspecified)
                    {
                        continue;
                    }

                    _internal.Add(new CharacterMapping(this) { SpeakerId = i });
                }
            }

            // Connected only after seeding so the initial entries never reach the undo history.
            _internal.SetUndoEngineProvider(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CharacterMappings"/> class.
        /// </summary>
        public CharacterMappings(Dialogue dialogue, XmlReader reader)
            : base(dialogue)
        {
            _internal = new ModelCollection<CharacterMapping>();
            _mappings = new ReadOnlyModelCollection<CharacterMapping>(_internal);
            using (SuspendUndoEngine suspender = new SuspendUndoEngine(UndoEngine, SuspendUndoEngineMode.Both))
            {
                for (int i = 0; i < (int)SpeechSpeaker._TOTAL; i++)
                {
                    if (i == (int)SpeechSpeaker.Unspecified)
                    {
                        continue;
                    }

                    _internal.Add(new CharacterMapping(this) { SpeakerId = i });
                }
            }

            // Loaded items land on top of the seeded slots; an item for an existing slot modifies
            // it rather than adding a duplicate.
            using (SuspendUndoEngine suspender = new SuspendUndoEngine(UndoEngine, SuspendUndoEngineMode.Both))
            {
                Deserialise(reader);
            }

            // Attached after loading so deserialised values are not undoable.
            _internal.SetUndoEngineProvider(this);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the dialogue configurations object associated with this mapping.
        /// </summary>
        public DialogueConfigurations Configurations
        {
            get
            {
                if (Dialogue == null)
                {
                    // Without a parent dialogue a new empty configuration is returned each call,
                    // so character lookups find nothing and voices stay as stored.
                    return new DialogueConfigurations();
                }

                return Dialogue.Configurations;
            }
        }

        /// <summary>
        /// Gets the view model representing the dialog, as the parent.
        /// </summary>
        public Dialogue Dialogue
        {
            get { return Parent as Dialogue; }
        }

        /// <summary>
        /// Gets the collection of character mapping istances that make up this collection.
        /// </summary>
        public ReadOnlyModelCollection<CharacterMapping> Mappings
        {
            get { return _mappings; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds or modifies a entry in this collection that maps a character id to speaker index.
        /// </summary>
        /// <param name="characterId">
        /// The id of the character to add or modify.
        /// </param>
        /// <param name="speakerId">
        /// The speaker index.
        /// </param>
        /// <param name="voiceId">
        /// The id of the voice this character is mapped to.
        /// </param>
        public void AddOrModifyMapping(Guid characterId, int speakerId, Guid voiceId)
        {
            foreach (CharacterMapping mapping in _mappings)
            {
                // Speaker slot is the key: at most one mapping per slot, while one character may
                // appear in several slots and lookups return the first.
                if (Object.Equals(speakerId, mapping.SpeakerId))
                {
                    // Character is set before voice because the character setter may replace the
                    // voice with its default; the explicit voice then wins.
                    mapping.CharacterId = characterId;
                    mapping.SpeakerId = speakerId;
                    mapping.VoiceId = voiceId;
                    return;
                }
            }

            // Object initialiser order also sets CharacterId before VoiceId for the same reason;
            // only slots outside the seeded range reach here.
            _internal.Add(new CharacterMapping(this) { CharacterId = characterId, VoiceId = voiceId, SpeakerId = speakerId });
        }

        /// <summary>
        /// Gets the speaker id to use for this specific character.
        /// </summary>
        /// <param name="characterId">
        /// The id of the character whose mapping to return.
        /// </param>
        /// <returns>
        /// The id that represents the character to use for this bank in the destination dialogue;
        /// otherwise <see cref="SpeechSpeaker.Unspecified"/> id the speaker is not mapped.
        /// </returns>
        public int GetSpeakerFromCharacterId(Guid characterId)
        {
            // Seeded placeholders carry Guid.Empty, so passing an empty id returns the first
            // unused slot rather than Unspecified.
            foreach (CharacterMapping mapping in _mappings)
            {
                if (Object.Equals(mapping.CharacterId, characterId))
                {
                    return mapping.SpeakerId;
                }
            }

            return (int)SpeechSpeaker.Unspecified;
        }

        /// <summary>
        /// Gets the voice id to use for this specific character.
        /// </summary>
        /// <param name="characterId">
        /// The id of the character whose mapping to return.
        /// </param>
        /// <returns>
        /// The id of the voice to use for this bank in the destination dialogue;
        /// otherwise <see cref="Guid.Empty"/> id the speaker is not mapped.
        /// </returns>
        public Guid GetVoiceIdFromCharacterId(Guid characterId)
        {
            foreach (CharacterMapping mapping in _mappings)
            {
                // Returns the mapping's effective voice, which may be the character's default when
                // no voice was stored.
                if (Object.Equals(mapping.CharacterId, characterId))
                {
                    return mapping.VoiceId;
                }
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Determines whether or not the the specified character id has a mapping defined in this
        /// instance.
        /// </summary>
        /// <param name="characterId">
        /// The id of the character to test for.
        /// </param>
        /// <returns>
        /// True if the character has a mapping that is defined in this instance; otherwise, false.
        /// </returns>
        public bool IsCharacterMapped(Guid characterId)
        {
            // Checked up front because every unassigned seeded slot holds an empty id and would
            // otherwise count as a match.
            if (characterId == Guid.Empty)
            {
                return false;
            }

            foreach (CharacterMapping mapping in _mappings)
            {
                if (Object.Equals(mapping.CharacterId, characterId))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether or not the the specified character id has a mapping defined in this
        /// instance, if so then return the index.
        /// </summary>
        /// <param name="characterId">
        /// The id of the character to test for.
        /// </param>
        /// <param name="index">
        /// When this method returns, contains the character index if the given character id has a
        /// mapping defined; otherwise, the speaker index for unspecified.
        /// </param>
        /// <returns>
        /// True if the character has a mapping that is defined in this instance; otherwise, false.
        /// </returns>
        public bool TryToGetIndexFromId(Guid characterId, out int index)
        {
            // Same guard as IsCharacterMapped: an empty id must not match an unassigned
            // placeholder slot.
            if (characterId == Guid.Empty)
            {
                index = (int)SpeechSpeaker.Unspecified;
                return false;
            }

            foreach (CharacterMapping mapping in _mappings)
            {
                if (Object.Equals(mapping.CharacterId, characterId))
                {
                    index = mapping.SpeakerId;
                    return true;
                }
            }

            index = (int)SpeechSpeaker.Unspecified;
            return false;
        }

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
                if (String.Equals("Item", reader.Name))
                {
                    // The item constructor advances the reader past the whole Item element, so no
                    // Skip is needed in this branch.
                    CharacterMapping mapping = new CharacterMapping(this, reader);
                    // Routed through AddOrModifyMapping so duplicate slot numbers in the file
                    // overwrite each other, the last one kept.
                    AddOrModifyMapping(mapping.CharacterId, mapping.SpeakerId, mapping.VoiceId);
                }
                else
                {
                    reader.Skip();
                }
            }

            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
            }
        }
        #endregion
    } // LORVIVIO.Text.Model.CharacterMappings {Class}
} // LORVIVIO.Text.Model {Namespace}
