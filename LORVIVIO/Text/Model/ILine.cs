using System;
using System.ComponentModel;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Model;
using LORVIVIO.SearchLanguage.Model;
using System.Xml;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// Defines the required behaviour for all lines that are within a text project
    /// conversation. Text project dialogue lines and subtitles both inherit from
    /// this interface (even though they shouldn't due to their own mechanisms).
    /// </summary>
    public interface ILine : IModel, INotifyPropertyChanged, ICloneable, IEquatable<IModel>,
        IUndoEngineProvider, IBooleanTermEvaluator
    {
        #region Events

        /// <summary>
        /// Triggered when the value of the <see cref="CharacterId"/> property has successfully
        /// changed.
        /// </summary>
        event EventHandler<ValueChangedEventArgs<Guid>> CharacterIdChanged;

        /// <summary>
        /// Triggered when the value of the <see cref="ListenerId"/> property has successfully
        /// changed.
        /// </summary>
        event EventHandler<ValueChangedEventArgs<Guid>> ListenerIdChanged;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether a blip should be played before the line
        /// starts.
        /// </summary>
        Boolean AddBlip { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the subtitle for this conversation should
        /// be shown, even if it has been turned off in the options.
        /// </summary>
        Boolean AlwaysSubtitled { get; set; }

        /// <summary>
        /// Gets or sets the audibility value that defines how the sound should be played
        /// from the 4 different venue sounds (next, here, there and far).
        /// </summary>
        Guid Audibility { get; set; }

        /// <summary>
        /// Gets or sets the path to the audio file used by this dialogue line.
        /// </summary>
        String AudioFilepath { get; set; }

        /// <summary>
        /// Gets or sets the id for the audio type.
        /// </summary>
        Guid AudioType { get; set; }

        /// <summary>
        /// Gets or sets the id of the unique selected character for this dialogue line.
        /// </summary>
        Guid CharacterId { get; set; }

        /// <summary>
        /// Gets the configurations that are applicable to the current dialogue line.
        /// </summary>
        DialogueConfigurations Configurations { get; }

        /// <summary>
        /// Gets the conversation that the current dialogue line is a part of.
        /// </summary>
        Conversation Conversation { get; }

        /// <summary>
        /// Gets or sets a value indicating the line of text that will appear in the
        /// subtitles and be sent to the recording script.
        /// </summary>
        String Dialogue { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the line should not be interrupted by a
        /// special ability.
        /// </summary>
        Boolean DontInterruptForSpecialAbility { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the line causes the radio to turn down when the
        /// dialogue is being played.
        /// </summary>
        Boolean DucksRadio { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the line causes the score to turn down when the
        /// dialogue is being played.
        /// </summary>
        Boolean DucksScore { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the line is played through the headset submix.
        /// </summary>
        Boolean HeadsetSubmix { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the line allows the player to interrupt it
        /// by moving the analog stick.
        /// </summary>
        Boolean Interruptible { get; set; }

        /// <summary>
        /// Gets or sets the date/time the line was last modified at.
        /// </summary>
        DateTime LastModifiedTime { get; set; }

        /// <summary>
        /// Gets the numerical identifier for the listener (used by the Line Flags subtitle data).
        /// </summary>
        Int32 Listener { get; }

        /// <summary>
        /// Gets or sets the id of the unique selected listener for this dialogue line.
        /// </summary>
        Guid ListenerId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the recording filename has be
        /// manually specified.
        /// </summary>
        Boolean ManualFilename { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the pad speaker is used for this piece of
        /// dialogue regardless of what it is played through.
        /// </summary>
        Boolean PadSpeaker { get; set; }

        /// <summary>
        /// Gets the collection of exported data projections of the current dialogue line.
        /// </summary>
        ReadOnlyModelCollection<LineProjection> Projections { get; }

        /// <summary>
        /// Gets or sets a value indicating whether a non-manual line has been recorded or not.
        /// </summary>
        Boolean Recorded { get; set; }

        /// <summary>
        /// Gets the line that this line is other to restart (new) if it is interrupted. Null indicates that no line exists.
        /// </summary>
        ILine SegueRestartLine { get; }

        /// <summary>
        /// Gets or sets the line to restart (new) if this line is interrupted. Indicates a previous or subsequent line
        /// within the same conversation as a readonly OtherLine property.
        /// </summary>
        SegueRestartLineMode SegueRestartLineMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a non-manual line has been sent for recording.
        /// </summary>
        Boolean SentForRecording { get; set; }

        /// <summary>
        /// Gets the numerical identifier for the speaker (used by the Line Flags subtitle data).
        /// </summary>
        Int32 Speaker { get; }

        /// <summary>
        /// Gets or sets the guid of the special state this line should use.
        /// </summary>
        Guid Special { get; set; }

        /// <summary>
        /// Read-only, unlike CharacterId and ListenerId. LineProjection re-raises first-projection
        /// changes on the line under its own property names (AudioFilepath, AudioType, Dialogue,
        /// Recorded, SentForRecording), so those line properties must keep matching names for
        /// listeners to see them.
        /// </summary>
        Guid VoiceId { get; }
        /// <summary>
        /// LineProjection has no Cut property, so edits to a projection raise no Cut change on the
        /// line.
        /// </summary>
        Boolean Cut { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Adds a new projection to the end of the list of projections.
        /// </summary>
        void AddProjection(Guid type);

        /// <summary>
        /// Takes the conversation the copy will belong to. LineProjection.DeepClone(ILine) lets
        /// each projection be copied with the new line as its parent, and such a copy starts with
        /// Recorded and SentForRecording false.
        /// </summary>
        ILine DeepClone(Conversation conversation);

        /// <summary>
        /// Takes no arguments, so whatever changed in the character map has to be read back by the
        /// implementation.
        /// </summary>
        void OnCharacterMapChanged();

        /// <summary>
        /// Removes the specified projection from the list of projections.
        /// </summary>
        void RemoveProjection(LineProjection projection);

        /// <summary>
        /// Removes the projection at the specified location.
        /// </summary>
        void RemoveProjectionAt(Int32 index);

        /// <summary>
        /// Saves the line data out to the specified xml writer object.
        /// </summary>
        void Serialise(XmlWriter writer);

        /// <summary>
        /// Keep the returned object for the span of the changes and dispose it afterwards, in a
        /// using block, as LineProjection does with SuspendUndoEngine.
        /// </summary>
        DisposableObject SuspendModifiedTimeUpdater();

        /// <summary>
        /// Synchronises the values from the first line projection with the other line
        /// projections.
        /// </summary>
        void SyncProjectionValues();

        #endregion Methods
    } // LORVIVIO.Text.Model.ILine {Interface}
} // LORVIVIO.Text.Model {Namespace}
