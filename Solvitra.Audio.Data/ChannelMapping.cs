using System.Collections.Generic;

namespace Solvitra.Audio.Data
{
    /// <summary>
    /// Speaker positions of a wave's channels, in the order the channels are stored.
    /// </summary>
    public static class ChannelMapping
    {
        public enum ChannelPosition
        {
            Unknown = 0,
            FrontL,
            FrontR,
            FrontC,
            LFE,
            RearL,
            RearR
        }

        private static readonly ChannelPosition[] waveOrder =
        {
            ChannelPosition.FrontL, ChannelPosition.FrontR, ChannelPosition.FrontC,
            ChannelPosition.LFE, ChannelPosition.RearL, ChannelPosition.RearR
        };

        /// <summary>
        /// Mono is centre, quad is front and rear pairs; other counts follow the WAVE channel order
        /// and channels past the sixth are Unknown.
        /// </summary>
        public static List<ChannelPosition> GetDefaultChannelPositions(int numChannels)
        {
            List<ChannelPosition> positions = new List<ChannelPosition>();
            if (numChannels == 1)
            {
                positions.Add(ChannelPosition.FrontC);
            }
            else if (numChannels == 4)
            {
                positions.AddRange(new[] { ChannelPosition.FrontL, ChannelPosition.FrontR, ChannelPosition.RearL, ChannelPosition.RearR });
            }
            else
            {
                for (int i = 0; i < numChannels; i++)
                {
                    positions.Add(i < waveOrder.Length ? waveOrder[i] : ChannelPosition.Unknown);
                }
            }
            return positions;
        }
    }
}
