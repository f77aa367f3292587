namespace Solvitra.Audio.Data
{
    /// <summary>
    /// A container the game loads whole.
    /// </summary>
    public class ContainerBankLoaded : Container
    {
        public ContainerBankLoaded(bool isEncrypted) : base(isEncrypted)
        {
        }

        protected override byte PackingId
        {
            get { return 0; }
        }
    }
}
