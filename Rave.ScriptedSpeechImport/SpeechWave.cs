/*
 * A plain holder pairing a wave name with its voice.
 */
namespace Rave.ScriptedSpeechImport
{
    class SpeechWave
    {
        public string VoiceName;
        public string WaveName;
    }
}
