using System;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// Defines the possible special values that a dialogue line can have.
    /// </summary>
    [Flags]
    public enum DialogueSpecialFlags
    {
        /// <summary>
        /// Indicates that this line has not been given a special state.
        /// </summary>
        None = 0x0,

        /// <summary>
        /// Indicates that this dialogue line should only play when the player is wearing a
        /// headset (cellphone or video conferencing).
        /// </summary>
        Headset = 0x1,

        /// <summary>
        /// Indicates that this dialogue line should play using the pad speaker, regardless of
        /// whether the player is speaking on a headset or not.
        /// </summary>
        PadSpeaker = 0x2
    } // LORVIVIO.Text.Model.DialogueSpecialFlags {Enum}
} // LORVIVIO.Text.Model {Namespace}
