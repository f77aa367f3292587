/*
 * Checks that the voice waves in each bank form a complete version sequence. A wave counts as a
 * voice wave when one of its ancestors holds a voice tag, and its version is the number after the
 * last underscore in its name. Waves are grouped by containing node, by name without the version,
 * and by whether they are processed. Each group's versions must run 1, 2, 3 and so on, and any
 * break appends a warning and makes Validate return false, while an unparseable version only adds
 * a warning.
 */
namespace Rave.WaveBrowser.Validators
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    using Rave.WaveBrowser.Infrastructure.Nodes;

    /// <summary>
    /// Validates voice wave banks.
    /// </summary>
    public class VoiceWaveValidator
    {
        #region Public Methods

        /// <summary>
        /// The dictionary is rebuilt for each bank, so versions are never compared across banks;
        /// the result stays true unless some group has a gap.
        /// </summary>
        public bool Validate(IList<BankNode> bankNodes, StringBuilder errors, StringBuilder warnings)
        {
            bool result = true;
            foreach (BankNode bankNode in bankNodes)
            {
                Dictionary<string, IList<uint>> voiceWaveVersions = new Dictionary<string, IList<uint>>();

                foreach (WaveNode waveNode in bankNode.GetChildWaveNodes())
                {
                    if (waveNode == null || !IsVoiceWave(waveNode))
                    {
                        continue;
                    }

                    string waveName = waveNode.GetWaveName().ToUpper();

                    uint version;
                    // A wave whose version cannot be parsed is skipped after a warning and does
                    // not change the result.
                    if (!GetVoiceWaveVersionNumber(waveNode, out version, errors, warnings))
                    {
                        continue;
                    }

                    // The name was upper-cased above, so this match ignores case, and processed
                    // and unprocessed copies of a wave form separate groups.
                    bool isProcessedWave = waveName.Contains(".PROCESSED");

                    // The version parse has already succeeded at this point. If the name has no
                    // underscore, the parsed text is the whole name, and the name without the
                    // version is empty.
                    string nameWithoutVersion = waveName.Substring(0, Math.Max(waveName.LastIndexOf('_'), 0));

                    // Keying on the parent's full path keeps waves with the same base name in
                    // different folders apart.
                    string waveId = Path.Combine(waveNode.Parent.FullPath, nameWithoutVersion);
                    if (isProcessedWave)
                    {
                        waveId += ".PROCESSED";
                    }

                    if (!voiceWaveVersions.ContainsKey(waveId))
                    {
                        voiceWaveVersions[waveId] = new List<uint>();
                    }
                    voiceWaveVersions[waveId].Add(version);
                }

                foreach (KeyValuePair<string, IList<uint>> voiceWave in voiceWaveVersions)
                {
                    string waveId = voiceWave.Key;

                    IList<uint> versionNumbers = voiceWave.Value;

                    // Versions are checked in ascending order, so takes 2, 1 form a complete
                    // sequence, while 1, 3 are reported as a gap.
                    List<uint> sortedVersionNumbers = new List<uint>(versionNumbers);
                    sortedVersionNumbers.Sort();
                    uint expectedVersionNumber = 1;
                    foreach (uint number in sortedVersionNumbers)
                    {
                        // Duplicates also break the sequence: with sorted versions 1, 1, 2, the
                        // second 1 arrives when 2 is expected and is reported as a gap.
                        if (number == expectedVersionNumber)
                        {
                            expectedVersionNumber++;
                        }
                        else
                        {
                            string warning = string.Format("{0}: Gap in version sequence numbers ({1})",
                                waveId,
                                string.Join(", ", versionNumbers));

                            warnings.AppendLine(warning);
                            result = false;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        #endregion // Public Methods

        #region Private Methods

        /// <summary>
        /// Walks from the wave's parent up to the root. A TagNode named voice directly under any of
        /// those ancestors marks the wave, so one tag covers everything beneath the node that holds
        /// it.
        /// </summary>
        private static bool IsVoiceWave(WaveNode waveNode)
        {
            for (TreeNode parentTagNode = waveNode.Parent; !(null == parentTagNode); parentTagNode = parentTagNode.Parent)
            {
                foreach (object node in parentTagNode.Nodes)
                {
                    var tagNode = node as TagNode;
                    if (tagNode != null && tagNode.GetTagName() == "voice")
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Strips the extension and any .PROCESSED text, ignoring case, then parses what follows
        /// the last underscore: "Hello_03.processed.wav" becomes "Hello_03", then "03", then 3.
        /// </summary>
        private static bool GetVoiceWaveVersionNumber(WaveNode waveNode, out uint version, StringBuilder errors, StringBuilder warnings)
        {
            string waveName = waveNode.GetWaveName();

            string nameWithoutExtension = Path.GetFileNameWithoutExtension(waveName);
            nameWithoutExtension = Regex.Replace(nameWithoutExtension, ".PROCESSED", string.Empty, RegexOptions.IgnoreCase);
            string versionString = nameWithoutExtension.Substring(nameWithoutExtension.LastIndexOf('_') + 1);

            if (!UInt32.TryParse(versionString, out version))
            {
                warnings.AppendLine("Failed to find version number in wave name: " + waveNode.FullPath);
                return false;
            }

            return true;
        }

        #endregion // Private Methods
    }
}
