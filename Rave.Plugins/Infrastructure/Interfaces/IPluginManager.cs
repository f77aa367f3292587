using System.Collections.Generic;

namespace Rave.Plugins.Infrastructure.Interfaces
{
    /// <summary>
    /// The loaded plug-ins, sorted by kind.
    /// </summary>
    public interface IPluginManager
    {
        IList<IRAVEWaveImportPlugin> WaveImportPlugins { get; }

        IList<IRAVEWaveBrowserPlugin> WaveBrowserPlugins { get; }

        IList<IRAVESpeechSearchPlugin> SpeechSearchPlugins { get; }

        IList<IRAVEReportPlugin> ReportPlugins { get; }

        IList<IRAVEEditorPlugin> EditorPlugins { get; }

        IList<IRAVEObjectBrowserPlugin> ObjectBrowserPlugins { get; }

        /// <summary>
        /// A new editor for the game object type (upper case), or null when none is registered.
        /// </summary>
        IRAVEObjectEditorPlugin GetObjectEditorPlugin(string objectType);
    }
}
