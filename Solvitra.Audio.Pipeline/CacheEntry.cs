namespace Solvitra.Audio.Pipeline
{
    /// <summary>
    /// A stage's input package with the output it gave.
    /// </summary>
    public class CacheEntry
    {
        public CacheEntry(Package input, Package output)
        {
            Input = input;
            Output = output;
        }

        public Package Input { get; private set; }

        public Package Output { get; private set; }
    }
}
