namespace WaveEncoder
{
    /// <summary>
    /// Represents the decoded format of Xbox360 Wav PCM data, or after being read by the Wav2bnk.exe
    /// </summary>
    public class PCMData
    {
        short[] data;
        public short[] Data
        {
            get { return data; }
        }

        int numChannels;
        public int NumChannels
        {
            get { return numChannels; }
        }

        int sampleRate;
        public int SampleRate
        {
            get { return sampleRate; }
        }

        int loopStart;
        /// <summary>
        /// Values of 0 and greater than 0 take different paths in MP3Data: 0 triples the whole
        /// sound, and a positive value repeats only the tail from this point.
        /// </summary>
        public int LoopStart  // -1 means don't loop. Measurement is in samples.
        {
            get { return loopStart; }
        }

        public PCMData(short[] pcmData, int numChannels, int sampleRate, int loopStart)
        {
            this.data = pcmData;
            this.numChannels = numChannels;
            this.sampleRate = sampleRate;
            this.loopStart = loopStart;
        }
    }
}
