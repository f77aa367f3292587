/*
 * Derives from Hash without adding members, so it behaves exactly like its base.
 */
namespace rage.ToolLib
{
    // Partial Hash Subclass
    public class PartialHash : Hash
    {
        /// <summary>
        /// Only forwards to Hash's parameterless constructor.
        /// </summary>
        public PartialHash()
            : base()
        {

        }
    }
}
