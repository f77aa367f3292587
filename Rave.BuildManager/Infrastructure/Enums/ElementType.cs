namespace Rave.BuildManager.Infrastructure.Enums
{
    /// <summary>
    /// The kind of an element of the metadata compiler's output, named as the element is.
    /// </summary>
    public enum ElementType
    {
        Information,
        CompilerWarning,
        CompilerError,
        TranslationError,
        Error,
        Exception
    }
}
