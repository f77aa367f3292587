namespace Rave.Types.Infrastructure.Enums
{
    /// <summary>
    /// The metadata types of the project (the Type of a bank, parsed ignoring case). The validators
    /// name the object kinds they check; those names stand for the metadata type holding them.
    /// </summary>
    public enum MetadataTypes
    {
        SOUNDS,
        CATEGORIES,
        CURVES,
        GAMEOBJECTS,
        SPEECH,
        AUDIOCONFIG,
        SOUND_SET = SOUNDS,
        SOUND_SINGLE_SIMPLE = SOUNDS,
        CATEGORY = CATEGORIES
    }
}
