/*
 * Each value is a const string, compiled into any assembly that uses it, so changing one means
 * rebuilding those assemblies too.
 */
namespace Rave.WaveBrowser.Infrastructure.Actions
{
    /// <summary>
    /// The element, attribute and operation names of the wave lists (PendingWaves, BuiltWaves
    /// and the wave browser's own record of changes).
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// Element names, one for each kind of node in the wave lists; XML names are
        /// case-sensitive, so these spellings must match exactly.
        /// </summary>
        public const string PackFolderElementName = "PackFolder";
        public const string PackElementName = "Pack";
        public const string BankFolderElementName = "BankFolder";
        public const string BankElementName = "Bank";
        public const string WaveFolderElementName = "WaveFolder";
        public const string WaveElementName = "Wave";
        public const string TagElementName = "Tag";
        public const string PresetElementName = "Preset";
        public const string ChunkElementName = "Chunk";

        /// <summary>
        /// Attribute names for an element's name, its value and its operation.
        /// </summary>
        public const string ElementNameAttributeName = "name";
        public const string ElementValueAttributeName = "value";
        public const string ElementOperationAttributeName = "operation";

        /// <summary>
        /// Operation names, all lower case.
        /// </summary>
        public const string AddOperation = "add";
        public const string ModifyOperation = "modify";
        public const string RemoveOperation = "remove";
        public const string BuiltOperation = "built";
    }
}
