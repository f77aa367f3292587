using System.Collections.Generic;
using Solvitra.Audio.AudioAssetBuilder;

namespace Solvitra.Audio.Pipeline
{
    /// <summary>
    /// Runs banks through the pipeline stages, giving one package per bank with the built
    /// container as its last file. (Compiled into AudioAssetBuilder, beside BankBuildConfiguration.)
    /// </summary>
    public interface IPipelineProcessor
    {
        Package Process(BankBuildConfiguration bankConfiguration);

        List<Package> Process(List<BankBuildConfiguration> bankBuildConfigurations);
    }
}
