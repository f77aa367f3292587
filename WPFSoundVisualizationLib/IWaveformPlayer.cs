using System.ComponentModel;

namespace WPFSoundVisualizationLib
{
    /// <summary>
    /// A sound player the waveform controls draw from. It raises PropertyChanged("LoopData") when the
    /// samples around the loop point change.
    /// </summary>
    public interface IWaveformPlayer : INotifyPropertyChanged
    {
        /// <summary>
        /// 16-bit samples across the loop point, or null when there is none.
        /// </summary>
        short[] LoopData { get; }
    }
}
