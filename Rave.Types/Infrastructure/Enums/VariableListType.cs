namespace Rave.Types.Infrastructure.Enums
{
    /// <summary>
    /// Which variables an object's variable list offers: all of them, or only those it may write.
    /// INSTANCE and DICTIONARY are the names the math operation editor uses for the same two lists.
    /// </summary>
    public enum VariableListType
    {
        AllVariables,
        Writable,
        INSTANCE = AllVariables,
        DICTIONARY = Writable
    }
}
