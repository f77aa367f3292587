namespace Rave.Types.Infrastructure.Interfaces.Objects
{
    /// <summary>
    /// Something whose changes are saved with its bank.
    /// </summary>
    public interface ISaveable
    {
        void MarkAsDirty();
    }
}
