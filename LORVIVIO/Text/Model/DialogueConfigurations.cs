using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// A character of the dialogue project and the voice it speaks with unless a line says
    /// otherwise.
    /// </summary>
    public class DialogueCharacter
    {
        public DialogueCharacter(Guid id, String name, Guid defaultVoice)
        {
            Id = id;
            Name = name;
            DefaultVoice = defaultVoice;
        }

        public Guid Id { get; private set; }

        public String Name { get; private set; }

        public Guid DefaultVoice { get; private set; }
    }

    /// <summary>
    /// The project-wide choices lines refer to by id.
    /// </summary>
    public class DialogueConfigurations
    {
        public DialogueConfigurations()
        {
            Characters = new List<DialogueCharacter>();
        }

        public List<DialogueCharacter> Characters { get; private set; }

        public Guid DefaultAudioTypeId { get; set; }

        /// <summary>
        /// The character with this id, or null.
        /// </summary>
        public DialogueCharacter GetCharacter(Guid id)
        {
            return Characters.FirstOrDefault(c => c.Id == id);
        }
    }
}
