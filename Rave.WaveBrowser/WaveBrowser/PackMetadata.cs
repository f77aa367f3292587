/*
 * Groups three metadata stores for one pack: a local store, a built-waves store and a
 * pending-waves store. Each property only reads or replaces its backing field, with no checks or
 * other logic, so any of them stays null until a caller assigns it.
 */
using System.Windows.Forms;
using Rave.WaveBrowser.Infrastructure.Nodes;
using Rave.Plugins.Infrastructure;
using Rave.WaveBrowser.Infrastructure;

namespace Rave.WaveBrowser.WaveBrowser
{
    /// <summary>
    /// A class to hold metadata for each pack in the local metadata folder.
    /// </summary>
    public class PackMetadata
    {
        /// <summary>
        /// Backing fields for the properties below; nothing in this class creates them.
        /// </summary>
        private MetadataStore m_localMetadataStore;
        private BuiltWavesMetadataStore m_buildMetadataStore;
        private PendingWavesMetadataStore m_pendingMetadataStore;

        public MetadataStore localMetadataStore
        {
            get { return m_localMetadataStore; }
            set { m_localMetadataStore = value; }
        }

        public BuiltWavesMetadataStore buildMetadataStore
        {
            get { return m_buildMetadataStore; }
            set { m_buildMetadataStore = value; }
        }

        public PendingWavesMetadataStore pendingMetadataStore
        {
            get { return m_pendingMetadataStore; }
            set { m_pendingMetadataStore = value; }
        }
    }
}
