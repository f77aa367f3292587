/*
 * Declares the contract for building one audio pack for a platform into a changelist through a
 * pipeline processor.
 */
using Solvitra.AssetManager.Interfaces;
using Solvitra.Audio.Pipeline;
namespace Solvitra.Audio.AudioAssetBuilder
{
    public abstract class IAudioBuildExecutor
    {
        public abstract void ExecuteAudioBuild(string packName, string platform, IChangeList changeList, string syncToChangelist, IPipelineProcessor pipelineProcessor);
    }
}
