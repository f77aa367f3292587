namespace Solvitra.Audio.Data
{
    /// <summary>
    /// A container whose waves the game loads one at a time; their audio data is sector aligned
    /// (see Chunk.ChunkFactory).
    /// </summary>
    public class ContainerWaveLoaded : Container
    {
        public ContainerWaveLoaded(bool isEncrypted) : base(isEncrypted)
        {
        }

        protected override byte PackingId
        {
            get { return 1; }
        }
    }
}
