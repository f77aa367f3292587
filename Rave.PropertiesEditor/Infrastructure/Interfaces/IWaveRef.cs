using System;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.PropertiesEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// A cell holding a wave (or wave bank) reference: a wave dropped on it is written to the field,
    /// and it can ask for its wave to be auditioned (bank path, wave name).
    /// </summary>
    public interface IWaveRef
    {
        event Action OnDrop;
        event Action<string, string> OnWaveRefAudition;

        void Drop(WaveNode waveNode);
    }
}
